using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;

namespace Torritix.Tests.Domain
{
    /// <summary>
    /// The scan's applicability rules, run as the scan runs them (UpdatesAnalyzer.DetermineUpdates on the catalog,
    /// inventory and precedence files): device matching by component ID, PCI and PnP, DCH device groups,
    /// version comparison, the precedence lists and the dependency tree.
    /// </summary>
    [Collection("Domain")]
    public class ApplicabilityTests
    {
        private const string APP = "DPO";

        private static List<ComponentInfo> Scan(PrecedenceFlags flags, string catalogPath, string precedencePath, ExtendedApplicableUpdatesData results = null)
        {
            var analyzer = new UpdatesAnalyzer(DomainTestFiles.InventoryPath, catalogPath, string.Empty, precedencePath, flags,
                ClientCatalogType.Pdk, results ?? ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData());
            return analyzer.DetermineUpdates(APP);
        }

        [Fact]
        public void DevicesMatchByComponentIdPciAndPnpWhenTheCatalogVersionIsNewer()
        {
            var updates = Scan(PrecedenceFlags.Ignore, DomainTestFiles.CatalogPath, null);
            var ids = updates.Select(u => u.ReleaseID).ToList();

            Assert.Contains("BIOS13", ids);   // component ID 159, 1.3.0 > 1.2.0
            Assert.Contains("CHIP20", ids);   // PCI with sub-IDs
            Assert.Contains("NIC30", ids);    // PCI, sub-IDs "*"
            Assert.Contains("TPAD20", ids);   // PnP product ID + ACPI ID
            Assert.All(updates, u => Assert.Equal(SystemApplicabilityType.Inventory, u.SystemApplicability));
            Assert.All(updates.Where(u => u.ReleaseID != "AUD01"), u => Assert.False(u.SoftwareComponent.IsInstalled));
            // Same version installed: reported as up to date, not as an update.
            Assert.True(updates.Single(u => u.ReleaseID == "AUD01").SoftwareComponent.IsInstalled);
            Assert.DoesNotContain("BIOS11", ids); // older than installed
            Assert.DoesNotContain("OTHER1", ids);
            Assert.DoesNotContain("ARM01", ids);
            Assert.DoesNotContain("WIN11", ids);
            Assert.DoesNotContain("LINUX1", ids);
        }

        [Fact]
        public void PackageRequiringAMissingPackageIsRemovedAndDependenciesFormATree()
        {
            var updates = Scan(PrecedenceFlags.Ignore, DomainTestFiles.CatalogPath, null);

            Assert.DoesNotContain(updates, u => u.ReleaseID == "WLAN22");
            var nic = updates.Single(u => u.ReleaseID == "NIC30");
            var chip = updates.Single(u => u.ReleaseID == "CHIP20");
            Assert.NotNull(nic.Dependency);
            Assert.Contains(nic.Dependency.ChildDependencyComponents, node => node.Component.ReleaseID == "CHIP20");
            // rebootToContinue="1" in the catalog
            Assert.True(chip.RequiresRebootToContinue);
        }

        [Fact]
        public void InstallHistoryFlagsInstalledAndFailedUpdatesAndLimitsRetries()
        {
            IgnoreList.RememberInstalledUpdate("CHIP20", true, DateTime.Now);
            IgnoreList.RememberInstalledUpdate("BIOS13", false, DateTime.Now, 7);
            try
            {
                var updates = Scan(PrecedenceFlags.Ignore, DomainTestFiles.CatalogPath, null);

                Assert.True(updates.Single(u => u.ReleaseID == "CHIP20").SoftwareComponent.IsInstalled);
                Assert.True(updates.Single(u => u.ReleaseID == "BIOS13").SoftwareComponent.IsFailed);

                var failed = new List<TorritixUpdatePackageInfo>
                {
                    new TorritixUpdatePackageInfo(Guid.NewGuid(), "BIOS13", "BIOS", "1.3.0", "1.3.0", "October 01, 2026", Criticality.Urgent,
                        ComponentType.Bios, Category.Bios, true, false, null, "BIOS13.exe", 1000, null, HashAlgorithm.SHA256, null, null,
                        false, false, false, false, null, "159", "1.2.0", null, null)
                };
                Settings.General.MaxRetryAttempts = 1;
                Assert.Empty(IgnoreList.GetUpdatesApplicableForRetry(failed, true));
                Settings.General.MaxRetryAttempts = 2;
                Assert.Single(IgnoreList.GetUpdatesApplicableForRetry(failed, true));
            }
            finally
            {
                ServiceCfg.UpdateHistory = string.Empty;
                Settings.General.MaxRetryAttempts = 0;
            }
        }

