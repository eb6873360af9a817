using System;
using System.IO;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.AdrIsv
{
    /// <summary>
    /// Driver restore through the running shell (UpdateClient → IUpdate → AdrOperation → WmiQuery, the
    /// WindowsManagement.Principal module, DriverLibraryInstaller), in a shell of its own.
    /// </summary>
    public class DriverRestoreJobTests : IClassFixture<AdrIsvShell>
    {
        private readonly AdrIsvShell _Shell;

        public DriverRestoreJobTests(AdrIsvShell shell)
        {
            _Shell = shell;
        }

        /// <summary>
        /// The configured driver pack, made for this machine (the system ID the stand-ins report, the kernel's version
        /// and the architecture), is fetched, its signature checked, extracted with expand and its Manifest.xml read; the
        /// release for this system, OS and architecture is chosen by the system details the WindowsManagement.Principal
        /// module gives (WmiQuery) and reported: the result lists it (no installer runs here: dpinst is left out). A pack
        /// named by the client needs an administrator (no caller identity over NetTcp).
        /// </summary>
        [Fact]
        public void DriverRestoreChoosesThisMachinesReleasesFromTheConfiguredCab()
        {
            var kernel = File.ReadAllText("/proc/sys/kernel/osrelease").Split('.', '-');
            var machine = File.ReadAllText("/proc/sys/kernel/arch").Trim();
            var architecture = machine == "aarch64" ? "arm64" : machine == "x86_64" ? "x64" : "x86";
            var pack = Path.Combine(_Shell.Root, "pack");
            LayOutDriverPack(pack, kernel[0] + "." + kernel[1], architecture);
            var unsigned = Path.Combine(_Shell.Root, "DriverPack.unsigned.cab");
            ShellTestFiles.Run("sh", $"-c \"cd '{pack}' && gcab -c '{unsigned}' Manifest.xml Win10/{architecture}/Audio/RID01/testaudio.inf\"");
            ShellTestFiles.Sign(unsigned, _Shell.DriverPack);

            Assert.StartsWith("AccessDeniedException|", _Shell.Client.ApplyDriverRestore(_Shell.DriverPack));

            // the installer that could not run (dpinst is left out) installed nothing: no reboot is required
            Assert.Equal("DriverRestoreApplyResult|False|Test Audio Driver", _Shell.Client.ApplyDriverRestore());
        }

        /// <summary>
        /// A driver pack as the vendor ships it: Manifest.xml and the drivers under OS type / arch / category / release,
        /// for the OS version (major.minor) and architecture given.
        /// </summary>
        internal static void LayOutDriverPack(string folder, string version = "10.0", string architecture = "x64")
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AdrIsv");
            var release = Path.Combine(folder, "Win10", architecture, "Audio", "RID01");
            Directory.CreateDirectory(release);
            var versions = version.Split('.');
            File.WriteAllText(Path.Combine(folder, "Manifest.xml"),
                File.ReadAllText(Path.Combine(source, "Manifest.xml"))
                    .Replace("MajorVersion=\"10\" MinorVersion=\"0\"", $"MajorVersion=\"{versions[0]}\" MinorVersion=\"{versions[1]}\"")
                    .Replace("Arch=\"x64\"", $"Arch=\"{architecture}\""));
            File.Copy(Path.Combine(source, "testaudio.inf"), Path.Combine(release, "testaudio.inf"), true);
        }
    }
}
