using System;
using System.Threading;
using Torritix.Obviria.Configuration;
using Xunit;

namespace Torritix.Tests.ServiceJobs
{
    [Collection(RunningShell.COLLECTION)]
    public class OperationControlJobTests
    {
        private readonly RunningShell _Shell;

        public OperationControlJobTests(RunningShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void RunningScanIsFollowedRefusesASecondOperationAndIsCanceledByItsOwnerOnly()
        {
            // the online base location is a server on this machine that never answers: the scan keeps running
            var catalog = new Uri(_Shell.OnlineBase, "catalog/Catalog.cab");
            _Shell.Client.WatchNotifications();
            var seen = _Shell.Client.ScanFollowedAndCanceled("ServiceJobs.Owner", "ServiceJobs.Other", catalog);

            Assert.Equal(new[]
            {
                "scan with catalog: AccessDeniedException",
                "scan including ignored updates with catalog: AccessDeniedException",
                "progress seen: True",
                "request of: ServiceJobs.Owner",
                "second operation: ServiceBusyException",
                "cancel by other: InvalidOperationException",
                "cancel by owner: none",
                "end: UpdateOperationCancellationException",
                "canceled: True",
            }, seen);

            // clients following the service saw it busy, its progress, the operation start and stop
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (Array.LastIndexOf(_Shell.Client.Notifications(), "state:NotBusy") < Array.IndexOf(_Shell.Client.Notifications(), "state:Busy")
                   && watch.Elapsed.TotalSeconds < 5)
            {
                Thread.Sleep(100);
            }
            var notifications = _Shell.Client.Notifications();
            Assert.Contains("state:Busy", notifications);
            Assert.True(Array.LastIndexOf(notifications, "state:NotBusy") > Array.IndexOf(notifications, "state:Busy"), string.Join(", ", notifications));
            Assert.Contains(notifications, item => item.StartsWith("OperationStarted;"));
            Assert.Contains(notifications, item => item.StartsWith("progress:") && item.EndsWith(":False"));
            Assert.Contains(notifications, item => item.StartsWith("progress:") && item.EndsWith(":True"));
            Assert.Contains(notifications, item => item.StartsWith("OperationStopped;"));
        }

        [Fact]
        public void OperationIsRefusedWhileARebootIsPendingOrTheServiceIsBlocked()
        {
            try
            {
                _Shell.Service.SetServiceState(ServiceStateMonitor.ServiceStates.RequiredRebootPending);
                Assert.Equal("RebootPendingException", _Shell.Client.StartOperation("ServiceJobs.Reboot"));

                _Shell.Service.SetServiceState(ServiceStateMonitor.ServiceStates.Starting);
                Assert.Equal("ServiceBlockedException", _Shell.Client.StartOperation("ServiceJobs.Reboot"));
            }
            finally
            {
                _Shell.Service.SetServiceState(ServiceStateMonitor.ServiceStates.NotBusy);
            }
        }
    }
}
