using System;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.XmlModels;
using Xunit;

namespace Torritix.Tests.Domain
{
    /// <summary>
    /// Loading of the catalog (root Manifest) and inventory (root SVMInventory) files, and the system/OS filter
    /// the scan applies to the catalog before any device matching.
    /// </summary>
    [Collection("Domain")]
    public class CatalogAndInventoryTests
    {
        [Fact]
        public void CatalogXmlLoadsComponentsDevicesAndDependencies()
        {
            var manifest = CatalogInfo.LoadCatalogFile(DomainTestFiles.CatalogPath, string.Empty, ClientCatalogType.Pdk);

            Assert.Equal("downloads.example", manifest.BaseLocation);
            Assert.Equal(11, manifest.SoftwareComponents.Count);
            var bios = manifest.SoftwareComponents.Single(c => c.ReleaseID == "BIOS13");
            Assert.Equal("BIOS", bios.ComponentType.Value);
            Assert.Equal("1.3.0", bios.VendorVersion);
            Assert.Equal("159", bios.SupportedDevices.Devices.Single().ComponentID);
            Assert.Equal("Test System BIOS", bios.Name.Display.Value);
            var nic = manifest.SoftwareComponents.Single(c => c.ReleaseID == "NIC30");
            var dependency = nic.SupportedDevices.Devices.Single().Dependencies.Single();
            Assert.Equal("33333333-3333-3333-3333-333333333333", dependency.PrerequisiteID);
            Assert.Equal("*", nic.SupportedDevices.Devices.Single().PCI.Single().SubVendorID);
            var touchpad = manifest.SoftwareComponents.Single(c => c.ReleaseID == "TPAD20");
            Assert.Equal("TTX0001", touchpad.SupportedDevices.Devices.Single().PnP.Single().PnPProductID.Value);
        }

        [Fact]
        public void IndexCatalogWithoutProtocolsListingTheSystemTwiceGivesItsCatalog()
        {
            var folder = DomainTestFiles.NewFolder();
            var index = Path.Combine(folder, "CatalogIndexPC.xml");
            const string GROUP = "<GroupManifest><Brand key=\"1\" prefix=\"TT\"><Model systemID=\"0A1B\" /></Brand>"
                                 + "<ManifestInformation path=\"{0}/CatalogPC.cab\" inventoryCollectorType=\"COMPACT\">"
                                 + "<Cryptography><Hash algorithm=\"SHA256\">{1}</Hash></Cryptography></ManifestInformation></GroupManifest>";
            File.WriteAllText(index, "<Manifest baseLocation=\"downloads.example\" releaseID=\"IDX\">"
                                     + string.Format(GROUP, "FOLDER1", "AA") + string.Format(GROUP, "FOLDER2", "BB") + "</Manifest>");

            var catalog = CatalogDomain.GetCatalogInformationFromIndexCatalog(ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData(),
                index, "Tests", CancellationToken.None, "0A1B");

            Assert.NotNull(catalog);
            Assert.False(string.IsNullOrEmpty(catalog.BaseLocationProtocols));
            Assert.Equal("FOLDER2/CatalogPC.cab", catalog.Path);
            Assert.Equal("BB", catalog.CatalogIndexHashValue);
        }

        [Fact]
        public void InventoryXmlGivesSystemOsAndDevices()
        {
            var inventory = DomainTestFiles.Inventory();

            Assert.Equal("0A1B", inventory.GetSystemID());
            var os = inventory.GetOperatingSystemInfo();
            Assert.Equal("10.0", os.Version);
            Assert.Equal("19045", os.BuildNumber);
            Assert.Equal("x64", os.Arch);
            var devices = inventory.GetSystemDevices();
            Assert.Equal(6, devices.Count);
            var nic = devices.Single(d => d.DeviceID == "15F3");
            Assert.Equal("8086", nic.VendorID);
            Assert.Equal("2.0.0.1", nic.DeviceApplications.Single().PackageVersion);
            Assert.Equal("TTX0001", devices.Single(d => d.ComponentID == "108530").PnpProductID);
        }

        [Fact]
        public void InventoryWithoutRootOrSystemNodeIsRefused()
        {
            var noRoot = Assert.Throws<ApplicationException>(() => new ScanInventory("<Inventory />"));
            Assert.Equal("Inventory XML data is invalid or corrupt", noRoot.Message);

            var noSystem = new ScanInventory("<SVMInventory><OperatingSystem osVendor=\"Microsoft\" majorVersion=\"10\" minorVersion=\"0\" /></SVMInventory>");
            var error = Assert.Throws<ApplicationException>(() => noSystem.GetSystemInfo());
            Assert.Equal("Inventory missing or corrupt system info data", error.Message);
        }

        [Fact]
        public void SystemAndOsFilterKeepsOnlyPackagesForThisModelAndOs()
        {
            var manifest = CatalogInfo.LoadCatalogFile(DomainTestFiles.CatalogPath, string.Empty, ClientCatalogType.Pdk);

            var kept = manifest.GetSystemComponents(DomainTestFiles.Inventory()).Select(c => c.ReleaseID).OrderBy(id => id).ToList();

            // NIC30 names the model as "A1B" (leading zeros ignored), CHIP20 names no model at all.
            Assert.Equal(new[] { "AUD01", "BIOS11", "BIOS13", "CHIP20", "NIC30", "TPAD20", "WLAN22" }, kept);
        }

        [Fact]
        public void ComponentWithPathEscapingTheBaseLocationIsDropped()
        {
            var manifest = CatalogInfo.LoadCatalogFile(DomainTestFiles.CatalogPath, string.Empty, ClientCatalogType.Pdk);
            manifest.SoftwareComponents.Single(c => c.ReleaseID == "BIOS13").ManifestPath = "../../outside/BIOS13.exe";

            var kept = manifest.GetSystemComponents(DomainTestFiles.Inventory());

            Assert.DoesNotContain(kept, c => c.ReleaseID == "BIOS13");
        }
    }
}
