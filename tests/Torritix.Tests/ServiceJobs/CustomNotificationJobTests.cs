using System.Collections.Generic;
using Xunit;

namespace Torritix.Tests.ServiceJobs
{
    [Collection(RunningShell.COLLECTION)]
    public class CustomNotificationJobTests
    {
        private readonly RunningShell _Shell;

        public CustomNotificationJobTests(RunningShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void CustomNotificationCommandIsTakenAndItsDetailsReadBack()
        {
            Assert.Equal("AccessDeniedException", _Shell.Client.Refusal("ServiceJobs.Notify", "ExecuteCustomNotificationCommand"));
            Assert.Null(_Shell.Client.GetCustomNotificationDetails("ServiceJobs.Notify"));

            _Shell.Service.ExecuteCustomNotificationCommand(new Dictionary<string, string>
            {
                { "-heading", "Maintenance" },
                { "-body", "Updates are installed tonight" },
                { "-timestamp", "12/24/2030 10:30:00 PM" },
            });

            Assert.Equal("Maintenance|Updates are installed tonight|12/24/2030 10:30:00 PM", _Shell.Client.GetCustomNotificationDetails("ServiceJobs.Notify"));
        }
    }
}
