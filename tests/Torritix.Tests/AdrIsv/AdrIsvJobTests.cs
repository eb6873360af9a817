using System;
using System.IO;
using System.Security.Cryptography;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.AdrIsv
{
    /// <summary>
    /// Driver restore and ISV apply and locks through the running shell (UpdateClient → IUpdate → AdrOperation /
    /// GetIsvUpdates, ApplyIsvUpdateOperation / IgnoreList).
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
        /// Through the shell and UpdateClient: the ISV scan reads the ISV catalog from the online base location (an http
        /// server on this machine) and finds its update for a device of the collector's inventory; ApplyAndLockISVUpdates
        /// downloads it from the catalog's base location, checks size, hash and signature, runs it (DUP stand-in) and
        /// locks the device. GetISVLocks lists that lock beside the ones set before, UnlockISVComponent removes it and
        /// UnlockAllISVComponents the rest.
        /// </summary>
        [Fact]
        public void IsvUpdateIsAppliedLockedListedAndUnlocked()
        {
            var package = Path.Combine(_Shell.Served, "ISV01.exe");
            ShellTestFiles.Run(Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "DupInstaller", "make-test-package.sh"), $"0 \"{package}\"");
            string hash;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(package))
            {
                hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
            var catalogFolder = Path.Combine(_Shell.Root, "isv-catalog");
            Directory.CreateDirectory(catalogFolder);
            File.WriteAllText(Path.Combine(catalogFolder, "ISVCatalogPC.xml"),
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AdrIsv", "ISVCatalogPC.xml"))
                    .Replace("baseLocation=\"localhost\"", $"baseLocation=\"{_Shell.OnlineBase.Authority}\"")
                    .Replace("size=\"SIZE\"", $"size=\"{new FileInfo(package).Length}\"").Replace(">SHA256<", $">{hash}<"));
            ShellTestFiles.Run("sh", $"-c \"cd '{catalogFolder}' && gcab -c '{Path.Combine(_Shell.Served, "ISVCatalogPC.cab")}' ISVCatalogPC.xml\"");

            Assert.Equal(new[] { "159 BIOS: ISV01", "ISV01=Success" }, _Shell.Client.ScanApplyAndLockIsv());

            Assert.Equal(new[] { "4660|ISV Audio", "4661|ISV Camera", "159|BIOS" }, _Shell.Client.GetISVLocks());

            _Shell.Client.UnlockISVComponent("159");
            Assert.Equal(new[] { "4660|ISV Audio", "4661|ISV Camera" }, _Shell.Client.GetISVLocks());

            _Shell.Client.UnlockAllISVComponents();
            Assert.Empty(_Shell.Client.GetISVLocks());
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
