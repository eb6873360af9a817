using System;
using System.Linq;
using Xunit;

namespace Torritix.Tests.ScanApply
{
    /// <summary>
    /// The scan jobs through the hosted service (mono-service, UpdateClient), on this machine's catalog and inventory.
    /// </summary>
    public class ScanJobTests : IClassFixture<ScanApplyShell>
    {
        private readonly ScanApplyShell _Shell;

        public ScanJobTests(ScanApplyShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void ScansAnswerWhatTheCatalogGivesAndRefuseMissingOrUnsignedCatalogs()
        {
            var client = _Shell.Client;
            Assert.Equal(DateTime.MinValue, client.GetLastCheck());

            // applicable: the newer drivers and the BIOS; the installed driver and the other system's BIOS left out
            var scan = client.Scan();
            Assert.Equal("Success", scan[0]);
            Assert.Equal("SABIOS,SADRVA,SADRVB,SADRVC", scan[1]);
            Assert.NotEqual(DateTime.MinValue, client.GetLastCheck());
            Assert.DoesNotContain("USED_SCAN_CACHING", scan[2]);
            // a later scan within the cache timeout answers from the applicability cache (the second is fresh on this
            // host: without WMI the first scan learns the system ID only from its inventory, after the cache settings)
            client.Scan();
            var cached = client.Scan();
            Assert.Equal(scan[1], cached[1]);
            Assert.Contains("USED_SCAN_CACHING", cached[2]);
            Assert.Equal("SABIOS,SADRVA,SADRVB,SADRVC", client.ScanIncludingIsvIgnore());
            Assert.True(client.IsTorritixCatalogSupported());
            Assert.Equal(ScanApplyShell.SYSTEM_ID + ":True", client.Inventory());

            // an unsigned catalog is refused (not secure), as is a catalog that is not there
            _Shell.Seed(_Shell.UnsignedCatalog);
            scan = client.Scan();
            Assert.Equal(new[] { "SCAN_CACHING_DISABLED", string.Empty }, scan.Take(2));
            Assert.Contains("CatalogNotSecure", scan[2]);
            Assert.False(client.IsTorritixCatalogSupported());
            _Shell.Seed(_Shell.MissingCatalog);
            scan = client.Scan();
            Assert.Equal(new[] { "CatalogDownloadError", string.Empty }, scan.Take(2));
            Assert.DoesNotContain("CatalogNotSecure", scan[2]);

            Assert.DoesNotContain("Attempt to exit a stage that was not started", ScanApplyShell.ReadShared(_Shell.ServiceLog));
        }
    }
}
