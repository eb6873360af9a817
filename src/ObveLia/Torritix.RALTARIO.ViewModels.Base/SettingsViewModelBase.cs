using System;
using System.Windows;
using System.Windows.Input;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.App.Core;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Clarity.Controls;
using Torritix.Obviria.Logger;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Constants;
using Torritix.Obviria.UserSettings.Configuration;
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Obviria.UserSettings.Configuration.Security;
using Torritix.Obviria.Update;
using Torritix;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Class is used to  initilaize the settings view
    /// </summary>
    [Obsolete]
    public class SettingsViewModelBase : Torritix.Clarity.MVVM.ViewModel, ISettingsViewModel
    {
        /// <summary>
        /// String constant to complain if the below field is moved or removed
        /// </summary>
        public const string COMPLAIN_IF_REMOVED = "This reference is to give a compile error if this file gets updated";

        /// <summary>
        /// ILog object to write the logs
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(SettingsViewModelBase));

        /// <summary>
        /// It is to restore restore program settings.
        /// </summary>
        private DelegateCommand<Torritix_Window> _restoreDefaultSettingsCmd = null;

        /// <summary>
        /// It is to save or cancel program settings.
        /// </summary>
        private DelegateCommand<Torritix_Window> _saveUserOrCancelSettingsCommand = null;

        /// <summary>
        /// True to restore defaults enabled
        /// </summary>
        private bool _isRestoreDefaultsEnabled = Extensions.Common.IsControlEnabled();

        /// <summary>
        /// True if can save
        /// </summary>
        private readonly bool _canSave = true;

        /// <summary>
        /// Selected Tab Type
        /// </summary>
        private SettingsTab _selectedTab;

        /// <summary>
        /// True if the settings dialog was closed with the OK button
        /// </summary>
        private bool _isOk;

        /// <summary>
        /// A value indicating if ADMX is Configured
        /// </summary>
        private bool _isAdmxConfigured = false;

        /// <summary>
        /// True if filters updated
        /// </summary>
        private bool _filtersChanged = false;

        /// <summary>
        /// True if adr has changed
        /// </summary>
        private bool _adrChanged = false;

        /// <summary>
        /// True if catalog source has changed
        /// </summary>
        private bool _catalogChanged = false;

        private readonly string PropertyDelayDays = "DelayDays";

        /// <summary>
        /// Variable for value DelayDays changed
        /// </summary>
        private bool _delayDaysChanged = false;     
        
        #region ISettingsViewModel Members
        
        /// <summary>
        /// Download Location ViewModel Base
        /// </summary>
        public IDownloadLocationSettingsViewModel DownloadLocation { get; private set; }

        /// <summary>
        /// Import Export Tab View Model Base
        /// </summary>
        public IImportExportTabViewModel ImportExportTab { get; private set; }

        /// <summary>
        /// Source Location ViewModel Base
        /// </summary>
        public ISourceLocationSettingsViewModel UpdateSourceLocation { get; private set; }

        /// <summary>
        /// Advanced Driver Restore ViewModel Base
        /// </summary>
        public IAdvancedDriverRestoreSettingsViewModel AdvancedDriverRestore { get; private set; }

        /// <summary>
        /// Bios Settings ViewModel Base
        /// </summary>
        public IBIOSSettingsViewModel BIOSSettings { get; private set; }

        /// <summary>
        /// Proxy ViewModel Base
        /// </summary>
        public IProxySettingsViewModel Proxy { get; private set; }

        /// <summary>
        /// Schedule ViewModel Base
        /// </summary>
        public IScheduleTabViewModel Schedule { get; private set; }

        /// <summary>
        /// Update Filter ViewModel Base
        /// </summary>
        public IUpdateFilterTabViewModel UpdateFilter { get; private set; }

        /// <summary>
        /// User Consent ViewModel Base
        /// </summary>
        public IUserConsentViewModel UserConsent { get; private set; }

        /// <summary>
        /// Gets or sets whether the Restore Defaults button should be enabled
        /// </summary>
        public bool IsRestoreDefaultEnabled
        {
            get { return _isRestoreDefaultsEnabled; }
            set { SetProperty(ref _isRestoreDefaultsEnabled, value, "IsRestoreDefaultEnabled"); }
        }

        /// <summary>
        /// Gets or sets the selected settings tab
        /// </summary>
        public SettingsTab SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                SetProperty(ref _selectedTab, value, "SelectedTab");
            }
        }

        public bool IsAdmxConfigured
        {
            get
            {
                return _isAdmxConfigured;
            }
            set
            {
                SetProperty(ref _isAdmxConfigured, value, "IsAdmxConfigured");
            }
        }

        #endregion ISettingsViewModel Members

        /// <summary>
        /// Default constructor of the SettingsViewModelBase
        /// </summary>
        public SettingsViewModelBase() : base()
        {
            DownloadLocation = App.Current.ViewModelLocator.DownloadLocationSettingsViewModel;
            ImportExportTab = App.Current.ViewModelLocator.ImportExportTabViewModel;
            UpdateSourceLocation = App.Current.ViewModelLocator.SourceLocationSettingsViewModel;
            UpdateSourceLocation.PropertyChanged += (s, e) =>
            {
                _catalogChanged = true;
            };
            Proxy = App.Current.ViewModelLocator.ProxySettingsViewModel;
            AdvancedDriverRestore = App.Current.ViewModelLocator.AdvancedDriverRestoreSettingsViewModel;
            AdvancedDriverRestore.PropertyChanged += (s, e) =>
            {
                _adrChanged = true;
            };
            BIOSSettings = App.Current.ViewModelLocator.BIOSSettingsViewModel;
            Schedule = App.Current.ViewModelLocator.ScheduleTabViewModel;
            Schedule.PropertyChanged += (s, e) =>
            {
                if ((!string.IsNullOrEmpty(e.PropertyName)) && e.PropertyName.Equals(PropertyDelayDays))
                {
                    _delayDaysChanged = true;
                }
            };
            UpdateFilter = App.Current.ViewModelLocator.FilterSettingsViewModel;
            UpdateFilter.PropertyChanged += (s, e) =>
            {
                _filtersChanged = true;    
            };
            UserConsent = App.Current.ViewModelLocator.UserConsentViewModel;
            IsAdmxConfigured = AdmxHelper.IsADMXConfigured;
        }

        /// <summary>
        /// Used to perform the operations required to support a new user session
        /// </summary>
        public override void OnNewSession()
        {
             DownloadLocation.OnNewSession();
             UpdateSourceLocation.OnNewSession();
             Proxy.OnNewSession();
             BIOSSettings.OnNewSession();
             Schedule.OnNewSession();
             UpdateFilter.OnNewSession();
             AdvancedDriverRestore.OnNewSession();
             UserConsent.OnNewSession();
             RemoteSafeguard.Init();
        }

        /// <summary>
        /// It is to check restore all program settings.
        /// </summary>
        public ICommand RestoreSettingsCommand
        {
            get
            {
                if (_restoreDefaultSettingsCmd == null)
                {
                    _restoreDefaultSettingsCmd = new DelegateCommand<Torritix_Window>(DoRestoreProgramDefaultSettings, CanSave);
                }
                return _restoreDefaultSettingsCmd;
            }
        }

        /// <summary>
        /// Save or cancel user configured settings.
        /// </summary>
        public ICommand SaveOrCancelUserChangesCommand
        {
            get
            {
                if (_saveUserOrCancelSettingsCommand == null)
                {
                    _saveUserOrCancelSettingsCommand = new DelegateCommand<Torritix_Window>(DoSaveOrCancelUserSettings, CanSave);
                }
                return _saveUserOrCancelSettingsCommand;
            }
        }

        /// <summary>
        /// Do restore all program settings.
        /// </summary>
        /// <param name="owner">SettingsView instance which invoked this action</param>
        private void DoRestoreProgramDefaultSettings(Torritix_Window owner)
        {
            SettingsView settingsView = owner as SettingsView;
            if (settingsView == null)
                return;

            string localOverwriteWarningMessage = App.LoadResource<string>("localOverwriteWarningMessage");
            string localOverwriteWarningHeading = App.LoadResource<string>("localOverwriteWarningHeading");


            MessageBoxResult result = Torritix_MessageBox.Show
                (owner, localOverwriteWarningHeading, localOverwriteWarningMessage, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.None, false);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    RestoreDefaultSettings(settingsView);
                    _logger.Info("Default Application Settings Restored");
                }
                catch (Exception e)
                {
                    _logger.Error(e.Message, e);
                }
            }

        }

        /// <summary>
        /// Save or cancel user configured settings
        /// </summary>
        /// <param name="dialog">SettingsView instance which invoked this action</param>
        private void DoSaveOrCancelUserSettings(Torritix_Window dialog)
        {
            if (dialog == null)
                return;

            try
            {
                SettingsView settingsView = dialog as SettingsView;
                if (settingsView != null)
                {
                    if (!App.TestMode)
                        _isOk = settingsView.ok.IsMouseOver;

                    if (_isOk)
                    {
                        if (!ValidateSettings(settingsView)) // It will inform the user regarding erro/correction needed.                            
                        {
                            _logger.Info("Unable to exit settings because the settings are invalid");
                            return;
                        }

                        SaveSettings();
                    }
                    else
                    {
                        Settings.DeleteWritableView();
                    }

                    UpdateMainAndUpdateViewModels();
                    settingsView.biosTabView.OnCloseSettings();
                    settingsView.generalTabView.proxyView.OnCloseSettings();
                }
                else if (dialog is SetupView)
                {
                    _isOk = ((SetupView)dialog).ok.IsMouseOver;
                }
                else
                {
                    return;
                }
            }
            catch (Exception broad)
            {
                string errorMessage;
                if (ExceptionUtility.CheckExceptionType<AccessDeniedException>(broad, out errorMessage))
                {
                    Settings.DeleteWritableView();
                    string localAccessDeniedErrorMessage = App.LoadResource<string>("localAccessDeniedContactAdminError");
                    Torritix_MessageBox.Show
                        (App.LoadResource<string>("localAccessDeniedError"),
                        localAccessDeniedErrorMessage, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, false);
                }
                else
                {
                    _logger.Error(broad.Message, broad);
                }
            }
            finally
            {
                RemoteSafeguard.Dispose();
            }

            if (dialog != null && dialog.IsVisible)
            {
                dialog.DialogResult = true;
                dialog.Close();
            }
        }

        /// <summary>
        /// Save registry settings
        /// </summary>
        private void SaveSettings()
        {
            if (Settings.HasUnsavedChanges() || SourceLocationSettingsViewModelBase.IsCustomCatalogModified)
            {
                string settingsModifieTime = DateTime.Now.ToString();
                Settings.General.SettingsModifiedTime = settingsModifieTime;
                _logger.Info("Settings were modified at " + settingsModifieTime);
                Settings.PersistDirtyViewItems();
                SourceLocationSettingsViewModelBase.IsCustomCatalogModified = false;
            }
            else
            {
                Settings.DeleteWritableView();
            }
        }

        /// <summary>
        /// To Validate all the needed setting
        /// </summary>
        /// <param name="settingsView">SettingsView</param>
        /// <returns>true if the settings isvalid</returns>
        public bool ValidateSettings(SettingsView settingsView)
        {
            if (!DownloadLocation.ValidateDownloadLocation())
            {
                settingsView.generalTabView.DownloadLocationView.SetFocus();
                App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.GeneralTab;
                return false;
            }

            if (!UpdateSourceLocation.ValidateCatalogLocation())
            {
                settingsView.generalTabView.catalogSourceView.SetFocus();
                App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.GeneralTab;
                return false;
            }

            if (!Proxy.ValidateProxySettings())
            {
                settingsView.generalTabView.proxyView.SetFocus();
                App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.GeneralTab;
                return false;
            }

            if(!UpdateFilter.ValidateFiltersApplied())
            {
                settingsView.updateFilterView.updateFilterMessage.Focus();
                App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.UpdateFilterTab;
                return false;
            }

            if(!AdvancedDriverRestore.ValidateAdr())
            {
                settingsView.advancedDriverRestoreView.advancedDriverRestoreBrowseDriverLibraryPathMessage.Focus();
                App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.AdvancedDriverRestoreTab;
                return false;
            }

            if (Schedule.AutomationMode == AutomationModes.AutomateDownloadOnly)
            {
                Schedule.RaisedByClickEvent = true;
                bool deferInstallValidated = Schedule.ValidateInstallationDeferral(true, true);
                bool deferRestartValidated = Schedule.ValidateDeferRestartOption(true, true);
                Schedule.RaisedByClickEvent = false;
                if (!deferInstallValidated || !deferRestartValidated)
                {
                    settingsView.updateScheduleView.SetFocus();
                    App.Current.ViewModelLocator.SettingsViewModel.SelectedTab = SettingsTab.ScheduledUpdatesTab;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates whether the given path exists or not
        /// </summary>
        /// <param name="path">local directory path</param>
        /// <returns>return true if the given path exists in file place</returns>
        public bool ValidatePath(string path)
        {
            string errorMessage;
            FilePathUtility.PathValidationResult validateResult = FilePathUtility.ValidateDirectoryPath(path, out errorMessage);
            return (validateResult == FilePathUtility.PathValidationResult.Ok);
        }

        /// <summary>
        /// Update values and raise pcolperty changed for settings view and all sub views
        /// </summary>
        private void UpdateMainAndUpdateViewModels()
        {            
            if (_catalogChanged)
            {
                MainViewModelBase.CatalogSourceChanged(this);
                _catalogChanged = false;
            }

            if (_filtersChanged || _delayDaysChanged)
            {
                MainViewModelBase.DownloadFilterChanged(this);
                if (_filtersChanged)
                {
                    _filtersChanged = false;
                }
                if (_delayDaysChanged)
                {
                    _delayDaysChanged = false;
                }
            }

            if (_adrChanged)
            {
                MainViewModelBase.AdvancedDriverRestoreIsAvailableChanged(this);
                _adrChanged = false;
            }
            App.Current.ViewModelLocator.UpdateViewModel.RefreshViewOnSettingsChanges();
        }

        /// <summary>
        /// Determines if can save or not.
        /// </summary>
        /// <param name="dialog">SettingsView instance which invoked this action</param>
        /// <returns>True if can save; otherwise false</returns>
        private bool CanSave(Torritix_Window dialog)
        {
            return _canSave;
        }

        /// <summary>
        /// Perform the Restore Defaults logic
        /// </summary>
        /// <param name="settingsView">reference to the settings dialog</param>
        private void RestoreDefaultSettings(SettingsView settingsView)
        {
            try
            {
                Settings.ResetAll();                
                UpdateSettingsViews();
                settingsView.biosTabView.ClearPwdBox();
                settingsView.generalTabView.proxyView.ClearPwdBox();
            }
            catch(Exception e)
            {
                _logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Method to re-initialize the lists in viewmbodels and raises property changed to update the view
        /// </summary>
        public void UpdateSettingsViews()
        {
            try
            {
                DownloadLocation.RaiseAllPropertiesChanged();
                ImportExportTab.RaiseAllPropertiesChanged();
                UpdateSourceLocation.RaiseAllPropertiesChanged();
                Proxy.RaiseAllPropertiesChanged();
                BIOSSettings.RaiseAllPropertiesChanged();
                Schedule.RaiseAllPropertiesChanged();
                UpdateFilter.RaiseAllPropertiesChanged();
                AdvancedDriverRestore.RaiseAllPropertiesChanged();
                UserConsent.RaiseAllPropertiesChanged();
                RaiseAllPropertiesChanged();
                UpdateMainAndUpdateViewModels();
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
            }
        }
    }
}
