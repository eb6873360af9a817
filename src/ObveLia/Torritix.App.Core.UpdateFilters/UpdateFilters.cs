using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.App.Core.UpdateFilters
{
    /// <summary>
    /// The scan filter of the client's update filter settings, sent to the service with the scan request and
    /// evaluated there over each update (SoftwareComponentFilter). It keeps the updates of the selected
    /// recommendation levels, update types and device categories (the same rule the update view applies to the
    /// updates it lists).
    /// </summary>
    public static class UpdateFilters
    {
        /// <summary>Catalog component types that have their own check box; any other type is "other".</summary>
        private static readonly string[] _KnownTypes = { "BIOS", "DRVR", "FRMW", "APAC", "UTIL" };

        /// <summary>Catalog categories that have their own check box; any other category is "other".</summary>
        private static readonly string[] _KnownCategories = { "AU", "CS", "IN", "NI", "ST", "VI" };

        /// <summary>The filter expression of the current settings.</summary>
        public static Expression<Predicate<SoftwareComponentFilter>> GetFilterExpression()
        {
            var levels = new List<Criticality>();
            if ((bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected)
            {
                levels.Add(Criticality.Urgent);
            }
            if ((bool)Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected)
            {
                levels.Add(Criticality.Security);
            }
            if ((bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected)
            {
                levels.Add(Criticality.Recommended);
            }
            if ((bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected)
            {
                levels.Add(Criticality.Optional);
            }

            var types = new List<string>();
            if ((bool)Settings.UpdateFilter.UpdateType.IsBiosSelected)
            {
                types.Add("BIOS");
            }
            if ((bool)Settings.UpdateFilter.UpdateType.IsDriverSelected)
            {
                types.Add("DRVR");
            }
            if ((bool)Settings.UpdateFilter.UpdateType.IsFirmwareSelected)
            {
                types.Add("FRMW");
            }
            if ((bool)Settings.UpdateFilter.UpdateType.IsApplicationSelected)
            {
                types.Add("APAC");
            }
            if ((bool)Settings.UpdateFilter.UpdateType.IsUtilitySelected)
            {
                types.Add("UTIL");
            }
            bool otherTypes = (bool)Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected;

            var categories = new List<string>();
            if ((bool)Settings.UpdateFilter.DeviceCategory.IsAudioSelected)
            {
                categories.Add("AU");
            }
            if ((bool)Settings.UpdateFilter.DeviceCategory.IsChipsetSelected)
            {
                categories.Add("CS");
            }
            if ((bool)Settings.UpdateFilter.DeviceCategory.IsInputSelected)
            {
                categories.Add("IN");
            }
            if ((bool)Settings.UpdateFilter.DeviceCategory.IsNetworkSelected)
            {
                categories.Add("NI");
            }
            if ((bool)Settings.UpdateFilter.DeviceCategory.IsStorageSelected)
            {
                categories.Add("ST");
            }
            if ((bool)Settings.UpdateFilter.DeviceCategory.IsVideoSelected)
            {
                categories.Add("VI");
            }
            bool otherCategories = (bool)Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected;

            return Build(levels.ToArray(), types.ToArray(), otherTypes, categories.ToArray(), otherCategories);
        }

        /// <summary>
        /// The filter over the chosen values; the captured arrays travel with the expression as constants.
        /// </summary>
        private static Expression<Predicate<SoftwareComponentFilter>> Build(Criticality[] levels, string[] types, bool otherTypes,
                                                                           string[] categories, bool otherCategories)
        {
            string[] knownTypes = _KnownTypes;
            string[] knownCategories = _KnownCategories;
            return component =>
                levels.Contains(component.Criticality)
                && (types.Contains(component.ComponentType) || (otherTypes && !knownTypes.Contains(component.ComponentType)))
                && (categories.Contains(component.Category) || (otherCategories && !knownCategories.Contains(component.Category)));
        }
    }
}
