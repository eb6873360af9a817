using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Update;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.ServiceJobs
{
    [Collection(RunningShell.COLLECTION)]
    public class SelfUpdateJobTests
    {
        private readonly RunningShell _Shell;

        public SelfUpdateJobTests(RunningShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void RegistrationIsListedNotifiedAndRemoved()
        {
            // the application's own updater, signed by the maker
            var folder = ShellTestFiles.NewFolder();
            var updater = Path.Combine(folder, "updater.exe");
            ShellTestFiles.Run("mcs", $"-out:\"{updater}.unsigned\" \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ServiceJobs", "SelfUpdater.cs.txt")}\"");
            ShellTestFiles.Sign(updater + ".unsigned", updater);

            var componentId = "ServiceJobs-" + Guid.NewGuid().ToString("N");
            _Shell.Client.WatchNotifications();
            Assert.True(_Shell.Service.RegisterForSelfUpdate("ServiceJobsApp", componentId, UpdateAction.ExecuteCustomUpdater, updater));
            try
            {
                Assert.Contains(componentId + "|" + UpdateAction.ExecuteCustomUpdater + "|" + updater, _Shell.Service.Registrations());

                _Shell.Service.ScheduledScanFound(componentId, "R2001");
                var watch = Stopwatch.StartNew();
                while (!_Shell.Client.Notifications().Any(item => item.StartsWith("SelfUpdateAvailable;") && item.Contains(componentId)) && watch.Elapsed.TotalSeconds < 10)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains(_Shell.Client.Notifications(), item => item.StartsWith("SelfUpdateAvailable;") && item.Contains(componentId) && item.Contains("R2001"));
                Assert.True(File.Exists(Path.Combine(folder, "ran.txt")), "the registered updater was not run");

                // the application registers again with another component (StartDUCP, the registration's name of the action)
                Assert.True(_Shell.Service.RegisterForSelfUpdate("ServiceJobsApp", componentId + "-2", UpdateAction.StartDUCP, updater));
                Assert.Contains(componentId + "-2|" + UpdateAction.StartDUCP + "|" + updater, _Shell.Service.Registrations());
            }
            finally
            {
                Assert.True(_Shell.Service.UnRegisterForSelfUpdate(componentId + "-2"));
            }
            Assert.DoesNotContain(_Shell.Service.Registrations(), item => item.StartsWith(componentId));
            Directory.Delete(folder, true);
        }
    }
}
