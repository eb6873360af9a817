using System;
using System.IO;
using System.Security.Cryptography;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.AdrIsv
{
    /// <summary>
    /// ISV apply and locks through the running shell (UpdateClient → IUpdate → GetIsvUpdates, ApplyIsvUpdateOperation /
    /// IgnoreList).
    /// </summary>
    public class AdrIsvJobTests : IClassFixture<AdrIsvShell>
    {
        private readonly AdrIsvShell _Shell;

        public AdrIsvJobTests(AdrIsvShell shell)
        {
            _Shell = shell;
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
    }
}
