using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torritix.Obviria.Configuration;
using Xunit;

namespace Torritix.Tests.Jobs7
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
            // a catalog server on this machine that takes the connection and never answers: the scan keeps running
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var held = new List<Socket>();
            var accepting = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var socket = listener.AcceptSocket();
                        lock (held)
                        {
                            held.Add(socket);
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true };
            accepting.Start();
            try
            {
                var catalog = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/catalog/Catalog.cab");
                _Shell.Client.WatchNotifications();
                var seen = _Shell.Client.ScanFollowedAndCanceled("Jobs7.Owner", "Jobs7.Other", catalog);

                Assert.Equal(new[]
                {
                    "scan with catalog: AccessDeniedException",
                    "progress seen: True",
                    "request of: Jobs7.Owner",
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
            finally
            {
                listener.Stop();
                lock (held)
                {
                    held.ForEach(socket => socket.Close());
                }
            }
        }

        [Fact]
        public void OperationIsRefusedWhileARebootIsPendingOrTheServiceIsBlocked()
        {
            try
            {
                _Shell.Service.SetServiceState(ServiceStateMonitor.ServiceStates.RequiredRebootPending);
                Assert.Equal("RebootPendingException", _Shell.Client.StartOperation("Jobs7.Reboot"));

                _Shell.Service.SetServiceState(ServiceStateMonitor.ServiceStates.Starting);
                Assert.Equal("ServiceBlockedException", _Shell.Client.StartOperation("Jobs7.Reboot"));
            }
            finally
            {
                _Shell.Service.SetServiceState(ServiceStateMonitor.ServiceStates.NotBusy);
            }
        }
    }
}
