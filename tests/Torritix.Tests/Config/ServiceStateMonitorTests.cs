using System;
using System.Threading;
using Torritix.Obviria.Configuration;
using Xunit;

namespace Torritix.Tests.Config
{
    /// <summary>
    /// A client's state monitor sees what the service side (here another application domain of this process; the
    /// service and its clients share the state file under the data folder) sets.
    /// </summary>
    public class ServiceStateMonitorTests
    {
        [Fact]
        public void ClientSeesServiceStateProgressAndNotifications()
        {
            var domain = AppDomain.CreateDomain("ServiceSide", null, AppDomain.CurrentDomain.SetupInformation);
            var client = StateMonitorFactory.CreateClientInstance();
            try
            {
                domain.DoCallBack(ServiceSideIdle);
                Thread.Sleep(600);

                var busy = new ManualResetEventSlim();
                var progress = new ManualResetEventSlim();
                var notified = new ManualResetEventSlim();
                ServiceStateChangedEventArgs stateArgs = null;
                OperationProgressChangedEventArgs progressArgs = null;
                string notification = null;
                client.StateChangedEvent += (s, e) => { if (e.NewState == ServiceStateMonitor.ServiceStates.Busy) { stateArgs = e; busy.Set(); } };
                client.ProgressChangedEvent += (s, e) => { if (e.ProgressItemName == "BIOS A08" && e.Completion == 0.5f) { progressArgs = e; progress.Set(); } };
                client.NotificationEvent += (s, e) => { if (e.Content.StartsWith("CatalogChanged")) { notification = e.Content; notified.Set(); } };

                domain.DoCallBack(ServiceSideOperation);

                Assert.True(busy.Wait(TimeSpan.FromSeconds(10)), "no state change seen");
                Assert.Equal(ServiceStateMonitor.ServiceStates.Idle, stateArgs.PriorState);
                Assert.True(client.IsBusy);
                Assert.Equal("Test Client", client.GetBusyProperty("Owner"));
                Assert.True(progress.Wait(TimeSpan.FromSeconds(10)), "no progress seen");
                Assert.Equal("BIOS A08", client.ProgressItemName);
                Assert.True(notified.Wait(TimeSpan.FromSeconds(10)), "no notification seen");
                Assert.Equal("CatalogChanged", notification);
            }
            finally
            {
                StateMonitorFactory.Dispose();
                AppDomain.Unload(domain);
            }
        }

        private static void ServiceSideIdle()
        {
            StateMonitorFactory.GetInstance().CurrentServiceState = ServiceStateMonitor.ServiceStates.Idle;
        }

        private static void ServiceSideOperation()
        {
            var monitor = StateMonitorFactory.GetInstance();
            monitor.SetBusy("Operation Name = Scan, Owner = Test Client, Application Version = 1.0");
            monitor.ProgressItemName = "BIOS A08";
            monitor.ProgressCompletion = 0.5f;
            monitor.SendNotification(ServiceStateMonitor.SSMNotificationTypes.CatalogChanged.ToString());
        }
    }
}
