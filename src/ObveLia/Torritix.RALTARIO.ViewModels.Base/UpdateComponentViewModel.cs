using System.Windows.Input;
using Torritix.Obviria.Logger;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class UpdateComponentViewModel : ViewModel
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(UpdateComponentViewModel));

        public static bool ShowHidden { get; set; }

        private bool _isSelected = false;
        private bool _isVisible = true;
        private bool _isUpdateEnabled = true;

        private static bool _isPowerAdapterConnected;
        private static bool _isBitLockerOperationInProgress;
        private static bool _isBitLockerEnabled;
        private static bool _isAutomaticallySuspendBitLockerEnabled;

        /// <summary>
        /// Constructor, set the Update to the data model.
        /// </summary>
        /// <param name="info">The data model for the View</param>
        public UpdateComponentViewModel(ComponentInfo info)
        {
            if (info != null)
            {
                Info = info;
            }
            else
            {
                _logger.Error("Exception Occurred. Component Info is null");
                throw new ArgumentNullException("Component Info");
            }
        }

        /// <summary>
        /// To get the property value of the HasDependency property from the ComponentInfo class.
        /// </summary>
        public bool HasDependency
        {
            get { return Info.HasDependency; }
        }

        /// <summary>
        /// To get the property value of the IsDependency property from the ComponentInfo class.
        /// </summary>
        public bool IsDependency
        {
            get { return Info.IsDependency; }
        }

        /// <summary>
        /// Property which tells whether system is on AC power or battery power
        /// </summary>
        public static bool IsPowerAdapterConnected
        {
            get
            {
                return _isPowerAdapterConnected;
            }
            set
            {
                _isPowerAdapterConnected = value;
            }
        }

        /// <summary>
        /// To get whether component will affectBitlocker
        /// </summary>
        public bool AffectsBitLocker
        {
            get { return Info.UpdateType == ComponentUpdateType.BitLocker; }
        }

        /// <summary>
        /// WR#263727 : To get whether component update will be blocked as BitLocker operation is already in progress
        /// </summary>
        public bool IsBlockedDueToBitLockerOperationInProgress
        {
            get
            {
                return AffectsBitLocker && IsBitLockerOperationInProgress;
            }
        }

        /// <summary>
        /// To get whether component update will require suspending bitlocker
        /// </summary>
        public bool IsBitLockerSuspensionRequired
        {
            get
            {
                return AffectsBitLocker && !IsBitLockerOperationInProgress && IsBitLockerEnabled && !IsAutomaticallySuspendBitLockerEnabled;
            }
        }

        /// <summary>
        /// To get whether bitLocker will be suspended automatically
        /// </summary>
        public bool IsBitLockerToBeAutomaticallySuspended
        {
            get
            {
                return AffectsBitLocker && !IsBitLockerOperationInProgress && IsBitLockerEnabled && IsAutomaticallySuspendBitLockerEnabled;
            }
        }

        /// <summary>
        /// WR#157981: To get whether component update will be required as a prerequisite of other component
        /// </summary>
        public bool IsPrerequisite
        {
            get { return Info.PrerequisiteFor != null; }
        }

        /// <summary>
        /// Property which is bound to the Component data model
        /// </summary>
        public ComponentInfo Info { get; private set; }

        private static bool _isDockSelected;
        public static bool IsDockSelected
        {
            get { return _isDockSelected; }
            set { _isDockSelected = value; }
        }

        /// <summary>
        /// Property which tells whether the entry is displaying or not
        /// This apply when hide button is clicked
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                this.SetProperty(ref _isVisible, value, "IsVisible");
            }
        }


        /// <summary>
        /// Property which tells whether the downloaded update are enable to update
        /// This apply when calendar or schedule is enable
        /// </summary>
        public bool IsUpdateEnabled
        {
            get
            {
                if (IsDockSelected && Info.IsDockUpdate && IsInstallAllowedDockUpdates)
                {
                    return false;
                }
                return IsInstallAllowed && _isUpdateEnabled;
            }
            set
            {
                this.SetProperty(ref _isUpdateEnabled, value, "IsUpdateEnabled");
            }
        }

        public bool EnableToolTip
        {
            get
            {
                if (!IsDockSelected && Info.IsDockUpdate && !IsUpdateEnabled && IsInstallAllowedDockUpdates)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// To get whether installation should be enabled or disabled depnding up on required pre-conditions.
        /// List of conditions - BitLocker suspension required
        ///                    - Waiting for powerAdapter 
        /// </summary>
        public bool IsInstallAllowed
        {
            get
            {
                bool isInstallAllowed = true;

                if (IsPowerAdapterConnectionRequired || IsBlockedDueToBitLockerOperationInProgress || IsBitLockerSuspensionRequired)
                {
                    isInstallAllowed = false;
                }
                return isInstallAllowed;
            }
        }

        /// <summary>
        /// Property which tells whether the downloaded update is checked
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (IsDockSelected && Info.IsDockUpdate)
                {
                    if (!IsInstallAllowedDockUpdates)
                        IsDockSelected = false;
                    else
                        return _isSelected;
                }
                if (!IsDockSelected && Info.IsDockUpdate)
                {
                    if (!IsUpdateEnabled)
                    {
                        return false;
                    }
                }
                if (!IsInstallAllowed)
                {
                    return false;
                }

                return _isSelected;
            }
            set
            {
                this.SetProperty(ref _isSelected, value, "IsSelected");
            }
        }

        public bool IsInstallAllowedDockUpdates
        {
            get
            {
                bool isInstallAllowed = true;

                if (IsPowerAdapterConnectionRequired || IsBlockedDueToBitLockerOperationInProgress || IsBitLockerSuspensionRequired)
                {
                    isInstallAllowed = false;
                }
                return isInstallAllowed;
            }
        }

        /// <summary>
        /// Property which tells whether the downloaded Update requires Power Adapter to be connected
        /// </summary>
        public bool RequiresPowerAdapter
        {
            get
            {
                return (Info.UpdateType == ComponentUpdateType.BitLocker || Info.UpdateType == ComponentUpdateType.Flash);
            }
        }

        /// <summary>
        /// WR#263727 : To determine whether BitLocker operation is already in progress
        /// </summary>
        public static bool IsBitLockerOperationInProgress
        {
            get
            {
                return _isBitLockerOperationInProgress;
            }
            set
            {
                _isBitLockerOperationInProgress = value;
            }
        }

        /// <summary>
        /// To Identify whether system has bitlocker enabled
        /// </summary>
        public static bool IsBitLockerEnabled
        {
            get
            {
                return _isBitLockerEnabled;
            }
            set
            {
                _isBitLockerEnabled = value;
            }
        }

        /// <summary>
        /// To Identify configured policy to Automatically Suspend Bitlocker for OTA updates
        /// Used to prompt during otaUpdates when BitLocker update is present               
        /// </summary>
        public static bool IsAutomaticallySuspendBitLockerEnabled
        {
            get
            {
                return _isAutomaticallySuspendBitLockerEnabled;
            }
            set
            {
                _isAutomaticallySuspendBitLockerEnabled = value;
            }
        }

        /// <summary>
        /// Property which tells whether the downloaded Update requires user to connect Power Adapter
        /// This apply for those system which initially running on battery
        /// </summary>
        public bool IsPowerAdapterConnectionRequired
        {
            get
            {
                return RequiresPowerAdapter && !IsPowerAdapterConnected;
            }
        }

        /// <summary>
        /// Property for self updates
        /// </summary>
        public bool IsSelfUpdate
        {
            get { return Info.IsSelfUpdatePackage; }
        }

        /// <summary>
        /// Display dock update icon
        /// </summary>
        public bool DisplayDockUpdateIcon
        {
            get
            {
                return Info.IsDockUpdate;
            }
        }
        private delegate void StaticPropertyValueChangedCallback();

        private DelegateCommand<string> _launchUpdateWebLinkCmd = null;
        public ICommand LaunchUpdateWebLinkCommand
        {
            get
            {
                if (_launchUpdateWebLinkCmd == null)
                {
                    _launchUpdateWebLinkCmd = new DelegateCommand<string>(DoLaunchUpdateWebLink);
                }
                return _launchUpdateWebLinkCmd;
            }
        }

        private void DoLaunchUpdateWebLink(string id)
        {
            string[] cultureCode = CultureInfo.CurrentCulture.Name.Split('-');
            string languageCode = cultureCode[0];
            string countryCode = cultureCode.Length > 1 ? cultureCode[1] : string.Empty;

            string url = string.Format(CommonCfg.TorritixSupportInfoUrl, id, languageCode, countryCode);
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }
        protected virtual Dictionary<string, string> GetLogDataForHide(ComponentInfo component)
        {
            Dictionary<string, string> eventData = new Dictionary<string, string>()
                {
                    { "Type", "Hidden" },
                    { "ReleaseID", component.ReleaseID},
                    { "Name", component.Name},
                    { "Description", component.Description},
                    { "VendorVersion", component.DisplayVersion },
                    { "Criticality", component.DisplayUrgency },
                    { "Date", component.Date },
                    { "UpdateType", component.DisplayUpdateType  },
                    { "Category", component.Category }
                };
            return eventData;
        }
    }
}
