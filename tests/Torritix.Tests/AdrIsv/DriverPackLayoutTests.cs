using System;
using System.IO;
using System.Reflection;
using Torritix.Obviria.Update.Operations;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.XmlModels.ADR;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.AdrIsv
{
    /// <summary>
    /// Where the driver restore installs from: the releases of the extracted pack for this system and OS, found under
    /// OS type / arch / category / release (DriverRestoreJobTests), and the pack's root (the second, "all drivers" pass)
    /// when no release is for the system.
    /// </summary>
    public class DriverPackLayoutTests
    {
        [Fact]
        public void AnotherSystemFindsNoReleaseAndThePacksRoot()
        {
            var folder = ShellTestFiles.NewFolder();
            try
            {
                DriverRestoreJobTests.LayOutDriverPack(folder);
                var manifest = XmlSerialized.LoadFromFile<DriverLibraryManifest>(Path.Combine(folder, "Manifest.xml"));

                Assert.Null(manifest.GetDriverReleases(folder, System("0B00", "10.0", "arm64"), "Other", out string root));
                Assert.Equal(folder, root);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>The system details AdrOperation reads from WMI.</summary>
        private static WmiQuery System(string systemId, string version, string architecture)
        {
            var constructor = typeof(WmiQuery).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0];
            return (WmiQuery)constructor.Invoke(new object[] { "Test", version, systemId, architecture, "Windows10" });
        }
    }
}
