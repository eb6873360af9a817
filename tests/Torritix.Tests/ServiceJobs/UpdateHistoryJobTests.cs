using System.Linq;
using Xunit;

namespace Torritix.Tests.ServiceJobs
{
    [Collection(RunningShell.COLLECTION)]
    public class UpdateHistoryJobTests
    {
        private readonly RunningShell _Shell;

        public UpdateHistoryJobTests(RunningShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void UpdateHistoryListsTheApplicationsSuccessfulInstallations()
        {
            _Shell.Client.RecordInstallation("ServiceJobs.History", "R1001", "Audio Driver", 0);
            _Shell.Client.RecordInstallation("ServiceJobs.History", "R1002", "Video Driver", 1);
            _Shell.Client.RecordInstallation("ServiceJobs.History", "R1003", "Chipset Driver", 2);
            _Shell.Client.RecordInstallation("ServiceJobs.Other", "R1004", "Network Driver", 0);

            var history = _Shell.Client.GetUpdateHistory("ServiceJobs.History");

            Assert.Equal(new[] { "R1001|Audio Driver|1.0.0", "R1003|Chipset Driver|1.0.0" }, history.OrderBy(item => item).ToArray());
        }
    }
}
