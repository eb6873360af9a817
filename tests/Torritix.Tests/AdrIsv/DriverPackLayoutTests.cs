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
    /// OS type / arch / category / release, and the system's driver root (the second, "all drivers" pass).
    /// </summary>
    public class DriverPackLayoutTests
    {
        [Fact]
        public void ReleasesAndDriverRootAreFoundInTheExtractedPack()
        {
            var folder = ShellTestFiles.NewFolder();
            try
            {
                DriverRestoreJobTests.LayOutDriverPack(folder);
                var manifest = XmlSerialized.LoadFromFile<DriverLibraryManifest>(Path.Combine(folder, "Manifest.xml"));

                var releases = manifest.GetDriverReleases(folder, System("0A1B", "10.0", "x64"), "Board 0A1B", out string root);
                Assert.Equal(Path.Combine(folder, "Win10", "x64", "Audio", "RID01"), Assert.Single(releases).DriverFilePath);
                Assert.Equal(Path.Combine(folder, "Win10", "x64"), root);

                Assert.Null(manifest.GetDriverReleases(folder, System("0B00", "10.0", "arm64"), "Other", out root));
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
