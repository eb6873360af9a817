namespace Torritix.RALTARIO.ViewModels.Base
{
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.UserSettings.Configuration;
    using Torritix.App.Core.Configuration;
    using Torritix.Clarity.MVVM;
    using Torritix.RALTARIO.ViewModels.Interface;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using static Torritix.Obviria.UserSettings.Configuration.Constants;
    using Torritix.RALTARIO.ViewModels.Extensions;
    using System;
    using System.Windows.Input;
    using Torritix.Obviria.Configuration;
    /// <summary>
    /// UpdateFilterTab view model base
    /// </summary>
    public class UpdateFilterTabViewModelBase : ViewModel, IUpdateFilterTabViewModel, IUpdateFilterRecommendationLevel, IUpdateFilterUpdateType, IUpdateFilterDeviceCategory
    {
        /// <summary>
        /// Gets the filter applicable mode selected.
        /// </summary>
        public FilterApplicableModes FilterApplicableMode
        {
            // The stored value is cast without a range check. A number with no matching
            // FilterApplicableModes member is returned as is.
            get { return (FilterApplicableModes)Settings.UpdateFilter.FilterApplicableMode; }
            // The nameof argument must match this property's name, because the PropertyChanged
            // handler compares e.PropertyName by string.
            set { UpdateViewSetting(() => Settings.UpdateFilter.FilterApplicableMode = value, nameof(FilterApplicableMode)); }
        }

        /// <summary>
        /// Gets a value indicating whether filter applicable mode is enabled
        /// </summary>
        public bool IsFilterApplicableModeEnabled => Common.IsControlEnabled();

        #region filter applicable radio command
        /// <summary>
        /// The command is created on first access and then reused, so every binding to
        /// FilterApplicableModeCommand gets the same instance.
        /// </summary>
        private DelegateCommand<FilterApplicableModes> _filterApplicableModeCommand;
        public ICommand FilterApplicableModeCommand =>
            _filterApplicableModeCommand ?? (_filterApplicableModeCommand = new DelegateCommand<FilterApplicableModes>(FilterApplicableModeChanged));
        #endregion

        /// <summary>
        /// Gets a value indicating whether critical updates are enabled
        /// </summary>
        public bool IsCriticalUpdatesEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether security updates are enabled
        /// </summary>
        public bool IsSecurityUpdatesEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether recommended updates are enabled
        /// </summary>
        public bool IsRecommendedUpdatesEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether optional updates are enabled
        /// </summary>
        public bool IsOptionalUpdatesEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether critical updates are selected
        /// </summary>
        public bool IsCriticalUpdatesSelected
        {
            // If the stored value is null, this cast throws. The same holds for every flag getter
            // in this class.
            get { return (bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected; }
            // Selection state lives in Settings.UpdateFilter, not in this class. Each getter reads
            // it back from there, so a value changed elsewhere in Settings shows up on the next
            // read.
            set { UpdateViewSetting(() => Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected = value, nameof(IsCriticalUpdatesSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether security updates are selected
        /// </summary>
        public bool IsSecurityUpdatesSelected
        {
            get { return (bool)Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected = value, nameof(IsSecurityUpdatesSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether recommended updates are selected
        /// </summary>
        public bool IsRecommendedUpdatesSelected
        {
            get { return (bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected = value, nameof(IsRecommendedUpdatesSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether optional updates are selected
        /// </summary>
        public bool IsOptionalUpdatesSelected
        {
            get { return (bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected = value, nameof(IsOptionalUpdatesSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether driver updates are enabled
        /// </summary>
        public bool IsDriverSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether application updates are enabled
        /// </summary>
        public bool IsApplicationSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether bios updates are enabled
        /// </summary>
        public bool IsBiosSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether firmware updates are enabled
        /// </summary>
        public bool IsFirmwareSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether utility updates are enabled
        /// </summary>
        public bool IsUtilitySelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether update type other updates are enabled
        /// </summary>
        public bool IsUpdateTypeOtherSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether driver updates are selected
        /// </summary>
        public bool IsDriverSelected
        {
            // These six update-type flags follow the same Settings read and write pattern, and
            // each one counts toward ValidateFiltersApplied.
            get { return (bool)Settings.UpdateFilter.UpdateType.IsDriverSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.UpdateType.IsDriverSelected = value, nameof(IsDriverSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether application updates are selected
        /// </summary>
        public bool IsApplicationSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsApplicationSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.UpdateType.IsApplicationSelected = value, nameof(IsApplicationSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether bios updates are selected
        /// </summary>
        public bool IsBiosSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsBiosSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.UpdateType.IsBiosSelected = value, nameof(IsBiosSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether firmware updates are selected
        /// </summary>
        public bool IsFirmwareSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsFirmwareSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.UpdateType.IsFirmwareSelected = value, nameof(IsFirmwareSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether utility updates are selected
        /// </summary>
        public bool IsUtilitySelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsUtilitySelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.UpdateType.IsUtilitySelected = value, nameof(IsUtilitySelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether update type other updates are selected
        /// </summary>
        public bool IsUpdateTypeOtherSelected
        {
            get { return (bool)Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected = value, nameof(IsUpdateTypeOtherSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether audio updates are enabled
        /// </summary>
        public bool IsAudioSelectedEnabled => Common.IsControlEnabled();


        /// <summary>
        /// Gets a value indicating whether chipset updates are enabled
        /// </summary>
        public bool IsChipsetSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether input updates are enabled
        /// </summary>
        public bool IsInputSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether network updates are enabled
        /// </summary>
        public bool IsNetworkSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether storage updates are enabled
        /// </summary>
        public bool IsStorageSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether video updates are enabled
        /// </summary>
        public bool IsVideoSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether device category other updates are enabled
        /// </summary>
        public bool IsDeviceCategoryOtherSelectedEnabled => Common.IsControlEnabled();

        /// <summary>
        /// Gets a value indicating whether audio updates are selected
        /// </summary>
        public bool IsAudioSelected
        {
            // These seven device-category flags read and write
            // Settings.UpdateFilter.DeviceCategory, and each one counts toward
            // ValidateFiltersApplied.
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsAudioSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.DeviceCategory.IsAudioSelected = value, nameof(IsAudioSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether chipset updates are selected
        /// </summary>
        public bool IsChipsetSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsChipsetSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.DeviceCategory.IsChipsetSelected = value, nameof(IsChipsetSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether input updates are selected
        /// </summary>
        public bool IsInputSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsInputSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.DeviceCategory.IsInputSelected = value, nameof(IsInputSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether network updates are selected
        /// </summary>
        public bool IsNetworkSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsNetworkSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.DeviceCategory.IsNetworkSelected = value, nameof(IsNetworkSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether storage updates are selected
        /// </summary>
        public bool IsStorageSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsStorageSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.DeviceCategory.IsStorageSelected = value, nameof(IsStorageSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether video updates are selected
        /// </summary>
        public bool IsVideoSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsVideoSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.DeviceCategory.IsVideoSelected = value, nameof(IsVideoSelected)); }
        }

        /// <summary>
        /// Gets a value indicating whether device category other updates are selected
        /// </summary>
        public bool IsDeviceCategoryOtherSelected
        {
            get { return (bool)Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected; }
            set { UpdateViewSetting(() => Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected = value, nameof(IsDeviceCategoryOtherSelected)); }
        }

        /// <summary>
        /// filter mandatory critical text display
        /// </summary>
        private bool _mandatoryFilterTextIsVisible;
        /// <summary>
        /// Unlike the filter flags, this value is held in a field and never written to Settings.
        /// Within this class only ValidateFiltersApplied sets it, and it starts as false until the
        /// first validation.
        /// </summary>
        public bool MandatoryFilterTextIsVisible
        {
            get { return _mandatoryFilterTextIsVisible; }
            set { SetProperty(ref _mandatoryFilterTextIsVisible, value); }
        }

        /// <summary>
        /// update filter tab view model base
        /// </summary>
        public UpdateFilterTabViewModelBase()
        {
            // The view model subscribes to its own PropertyChanged. Any change notification it
            // raises, other than the warning flag, reruns the at-least-one-filter check.
            PropertyChanged += UpdateFilterTabViewModelBase_PropertyChanged;
        }

        /// <summary>
        /// method to be called when settings popup is visible
        /// </summary>
        public override void OnNewSession()
        {
            // Apart from this call, the warning refreshes only on PropertyChanged from this view
            // model. Each new session therefore recomputes it from the current settings after the
            // base session work.
            base.OnNewSession();
            // The return value is discarded here. Only the side effect on
            // MandatoryFilterTextIsVisible matters at session start.
            ValidateFiltersApplied();
        }

        /// <summary>
        /// Triggered when filter mode is changed 
        /// </summary>
        /// <param name="mode"></param>
        private void FilterApplicableModeChanged(FilterApplicableModes mode)
        {
            // Re-selecting the mode that is already active skips the setter, so UpdateViewSetting
            // is not called and the setting is not written again.
            if (mode != FilterApplicableMode)
            {
                FilterApplicableMode = mode;
            }
        }

        /// <summary>
        /// Triggered when any filter setting is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateFilterTabViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ValidateFiltersApplied itself sets MandatoryFilterTextIsVisible. Skipping that
            // property name keeps the warning update from starting another validation pass.
            if (!nameof(MandatoryFilterTextIsVisible).Equals(e.PropertyName))
            {
                ValidateFiltersApplied();
            }
        }

        /// <summary>
        /// To validate whether the atleast one filter is selected
        /// </summary>
        /// <returns></returns>
        public bool ValidateFiltersApplied()
        {
            // The result is valid when at least one of the 17 flags is set, in any group: 4
            // recommendation levels, 6 update types and 7 device categories. For example, with
            // only IsAudioSelected true the method returns true and hides the warning.
            // FilterApplicableMode plays no part in the check. A new selection property counts
            // only once it is added to this condition.
            if (!IsCriticalUpdatesSelected && !IsRecommendedUpdatesSelected && !IsOptionalUpdatesSelected && !IsSecurityUpdatesSelected &&
                !IsBiosSelected && !IsFirmwareSelected && !IsDriverSelected && !IsApplicationSelected && !IsUtilitySelected &&
                !IsUpdateTypeOtherSelected && !IsAudioSelected && !IsVideoSelected && !IsStorageSelected && !IsNetworkSelected &&
                !IsInputSelected && !IsChipsetSelected && !IsDeviceCategoryOtherSelected)
            {
                // This method is not read-only. Besides returning the result, it shows or hides
                // the mandatory-filter warning.
                MandatoryFilterTextIsVisible = true;
                return false;
            }
            else
            {
                MandatoryFilterTextIsVisible = false;
                return true;
            }
        }
    }
}
