using System;
using Xunit;

namespace Torritix.Tests.ServiceJobs
{
    /// <summary>
    /// Logs and state read back from the running service: what the service writes to its activity log comes back
    /// to each application filtered by application and time range.
    /// </summary>
    [Collection(RunningShell.COLLECTION)]
    public class ActivityLogJobTests
    {
        private readonly RunningShell _Shell;

        public ActivityLogJobTests(RunningShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void ActivityLogListsTheApplicationsOwnEntriesOfTheTimeRange()
        {
            var before = DateTime.UtcNow.AddSeconds(-1);
            _Shell.Client.GetLastCheck("ServiceJobs.First");
            _Shell.Client.GetLastUpdate("ServiceJobs.Second");

            var lastHour = _Shell.Client.GetActivityLog("ServiceJobs.First", DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Contains("ServiceJobs.First|Checking last update...", lastHour);
            Assert.DoesNotContain(lastHour, entry => !entry.StartsWith("ServiceJobs.First|"));

            Assert.Empty(_Shell.Client.GetActivityLog("ServiceJobs.First", before.AddHours(-2), before.AddHours(-1)));
        }
    }
}
