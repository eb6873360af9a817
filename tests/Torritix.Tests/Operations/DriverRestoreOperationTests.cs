using System;
using System.IO;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// Advanced Driver Restore (AdrOperation) from a driver pack given by its cab path, in a child process
    /// (Data/Operations/AdrRunner.cs.txt): a missing pack and an unsigned pack are refused before anything is extracted;
    /// a signed pack is extracted with expand.exe (stubs/expand on PATH) and refused when it holds no valid driver
    /// library manifest.
    /// </summary>
    public class DriverRestoreOperationTests
    {
        [Fact]
        public void MissingUnsignedAndInvalidDriverPacksEndWithTheCodesErrors()
        {
            var root = ShellTestFiles.NewFolder();
            var manifest = Path.Combine(root, "Manifest.xml");
            File.WriteAllText(manifest, "<Manifest/>");
            var unsigned = Path.Combine(root, "pack.cab");
            ShellTestFiles.Run("gcab", $"-c -n \"{unsigned}\" \"{manifest}\"");
            var signed = Path.Combine(root, "signed.cab");
            ShellTestFiles.Sign(unsigned, signed);

            var runner = OperationsProcess.CompileRunner(root, "AdrRunner");
            var path = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "expand") + ":" + Environment.GetEnvironmentVariable("PATH");
            string[] Run(string cab) => OperationsProcess.RunLines("mono", $"--debug \"{runner}\" \"{cab}\"",
                Path.Combine(root, "registry"), Path.Combine(root, "data"), "PATH", path);

            Assert.Contains("fault Driver file does not exist.", Run(Path.Combine(root, "missing.cab")));
            Assert.Contains("fault CAB/DUP file is not signed.", Run(unsigned));
            Assert.Contains("fault Cannot read driver library manifest file.", Run(signed));
        }
    }
}
