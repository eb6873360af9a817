using System.IO;
using System.Linq;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// The install half of ApplyUpdates (UpdateOperation.Apply and Install, F5/F7/F8) running real DUP packages (the
    /// DupInstaller stand-in, each with the exit code it was made with): a package whose download failed its check is
    /// not run, the others run with the switches of the code in order (application/driver first, BIOS last), their
    /// exit codes give the results, and a reboot is asked for when one package needs it.
    /// </summary>
    public class ApplyOperationTests
    {
        [Fact]
        public void PackagesRunInOrderWithBiosLastAndExitCodesGiveTheResults()
        {
            var root = ShellTestFiles.NewFolder();
            var data = Path.Combine(root, "data");
            var downloads = Directory.CreateDirectory(Path.Combine(data, "Torritix", "UpdateService", "Downloads")).FullName;
            var make = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "DupInstaller", "make-test-package.sh");
            foreach (var package in new[] { "BIOS:0", "APP:0", "DRV:2", "FAIL:1", "BAD:0" })
            {
                var parts = package.Split(':');
                ShellTestFiles.Run(make, $"{parts[1]} \"{Path.Combine(downloads, parts[0] + ".EXE")}\" none");
            }

            var record = Path.Combine(root, "record.log");
            var runner = OperationsProcess.CompileRunner(root, "ApplyRunner");
            var lines = OperationsProcess.RunLines("mono",
                $"--debug \"{runner}\" BIOS1:Bios:{downloads}/BIOS.EXE DRV2:Driver:{downloads}/DRV.EXE APP0:Application:{downloads}/APP.EXE " +
                $"FAIL1:Driver:{downloads}/FAIL.EXE BAD:Driver:{downloads}/BAD.EXE:FileContentInvalid",
                Path.Combine(root, "registry"), data, "TORRITIX_DUP_RECORD", record);

            Assert.Contains("result APP0 Success", lines);
            Assert.Contains("result DRV2 SuccessReboot", lines);
            Assert.Contains("result FAIL1 Failed", lines);
            Assert.Contains("result BIOS1 Success", lines);
            Assert.Contains("result BAD HashValidationFailedError", lines);
            Assert.Contains("reboot True", lines);

            // the runs, in order: the package that failed its download check is not among them, the BIOS is last
            var runs = File.ReadAllLines(record).Select(line => line.Split(' ')[0]).ToArray();
            Assert.Equal(new[] { "APP.EXE", "DRV.EXE", "FAIL.EXE", "BIOS.EXE" }, runs);
            Assert.StartsWith("BIOS.EXE /s /l ", File.ReadAllLines(record).Last());
        }
    }
}
