using System;
using System.IO;
using Serialize.Linq.Extensions;
using Torritix.App.Core.UpdateFilters;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;

namespace Torritix.Tests.Client
{
    /// <summary>
    /// The client's view-model rules that run without WPF: the update filter the client sends with a scan, as the
    /// service reads it.
    /// </summary>
    [Collection("Settings")]
    public class ClientViewModelRuleTests
    {
        public ClientViewModelRuleTests()
        {
            ConfigManager.Configure(typeof(Settings), new WriteThroughCacheProvider(new MemoryStorage()), true);
        }

        private static void SelectFilter(bool critical, bool optional, bool bios, bool driver, bool otherTypes, bool audio, bool otherCategories)
        {
            Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected = critical;
            Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected = false;
            Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected = false;
            Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected = optional;
            Settings.UpdateFilter.UpdateType.IsBiosSelected = bios;
            Settings.UpdateFilter.UpdateType.IsDriverSelected = driver;
            Settings.UpdateFilter.UpdateType.IsFirmwareSelected = false;
            Settings.UpdateFilter.UpdateType.IsApplicationSelected = false;
            Settings.UpdateFilter.UpdateType.IsUtilitySelected = false;
            Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected = otherTypes;
            Settings.UpdateFilter.DeviceCategory.IsAudioSelected = audio;
            Settings.UpdateFilter.DeviceCategory.IsChipsetSelected = false;
            Settings.UpdateFilter.DeviceCategory.IsInputSelected = false;
            Settings.UpdateFilter.DeviceCategory.IsNetworkSelected = false;
            Settings.UpdateFilter.DeviceCategory.IsStorageSelected = false;
            Settings.UpdateFilter.DeviceCategory.IsVideoSelected = false;
            Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected = otherCategories;
        }

        /// <summary>The filter as the service gets it: sent as an ExpressionNode, read back and compiled.</summary>
        private static Predicate<SoftwareComponentFilter> FilterAsTheServiceReadsIt()
        {
            var node = UpdateFilters.GetFilterExpression().ToExpressionNode();
            return node.ToExpression<Predicate<SoftwareComponentFilter>>().Compile();
        }

        private static SoftwareComponentFilter Update(string type, Criticality criticality, string category)
        {
            return new SoftwareComponentFilter { ComponentType = type, Criticality = criticality, Category = category };
        }

        [Fact]
        public void UpdateFilter_SentWithTheScan_KeepsOnlyTheSelectedLevelsTypesAndCategories()
        {
            SelectFilter(critical: true, optional: false, bios: false, driver: true, otherTypes: false, audio: true, otherCategories: false);

            var filter = FilterAsTheServiceReadsIt();

            Assert.True(filter(Update("DRVR", Criticality.Urgent, "AU")));
            Assert.False(filter(Update("DRVR", Criticality.Optional, "AU")));
            Assert.False(filter(Update("BIOS", Criticality.Urgent, "AU")));
            Assert.False(filter(Update("DRVR", Criticality.Urgent, "NI")));
            Assert.False(filter(Update("XXXX", Criticality.Urgent, "AU")));
        }

        [Fact]
        public void UpdateFilter_OtherSelected_KeepsTypesAndCategoriesWithoutTheirOwnCheckBox()
        {
            SelectFilter(critical: false, optional: true, bios: true, driver: false, otherTypes: true, audio: false, otherCategories: true);

            var filter = FilterAsTheServiceReadsIt();

            Assert.True(filter(Update("SYST", Criticality.Optional, "OT")));
            Assert.True(filter(Update("BIOS", Criticality.Optional, "BI")));
            Assert.False(filter(Update("DRVR", Criticality.Optional, "OT")));
            Assert.False(filter(Update("SYST", Criticality.Optional, "AU")));
        }
    }
}
