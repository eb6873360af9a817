using System;
using System.IO;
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
            var unsigned = MakeDriverPack(Path.Combine(_Shell.Root, "pack"));
            ShellTestFiles.Sign(unsigned, _Shell.DriverPack);

            var restore = _Shell.Client.ApplyDriverRestore();
            Assert.StartsWith("InvalidDriverPackageException|", restore);
            Assert.DoesNotContain("manifest", restore);

            Assert.StartsWith("AccessDeniedException|", _Shell.Client.ApplyDriverRestore(_Shell.DriverPack));

            File.Copy(unsigned, _Shell.DriverPack, true);
            Assert.Equal("Exception|CAB/DUP file is not signed.", _Shell.Client.ApplyDriverRestore());
        }

        /// <summary>
        /// The locks an ISV apply leaves (IgnoreList.AddIsvLock) are listed by GetISVLocks and removed one by one or all.
        /// </summary>
        [Fact]
        public void IsvLocksAreListedAndUnlocked()
        {
            Assert.Equal(new[] { "4660|ISV Audio", "4661|ISV Camera" }, _Shell.Client.GetISVLocks());

            _Shell.Client.UnlockISVComponent("4660");
            Assert.Equal(new[] { "4661|ISV Camera" }, _Shell.Client.GetISVLocks());

            _Shell.Client.UnlockAllISVComponents();
            Assert.Empty(_Shell.Client.GetISVLocks());
        }

        /// <summary>
        /// A driver pack as the vendor ships it: Manifest.xml and the drivers under OS type / arch / category / release.
        /// </summary>
        internal static string MakeDriverPack(string folder)
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AdrIsv");
            var release = Path.Combine(folder, "Win10", "x64", "Audio", "RID01");
            Directory.CreateDirectory(release);
            File.Copy(Path.Combine(source, "Manifest.xml"), Path.Combine(folder, "Manifest.xml"), true);
            File.Copy(Path.Combine(source, "testaudio.inf"), Path.Combine(release, "testaudio.inf"), true);
            var cab = Path.Combine(Path.GetDirectoryName(folder), "DriverPack.unsigned.cab");
            ShellTestFiles.Run("sh", $"-c \"cd '{folder}' && gcab -c '{cab}' Manifest.xml Win10/x64/Audio/RID01/testaudio.inf\"");
            return cab;
        }
    }
}
