using System;
using System.IO;
using Torritix.Obviria.Scheduler;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// The service's scheduler storage, in which an apply or a driver restore that needs a restart registers its events
    /// under the maker's client name ("Torritix Command | Update"), read back by UpdateOperation.GetScheduledEventAppID.
    /// </summary>
    public class SchedulerStorageTests
    {
        [Fact]
        public void EventOfAnAppIdHoldingTheSeparatorReadsBackAsWritten()
        {
            const string appId = "Torritix Command | Update";
            var path = Path.Combine(ShellTestFiles.NewFolder(), "Scheduler", "ServiceScheduler.xml");
            using (var scheduler = Scheduler.CreateScheduler(path))
            {
                Assert.NotNull(scheduler.RegisterOneTimeEvent(appId, 7, DateTime.Now.AddMinutes(5)));
            }

            using (var scheduler = Scheduler.CreateScheduler(path))
            {
                Assert.True(scheduler.IsOneTimeEventAlreadyRegistered(appId, 7));
                Assert.Equal(new[] { appId }, scheduler.GetEventsAppIdList());
            }
        }
    }
}
