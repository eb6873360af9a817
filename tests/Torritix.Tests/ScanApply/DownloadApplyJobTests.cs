using System.IO;
using System.Linq;
using Xunit;

namespace Torritix.Tests.ScanApply
{
    /// <summary>
    /// Download and apply of a scan's result through the hosted service (mono-service, UpdateClient): the DUP
    /// stand-in packages of the catalog's repository folder are fetched, checked and run as the code runs them.
    /// </summary>
    public class DownloadApplyJobTests : IClassFixture<ScanApplyShell>
    {
        private readonly ScanApplyShell _Shell;

        public DownloadApplyJobTests(ScanApplyShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void ScanResultIsDownloadedAndAppliedBiosLast()
        {
            var answers = _Shell.Client.DownloadAndApply();

            // SADRVC's file does not match its catalog hash: deleted, never run
            Assert.Equal("download: SABIOS=NoError SADRVA=NoError SADRVB=NoError SADRVC=FileContentInvalid", answers[0]);
            Assert.Equal("apply: SABIOS=Success SADRVA=Success SADRVB=SuccessReboot SADRVC=HashValidationFailedError", answers[1]);
            Assert.Equal("reboot: True", answers[2]);
            Assert.Equal("pending: ", answers[3]);
            // the service remembers installed drivers, not BIOS
            Assert.Equal("installed: SADRVA,SADRVB", answers[4]);

            var runs = File.ReadAllLines(_Shell.DupRecord).Select(line => line.Split(' ')[0]).ToArray();
            Assert.Equal(new[] { "SADRVA.exe", "SADRVB.exe", "SABIOS.exe" }, runs);
        }
    }
}
