/*
 * Describes the update filter tab as three checkbox groups merged into one contract. Each group
 * pairs every settable Selected flag with a get-only Enabled flag. There are seven device
 * categories, four recommendation levels and six update types. IUpdateFilterTabViewModel adds a
 * filter mode with its command and enabled flag, a mandatory-text flag and ValidateFiltersApplied.
 * It gets INotifyPropertyChanged through IViewModel.
 */
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Device categories: Audio, Chipset, Input, Network, Storage, Video and Other. The Other
    /// members carry DeviceCategory in their names, so they do not clash with the Other members of
    /// IUpdateFilterUpdateType once both are merged.
    /// </summary>
    public interface IUpdateFilterDeviceCategory
    {
        bool IsAudioSelected { get; set; }

        bool IsChipsetSelected { get; set; }

        bool IsInputSelected { get; set; }

        bool IsNetworkSelected { get; set; }

        bool IsStorageSelected { get; set; }

        bool IsVideoSelected { get; set; }

        bool IsDeviceCategoryOtherSelected { get; set; }

        bool IsAudioSelectedEnabled { get; }

        bool IsChipsetSelectedEnabled { get; }

        bool IsInputSelectedEnabled { get; }

        bool IsNetworkSelectedEnabled { get; }

        bool IsStorageSelectedEnabled { get; }

        bool IsVideoSelectedEnabled { get; }

        bool IsDeviceCategoryOtherSelectedEnabled { get; }
    }

    /// <summary>
    /// Here the Enabled flags drop the word Selected, as in IsCriticalUpdatesEnabled, unlike the
    /// other two groups.
    /// </summary>
    public interface IUpdateFilterRecommendationLevel
    {
        bool IsCriticalUpdatesSelected { get; set; }

        bool IsSecurityUpdatesSelected { get; set; }

        bool IsRecommendedUpdatesSelected { get; set; }

        bool IsOptionalUpdatesSelected { get; set; }

        bool IsCriticalUpdatesEnabled { get; }

        bool IsSecurityUpdatesEnabled { get; }

        bool IsRecommendedUpdatesEnabled { get; }

        bool IsOptionalUpdatesEnabled { get; }
    }

    /// <summary>
    /// Merging the three groups means an implementer supplies seventeen Selected and seventeen
    /// Enabled members.
    /// </summary>
    public interface IUpdateFilterTabViewModel : IUpdateFilterRecommendationLevel, IUpdateFilterUpdateType, IUpdateFilterDeviceCategory, IViewModel
    {
        FilterApplicableModes FilterApplicableMode { get; set; }

        ICommand FilterApplicableModeCommand { get; }

        bool IsFilterApplicableModeEnabled { get; }

        bool MandatoryFilterTextIsVisible { get; set; }

        /// <summary>
        /// Returns a bool; MandatoryFilterTextIsVisible is the settable flag beside it.
        /// </summary>
        bool ValidateFiltersApplied();
    }

    /// <summary>
    /// Update types: Driver, Application, Bios, Firmware, Utility and Other, with UpdateType in the
    /// Other names.
    /// </summary>
    public interface IUpdateFilterUpdateType
    {
        bool IsDriverSelected { get; set; }

        bool IsApplicationSelected { get; set; }

        bool IsBiosSelected { get; set; }

        bool IsFirmwareSelected { get; set; }

        bool IsUtilitySelected { get; set; }

        bool IsUpdateTypeOtherSelected { get; set; }

        bool IsDriverSelectedEnabled { get; }

        bool IsApplicationSelectedEnabled { get; }

        bool IsBiosSelectedEnabled { get; }

        bool IsFirmwareSelectedEnabled { get; }

        bool IsUtilitySelectedEnabled { get; }

        bool IsUpdateTypeOtherSelectedEnabled { get; }
    }
}