        [Fact]
        public void DemotedPackageIsRemovedAndPrecedenceListsLoad()
        {
            var precedence = new Torritix.Obviria.Update.Operations.Domain.Models.PrecedenceCatalog(DomainTestFiles.PrecedencePath);
            Assert.Equal("TPAD20", precedence.BlockList.Single().ReleaseID);
            Assert.Equal("HIDDEN1", precedence.HiddenList.Single().ReleaseID);
            Assert.Equal("NIC30", precedence.GreenList.Single().ReleaseID);

            var updates = Scan(PrecedenceFlags.Blocklist | PrecedenceFlags.Greenlist, DomainTestFiles.CatalogPath, DomainTestFiles.PrecedencePath);

            Assert.DoesNotContain(updates, u => u.ReleaseID == "TPAD20");
            Assert.Contains(updates, u => u.ReleaseID == "BIOS13");
        }

        [Fact]
        public void HiddenListGivesTheMandatoryUpdatesForThisSystem()
        {
            var analyzer = new UpdatesAnalyzer(DomainTestFiles.InventoryPath, string.Empty, string.Empty, DomainTestFiles.PrecedencePath,
                PrecedenceFlags.Hiddenlist, ClientCatalogType.Pdk, ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData());

            var hidden = analyzer.GetHiddenApplicableUpdates();

            Assert.Equal("HIDDEN1", hidden.Single().ReleaseID);
        }

        [Fact]
        public void DchPackageTakesTheClosestLowerBuildGroupAndMatchesItsDevice()
        {
            var manifest = CatalogInfo.LoadCatalogFile(DomainTestFiles.DchCatalogPath, string.Empty, ClientCatalogType.Pdk);
            var os = DomainTestFiles.Inventory().GetOperatingSystemInfo();

            var dch = DchDupCatalogManifestExtensions.DetermineSoftwareComponentDeviceType(manifest.SoftwareComponents, os).Single();

            Assert.Equal(SupportedDeviceType.DCH, dch.SupportedDeviceType);
            Assert.Equal("19041", dch.DeviceGroup.Single().OperatingSystem.Single().BuildNumber);
            Assert.Equal("dch-new", dch.SupportedDCHDevices.Devices.Single().Guid);

            var updates = Scan(PrecedenceFlags.Ignore, DomainTestFiles.DchCatalogPath, null);
            var update = updates.Single(u => u.ReleaseID == "DCH01");
            Assert.Equal(SystemApplicabilityType.Inventory, update.SystemApplicability);
        }

        [Fact]
        public void OsBuildBelowTheBaseBuildMakesThePackageLegacy()
        {
            var manifest = CatalogInfo.LoadCatalogFile(DomainTestFiles.DchCatalogPath, string.Empty, ClientCatalogType.Pdk);
            var os = DomainTestFiles.Inventory().GetOperatingSystemInfo();
            os.BuildNumber = "9200";

            // Legacy handling needs SupportedDevices, which this DCH-only package lacks: it is left out.
            Assert.Empty(DchDupCatalogManifestExtensions.DetermineSoftwareComponentDeviceType(manifest.SoftwareComponents, os));
        }

        [Theory]
        [InlineData("1.10.0", "1.9.0", VersionCompareResult.VersionGreater)]
        [InlineData("A05", "A03", VersionCompareResult.VersionGreater)]
        [InlineData("2.0", "2.0.0", VersionCompareResult.VersionEqual)]
        [InlineData("6.0-9000", "6.0.9001", VersionCompareResult.VersionLesser)]
        public void VersionsCompareNumericallyPartByPart(string version, string other, VersionCompareResult expected)
        {
            Assert.Equal(expected, Versioning.VersionCompare(version, other));
        }
    }
}
