using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.AdrIsv
{
    /// <summary>
    /// Driver restore and ISV locks through the running shell (UpdateClient → IUpdate → AdrOperation / IgnoreList).
    /// </summary>
    public class AdrIsvJobTests : IClassFixture<AdrIsvShell>
    {
        private readonly AdrIsvShell _Shell;

        public AdrIsvJobTests(AdrIsvShell shell)
        {
            _Shell = shell;
        }

        /// <summary>
        /// The configured driver pack is fetched, its signature checked, extracted with expand and its Manifest.xml read;
        /// WMI gives no system model under Mono, so the pack is refused as not for this system (the answer the code
        /// gives when the host says no). An unsigned pack is refused before extraction; a pack named by the client
        /// needs an administrator (no caller identity over NetTcp).
        /// </summary>
        [Fact]
        public void DriverRestoreRunsFromTheConfiguredCab()
        {
            var pack = Path.Combine(_Shell.Root, "pack");
            LayOutDriverPack(pack);
            var unsigned = Path.Combine(_Shell.Root, "DriverPack.unsigned.cab");
            ShellTestFiles.Run("sh", $"-c \"cd '{pack}' && gcab -c '{unsigned}' Manifest.xml Win10/x64/Audio/RID01/testaudio.inf\"");
            ShellTestFiles.Sign(unsigned, _Shell.DriverPack);

            var restore = _Shell.Client.ApplyDriverRestore();
            Assert.StartsWith("InvalidDriverPackageException|", restore);
            Assert.DoesNotContain("manifest", restore);

            Assert.StartsWith("AccessDeniedException|", _Shell.Client.ApplyDriverRestore(_Shell.DriverPack));

            File.Copy(unsigned, _Shell.DriverPack, true);
            Assert.Equal("Exception|CAB/DUP file is not signed.", _Shell.Client.ApplyDriverRestore());
        }

        /// <summary>
        /// The module's ISV scan finds the ISV update of the catalog served on this machine (HTTPS, localhost) for a
        /// device of the collector's inventory; ApplyIsvUpdateOperation downloads, checks and runs it (DUP stand-in)
        /// and locks the device (runner process on the shell's registry). Through the shell GetISVLocks lists that
        /// lock beside the ones set before, UnlockISVComponent removes it and UnlockAllISVComponents the rest.
        /// </summary>
        [Fact]
        public void IsvUpdateIsAppliedLockedListedAndUnlocked()
        {
            var output = RunIsvRunner();
            Assert.Contains("device 159 BIOS ISV01", output);
            Assert.Contains("result ISV01 Success", output);

            Assert.Equal(new[] { "4660|ISV Audio", "4661|ISV Camera", "159|BIOS" }, _Shell.Client.GetISVLocks());

            _Shell.Client.UnlockISVComponent("159");
            Assert.Equal(new[] { "4660|ISV Audio", "4661|ISV Camera" }, _Shell.Client.GetISVLocks());

            _Shell.Client.UnlockAllISVComponents();
            Assert.Empty(_Shell.Client.GetISVLocks());
        }

        /// <summary>
        /// Serves the ISV catalog (CAB) and a maker-signed DUP package (exit code 0) over HTTPS with a certificate of the
        /// test root (trusted for the runner's TLS in its own HOME), then runs Data/AdrIsv/IsvRunner.cs.txt.
        /// </summary>
        private string RunIsvRunner()
        {
            var root = _Shell.Root;
            var served = Path.Combine(root, "served");
            Directory.CreateDirectory(Path.Combine(served, "catalog"));
            Directory.CreateDirectory(Path.Combine(served, "ISV"));
            var package = Path.Combine(served, "ISV", "ISV01.exe");
            ShellTestFiles.Run(Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "DupInstaller", "make-test-package.sh"), $"0 \"{package}\"");
            string hash;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(package))
            {
                hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
            var catalogFolder = Path.Combine(root, "isv-catalog");
            Directory.CreateDirectory(catalogFolder);
            File.WriteAllText(Path.Combine(catalogFolder, "ISVCatalogPC.xml"),
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AdrIsv", "ISVCatalogPC.xml"))
                    .Replace("size=\"SIZE\"", $"size=\"{new FileInfo(package).Length}\"").Replace(">SHA256<", $">{hash}<"));
            ShellTestFiles.Run("sh", $"-c \"cd '{catalogFolder}' && gcab -c '{Path.Combine(served, "catalog", "ISVCatalogPC.cab")}' ISVCatalogPC.xml\"");

            var home = Path.Combine(root, "home");
            var realHome = Environment.GetEnvironmentVariable("HOME");
            ShellTestFiles.Run("sh", "-c \"" +
                $"set -e; cd '{root}'; CA='{realHome}/.torritix-test-signing'; " +
                "openssl req -newkey rsa:2048 -nodes -sha256 -subj /CN=localhost -keyout tls.key -out tls.csr 2>/dev/null; " +
                "printf 'basicConstraints=CA:FALSE\\nextendedKeyUsage=serverAuth\\nsubjectAltName=DNS:localhost,IP:127.0.0.1\\n' > tls.ext; " +
                "openssl x509 -req -in tls.csr -CA $CA/root.crt -CAkey $CA/root.key -CAcreateserial -sha256 -days 2 -extfile tls.ext -out tls.crt 2>/dev/null; " +
                "openssl pkcs12 -export -legacy -in tls.crt -inkey tls.key -out tls.pfx -passout pass:test; " +
                $"mkdir -p '{home}/.config/.mono/new-certs/Trust'; cp -r '{realHome}/.config/.mono/certs' '{home}/.config/.mono/'; " +
                $"cp $CA/root.crt '{home}/.config/.mono/new-certs/Trust/'$(openssl x509 -hash -noout -in $CA/root.crt).0\"");

            var runner = Path.Combine(_Shell.Install, "IsvRunner.exe");
            ShellTestFiles.Run("mcs", $"-r:\"{Path.Combine(_Shell.Install, "Torritix.Obviria.Framework.dll")}\" -out:\"{runner}\" \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AdrIsv", "IsvRunner.cs.txt")}\"");
            File.WriteAllText(runner + ".config", "<?xml version=\"1.0\"?><configuration><appSettings>" +
                $"<add key=\"PlatinumConnectionUrl\" value=\"{_Shell.TelemetryUrl}\" /></appSettings></configuration>");
            var startInfo = new ProcessStartInfo("mono", $"\"{runner}\" \"{served}\" \"{Path.Combine(root, "tls.pfx")}\" test")
            {
                UseShellExecute = false,
                WorkingDirectory = _Shell.Install,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["HOME"] = home;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = _Shell.Registry;
            startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = Path.Combine(root, "runner-data");
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "expand") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                }
                return output.Result + error.Result;
            }
        }

        /// <summary>
        /// A driver pack as the vendor ships it: Manifest.xml and the drivers under OS type / arch / category / release.
        /// </summary>
        internal static void LayOutDriverPack(string folder)
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AdrIsv");
            var release = Path.Combine(folder, "Win10", "x64", "Audio", "RID01");
            Directory.CreateDirectory(release);
            File.Copy(Path.Combine(source, "Manifest.xml"), Path.Combine(folder, "Manifest.xml"), true);
            File.Copy(Path.Combine(source, "testaudio.inf"), Path.Combine(release, "testaudio.inf"), true);
        }
    }
}
