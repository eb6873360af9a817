using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.UserSettings.Configuration;
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Converters;
using Torritix.GUI.Core.Events;
using Torritix.GUI.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class UpdateViewModelBase : Torritix.Clarity.MVVM.ViewModel, IUpdateViewModel, IViewModel, INotifyPropertyChanged
    {
        protected bool _isRestartRequired = false;
        protected bool _isApplyUpdatesOperationInProgress;
        protected bool _isGetApplicableUpdatesOperationInProgress;
        protected bool _isUpdateOperationInProgress;

        private bool _isInitialized = false;
        private System.Windows.Threading.Dispatcher _uiDispatcher = null;
        private bool _advancedDriverRestoreIsEnabled;
        protected bool _cancelInProgress = false;
        private Torritix.GUI.Core.Constants.GUIUpdateProcessState _state;
        private bool _supressEventHandlerStateChanges = false;
        private bool _dockIsChecked;
        private bool _dockCheckedAndVisible = false;
        private bool _autoReboot = false;
        private bool _lockAutoRestartOption = false;
        protected bool _hasPendingSelfUpdate = false;
        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> _availableUpdates = null;

        private DelegateCommand _checkForUpdatesCmd;
        private DelegateCommand<bool> _selectAllDockUpdatesCommand;
        private ICommand _lastCmd;
        private bool _progressTextSpinnerIsVisible;
        private ActivityState _activity;
        private ActivityState? _lastActivity;
        private double _progressMin;
        private double _progressVal;
        private DelegateCommand _downloadAndInstallCommand = null;
        private ICommand _exitCommand = null;
        private DelegateCommand _retryRestoreDownloadCommand = null;

        protected int _numberOfInstallProgress;
        protected int _numberOfInstallSuccessful;
        protected int _numberOfInstallFailed;
        protected int _numberOfInstallUpdates;
        protected int _numberOfReAttemptUpdates;

        private Torritix.RALTARIO.ViewModels.Extensions.UpdateResult _updateResult = null;
        private VerifyDriverLibraryResult _drivercabVerifyResult;
        private DelegateCommand<bool> _selectAllOptionalCommand = null;
        private DelegateCommand<bool> _selectAllRecommendedCommand = null;
        private DelegateCommand<bool> _selectAllCriticalCommand = null;
        private DelegateCommand<bool> _selectAllSecurityCommand = null;
        private DelegateCommand _advancedDriverRestoreCommand = null;
        protected bool _isInstallUpdatesInProgress;
        private Torritix.RALTARIO.ViewModels.Extensions.DriverPackage _drivercabPackage;
        private DetermineSystemDriverLibraryResult _drivercabRetrieveResult;
        private DelegateCommand _cancelRestoreCommand = null;
        private List<Torritix.RALTARIO.ViewModels.Extensions.ReleaseDriverInfo> _availableDrivers;
        private DelegateCommand _cancelMaintenanceCmd = null;
        protected bool _isLiveUpdateInProgress;
        private Torritix.RALTARIO.ViewModels.Extensions.InventoryComponentUpdate _liveUpdate;
        protected bool _isScanSystemInProgress;
        protected bool _isDetermineUpdatesInProgress;
        protected DetermineUpdatesComplete _determineUpdatesCompleteCallback;
        protected FatalError _determineUpdatesErrorCallback;
        protected bool _isTorritixCatalog;
        protected Thread _determineUpdatesWorker;
        protected bool _isDownloadInProgress;
        private readonly Torritix.RALTARIO.ViewModels.Extensions.InternalUpdateCompletedCallback _completedCallback;
        private readonly Torritix.RALTARIO.ViewModels.Extensions.InternalUpdateFatalErrorCallback _fatalErrorCallback;
        protected bool _isDetermineUpdateCompleted;
        private bool _isPowerAdapterconnected;
        private bool _isBitLockerOperationInProgress;
        private bool _isBitLockerEnabled;
        private BitLockerStatusWatcher _bitLockerStatusWatcher;
        private System.Threading.Timer _timerRestartCountdown = null;
        private bool _systemRestartFailed;
        private DelegateCommand _exitBlockingCmd = null;
        private bool _mandatoryFilterTextIsVisible = false;
        protected bool _isIncorrectBIOSPassword = false;
        protected bool _missingBIOSPassword = false;
        protected bool _isBitLockerResumptionNeedRestart = false;
        private DelegateCommand _restartCmd = null;
        private string _scanResult;
        private DelegateCommand<bool?> _customizeCmd = null;
        private DelegateCommand<Torritix_Window> _customizeCloseCmd = null;
        private DelegateCommand _selectAllCmd = null;
        private bool _isMultipleSelectionInProgress;
        private DelegateCommand _launchBitLockerSettingsCmd = null;

        protected readonly Torritix.Obviria.Logger.ILog _logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(UpdateViewModelBase));
        private string _progressText = string.Empty;
        private readonly DateTime _lastSystemRestart = DateTime.Now.ToUniversalTime();
        private string _informationMessage = string.Empty;
        private string _warningMessage = string.Empty;
        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> _dockList = new List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel>();
        private bool _dockIsVisible = true;
        private bool _dockIsEnabled = true;
        private string _dockSelectedMessage = string.Empty;
        private string _autoRestartOptionLockedMessage = string.Empty;
        private string _auxilaryScanMessages = string.Empty;
        private string _prereqMessage = string.Empty;
        private string _powerMessage = string.Empty;
        private string _peripheralConnectionMessage = string.Empty;
        private string _selfUpdateFoundMessage = string.Empty;
        private string _selfUpdateInstallPendingMessage = string.Empty;
        private System.DateTime _driverLibraryCreationDate = System.DateTime.MaxValue;
        private string _autoRestartMessage = string.Empty;
        private bool _progressIsIndeterminate = true;
        private double _progressMax = 100.00;
        private string _selectedReleaseID = string.Empty;
        private bool _criticalIsEnabled = true;
        private bool _criticalIsChecked = true;
        private bool _criticalIsVisible = true;
        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> _criticalList = new List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel>();
        private bool _securityIsEnabled = true;
        private bool _securityIsChecked = true;
        private bool _securityIsVisible = true;
        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> _securityList = new List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel>();
        private bool _recommendedIsVisible = true;
        private bool _recommendedIsChecked = true;
        private bool _recommendedIsEnabled = true;
        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> _recommendedList = new List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel>();
        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> _optionalList = new List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel>();
        private bool _optionalIsChecked = true;
        private bool _optionalIsEnabled = true;
        private bool _optionalIsVisible = true;
        private List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> _downloadedUpdates = new List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo>();
        private string _downloadsReadyStatus = string.Empty;
        private string _downloadingStatus = string.Empty;
        private Torritix.GUI.Core.Converters.ByteSizeConverter _bytes = new Torritix.GUI.Core.Converters.ByteSizeConverter();
        private DateTime _restartAfterTime = DateTime.Now;
        private string _installStatus = string.Empty;
        private string _biosRebootWarning = string.Empty;
        protected bool _isScanSystemRequired = true;
        protected bool _isTickmarkVisible = true;
        private List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> _serviceUpdate = new List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo>();

        public bool IsUpdateOperationInProgress
        {
            get { return _isUpdateOperationInProgress; }
            protected set { this.SetProperty(ref _isUpdateOperationInProgress, value, new string[] { "IsUpdateOperationInProgress", "DockIsChecked" }); App.Current.ViewModelLocator.MainViewModel.IsSettingsEnabled = !value; App.Current.ViewModelLocator.SideBarViewModel.IsLinksEnabled = !value; }
        }

        public List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> AvailableUpdates
        {
            get { return _availableUpdates; }
            protected set { this.SetProperty(ref _availableUpdates, value, "AvailableUpdates"); }
        }

        public bool AdvancedDriverRestoreIsEnabled
        {
            get { return _advancedDriverRestoreIsEnabled; }
            private set { this.SetProperty(ref _advancedDriverRestoreIsEnabled, value, "AdvancedDriverRestoreIsEnabled"); }
        }

        public Torritix.GUI.Core.Constants.GUIUpdateProcessState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value, new string[] { "PeripheralConnectionMessage", "DockSelectedMessage", "BIOSRebootWarning", "State", "AvailableUpdates" }); }
        }

        public System.DateTime DriverLibraryCreationDate
        {
            get { return _driverLibraryCreationDate; }
            protected set { this.SetProperty(ref _driverLibraryCreationDate, value, "DriverLibraryCreationDate"); }
        }

        public string AutoRestartMessage
        {
            get { return _autoRestartMessage; }
            private set { SetProperty(ref _autoRestartMessage, value, "AutoRestartMessage"); }
        }

        public string AuxilaryScanMessages
        {
            get { return _auxilaryScanMessages; }
            private set { SetProperty(ref _auxilaryScanMessages, value, "AuxilaryScanMessages"); }
        }

        public string PrerequisiteMessage
        {
            get { return _prereqMessage; }
            private set { SetProperty(ref _prereqMessage, value, "PrerequisiteMessage"); }
        }

        public string PowerAdapterMessage
        {
            get { return _powerMessage; }
            private set { SetProperty(ref _powerMessage, value, "PowerAdapterMessage"); }
        }

        public string SelfUpdateFoundInfoMessage
        {
            get { return _selfUpdateFoundMessage; }
            private set { SetProperty(ref _selfUpdateFoundMessage, value, "SelfUpdateFoundInfoMessage"); }
        }

        public string SelfUpdatePendingWarningMessage
        {
            get { return _selfUpdateInstallPendingMessage; }
            private set { SetProperty(ref _selfUpdateInstallPendingMessage, value, "SelfUpdatePendingWarningMessage"); }
        }

        public string PeripheralConnectionMessage
        {
            get
            {
                if (State == GUIUpdateProcessState.Maintenance_SelectUpdates ||
                    State == GUIUpdateProcessState.Maintenance_Update_Downloading ||
                    State == GUIUpdateProcessState.Maintenance_Update_Ready ||
                    State == GUIUpdateProcessState.Maintenance_Update_Installing)
                {
                    if (AvailableUpdates?.Any(update => update.RequiresPowerAdapter && update.IsSelected) == true)
                        return App.LoadResource<string>("localPeripheralConnectionWarningMessage");
                }
                return string.Empty;
            }
            private set { SetProperty(ref _peripheralConnectionMessage, value, "PeripheralConnectionMessage"); }
        }

        public System.Windows.Input.ICommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                    _exitCommand = new DelegateCommand(new Action(DoExit), null, false);

                return _exitCommand;
            }
        }

        public System.Windows.Input.ICommand RetryDownloadLibraryCommand
        {
            get
            {
                if (_retryRestoreDownloadCommand == null)
                {
                    _logger.Info("Setting the property value of RetryDownloadLibraryCommand: " + System.DateTime.Now.ToString());
                    _retryRestoreDownloadCommand = new DelegateCommand(new Action(DoRetryRestoreDownload), null, false);
                }

                return _retryRestoreDownloadCommand;
            }
        }

        public System.Windows.Input.ICommand SelectAllOptionalCommand
        {
            get
            {
                if (_selectAllOptionalCommand == null)
                    _selectAllOptionalCommand = new DelegateCommand<bool>(new Action<bool>(DoSelectAllOptionalUpdates), null, false);

                return _selectAllOptionalCommand;
            }
        }

        public System.Windows.Input.ICommand CancelMaintenanceCommand
        {
            get
            {
                if (_cancelMaintenanceCmd == null)
                    _cancelMaintenanceCmd = new DelegateCommand(new Action(CancelMaintenanceOperation), new Func<bool>(CanCancelMaintenanceOperation), false);

                return _cancelMaintenanceCmd;
            }
        }

        public System.Windows.Input.ICommand SelectAllRecommendedCommand
        {
            get
            {
                if (_selectAllRecommendedCommand == null)
                    _selectAllRecommendedCommand = new DelegateCommand<bool>(new Action<bool>(DoSelectAllRecommendedUpdates), null, false);

                return _selectAllRecommendedCommand;
            }
        }

        public System.Windows.Input.ICommand SelectAllCriticalCommand
        {
            get
            {
                if (_selectAllCriticalCommand == null)
                    _selectAllCriticalCommand = new DelegateCommand<bool>(new Action<bool>(DoSelectAllCriticalUpdates), null, false);

                return _selectAllCriticalCommand;
            }
        }

        public System.Windows.Input.ICommand SelectAllSecurityCommand
        {
            get
            {
                if (_selectAllSecurityCommand == null)
                    _selectAllSecurityCommand = new DelegateCommand<bool>(new Action<bool>(DoSelectAllSecurityUpdates), null, false);

                return _selectAllSecurityCommand;
            }
        }

        public bool IsSystemPowerAdapterConnected
        {
            get { return GetPowerAdapterConnectionStatus(); }
            set { _isPowerAdapterconnected = value; }
        }

        protected virtual bool IsBitLockerOperationInProgress
        {
            get
            {
                try
                {
                    return Torritix.App.Core.Utilities.BitLocker.IsBitLockerOperationInProgress();
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception occurred while trying to retrieve the BitLocker operation status.", ex);
                    throw;
                }
            }

            set
            {
                _isBitLockerOperationInProgress = value;
            }
        }

        protected virtual bool IsBitLockerEnabled
        {
            get
            {
                try
                {
                    return Torritix.App.Core.Utilities.BitLocker.IsBitLockerEnabled();
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception occurred while trying to retrieve the BitLocker status.", ex);
                    throw;
                }
            }

            set
            {
                _isBitLockerEnabled = value;
            }
        }

        protected bool IsAutomaticallySuspendBitLockerEnabled
        {
            get { return (bool)Settings.General.SuspendBitLocker; }
        }

        public bool DockIsChecked
        {
            get { return (_dockIsChecked || IsUpdateOperationInProgress); }
            set
            {
                if (DockList.Count <= 0 || (value && DockList.Any(x => !x.IsInstallAllowedDockUpdates)))
                {
                    DockIsEnabled = false;
                    SetProperty(ref _dockIsChecked, false, "DockIsChecked");
                }
                else
                {
                    DockIsEnabled = true;
                    UpdateComponentViewModel.IsDockSelected = value;
                    SetProperty(ref _dockIsChecked, value, new string[] { "DockIsChecked", "DockSelectedMessage" });
                    if (!value)
                        DockSelectedMessage = string.Empty;
                }
            }
        }

        public List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> DockList
        {
            get { return _dockList; }
            private set { SetProperty(ref _dockList, value, "DockList"); }
        }

        public bool DockIsVisible
        {
            get { return _dockIsVisible; }
            set { SetProperty(ref _dockIsVisible, value, "DockIsVisible"); }
        }

        public bool DockIsEnabled
        {
            get { return _dockIsEnabled; }
            set { SetProperty(ref _dockIsEnabled, value, new string[] { "DockIsEnabled", "DockIsChecked" }); }
        }

        public string DockSelectedMessage
        {
            get
            {
                if (DockIsChecked && DockIsVisible)
                {
                    if (State == GUIUpdateProcessState.Maintenance_SelectUpdates ||
                        State == GUIUpdateProcessState.Maintenance_Update_Failed)
                    {
                        if (AvailableUpdates != null)
                            return App.LoadResource<string>("localDockCheckedImportantMessage");
                    }
                }
                return string.Empty;
            }
            private set { SetProperty(ref _dockSelectedMessage, value, "DockSelectedMessage"); }
        }

        public bool DockCheckedAndVisible
        {
            get { return _dockCheckedAndVisible; }
            set { SetProperty(ref _dockCheckedAndVisible, value, "DockCheckedAndVisible"); }
        }

        public bool AutoRestart
        {
            get { return _autoReboot; }
            set { SetProperty(ref _autoReboot, value, "AutoRestart"); }
        }

        public bool LockAutoRestartOption
        {
            get { return _lockAutoRestartOption; }
            set { SetProperty(ref _lockAutoRestartOption, value, "LockAutoRestartOption"); }
        }

        public string AutoRestartOptionLockedMessage
        {
            get { return _autoRestartOptionLockedMessage; }
            private set { SetProperty(ref _autoRestartOptionLockedMessage, value, "AutoRestartOptionLockedMessage"); }
        }

        #region Progress

        public double ProgressMinimum
        {
            get
            {
                return _progressMin;
            }
            set
            {
                SetProperty(ref _progressMin, value, "ProgressMinimum");
            }
        }

        public double ProgressMaximum
        {
            get
            {
                return _progressMax;
            }
            set
            {
                SetProperty(ref _progressMax, value, "ProgressMaximum");
            }
        }

        public double ProgressValue
        {
            get
            {
                return _progressVal;
            }
            set
            {
                SetProperty(ref _progressVal, value, "ProgressValue");
            }
        }

        public string ProgressText 
        { 
            get { return _progressText; }
            set { SetProperty(ref _progressText, value, "ProgressText"); }
        }

        public string InformationMessage
        {
            get { return _informationMessage; }
            private set { SetProperty(ref _informationMessage, value, "InformationMessage"); }
        }

        public string WarningMessage
        {
            get { return _warningMessage; }
            set { SetProperty(ref _warningMessage, value, "WarningMessage"); }
        }

        public bool IsShowCancelWarning { get; set; } = false;

        public string BIOSRebootWarning
        {
            get
            {
                if (State == GUIUpdateProcessState.Maintenance_SelectUpdates)
                    return _biosRebootWarning;
                return string.Empty;
            }
            protected set { SetProperty(ref _biosRebootWarning, value, "BIOSRebootWarning"); }
        }

        public bool MandatoryFilterTextIsVisible
        {
            get { return _mandatoryFilterTextIsVisible; }
            set { SetProperty(ref _mandatoryFilterTextIsVisible, value, "MandatoryFilterTextIsVisible"); }
        }

        #region Critical
        public bool CriticalIsVisible
        {
            get { return _criticalIsVisible; }
            set { SetProperty(ref _criticalIsVisible, value, "CriticalIsVisible"); }
        }

        public bool CriticalIsChecked
        {
            get { return _criticalIsChecked; }
            set { SetProperty(ref _criticalIsChecked, value, "CriticalIsChecked"); }
        }

        public bool CriticalIsEnabled
        {
            get { return _criticalIsEnabled; }
            set { SetProperty(ref _criticalIsEnabled, value, "CriticalIsEnabled"); }
        }

        public List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> CriticalList
        {
            get { return _criticalList; }
            private set { SetProperty(ref _criticalList, value, "CriticalList"); }
        }
        #endregion

        #region Security
        public bool SecurityIsVisible
        {
            get { return _securityIsVisible; }
            set { SetProperty(ref _securityIsVisible, value, "SecurityIsVisible"); }
        }

        public bool SecurityIsChecked
        {
            get { return _securityIsChecked; }
            set { SetProperty(ref _securityIsChecked, value, "SecurityIsChecked"); }
        }

        public bool SecurityIsEnabled
        {
            get { return _securityIsEnabled; }
            set { SetProperty(ref _securityIsEnabled, value, "SecurityIsEnabled"); }
        }

        public List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> SecurityList
        {
            get { return _securityList; }
            private set { SetProperty(ref _securityList, value, "SecurityList"); }
        }
        #endregion

        #region Optional
        public bool OptionalIsVisible
        {
            get { return _optionalIsVisible; }
            set { SetProperty(ref _optionalIsVisible, value, "OptionalIsVisible"); }
        }

        public bool OptionalIsEnabled
        {
            get { return _optionalIsEnabled; }
            set { SetProperty(ref _optionalIsEnabled, value, "OptionalIsEnabled"); }
        }

        public bool OptionalIsChecked
        {
            get { return _optionalIsChecked; }
            set { SetProperty(ref _optionalIsChecked, value, "OptionalIsChecked"); }
        }

        public List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> OptionalList
        {
            get { return _optionalList; }
            private set { SetProperty(ref _optionalList, value, "OptionalList"); }
        }
        #endregion

        #region Recommended
        public bool RecommendedIsVisible
        {
            get { return _recommendedIsVisible; }
            set { SetProperty(ref _recommendedIsVisible, value, "RecommendedIsVisible"); }
        }

        public bool RecommendedIsChecked
        {
            get { return _recommendedIsChecked; }
            set { SetProperty(ref _recommendedIsChecked, value, "RecommendedIsChecked"); }
        }

        public bool RecommendedIsEnabled
        {
            get { return _recommendedIsEnabled; }
            set { SetProperty(ref _recommendedIsEnabled, value, "RecommendedIsEnabled"); }
        }

        public List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> RecommendedList
        {
            get { return _recommendedList; }
            private set { SetProperty(ref _recommendedList, value, "RecommendedList"); }
        }
        #endregion
        protected bool IsInventoryCollectorUpdateCheckRequired { get; set; } = true;

        public bool ProgressIsIndeterminate
        {
            get
            {
                return _progressIsIndeterminate;
            }
            set
            {
                SetProperty(ref _progressIsIndeterminate, value, "ProgressIsIndeterminate");
            }
        }

        public bool ProgressTextSpinnerIsVisible
        {
            get { return _progressTextSpinnerIsVisible; }
            set { SetProperty(ref _progressTextSpinnerIsVisible, value, "ProgressTextSpinnerIsVisible"); }
        }

        #endregion

        public ActivityState Activity
        {
            get { return _activity; }
            set
            {
                if (_activity != ActivityState.NONE)
                {
                    _lastActivity = _activity;
                }
                SetProperty(ref _activity, value, "Activity");
            }
        }

        protected virtual void UpdateInventoryCollector(InventoryCollectorUpdateComplete completeCallback, FatalError errorCallback = null) { }
        protected virtual void ScanSystem(ScanSystemComplete completeCallback, ScanSystemProgress progressCallback = null, FatalError errorCallback = null) { }
        protected virtual void DetermineUpdates(DetermineUpdatesComplete completeCallback, FatalError errorCallback) { }

        protected virtual void DetermineSystemDriverLibrary(DetermineSystemDriverLibraryComplete completeCallback, FatalError errorCallback) { }
        protected virtual void DownloadDriverLibrary(Torritix.RALTARIO.ViewModels.Extensions.DriverPackage driverLibPkg, DriverLibraryDownloadComplete completeCallback, DriverLibraryDownloadProgress progressCallback, FatalError errorCallback, bool isLocalOrSharePath = false) { }
        protected virtual void DownloadDriverLibraryRetry(DriverLibraryDownloadComplete completeCallback, DriverLibraryDownloadProgress progressCallback, FatalError errorCallback) { }
        
        public bool IsScanSystemRequired { get; protected set; } = true;

        public string DownloadingStatus
        {
            get { return _downloadingStatus; }
            protected set { this.SetProperty(ref _downloadingStatus, value, "DownloadingStatus"); }
        }

        public string DownloadsReadyStatus
        {
            get { return _downloadsReadyStatus; }
            set { this.SetProperty(ref _downloadsReadyStatus, value, "DownloadsReadyStatus"); }
        }

        public List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> DownloadedUpdates
        {
            get { return _downloadedUpdates; }
            set { this.SetProperty(ref _downloadedUpdates, value, "DownloadedUpdates"); }
        }

        protected List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> UpdatesToInstall { get; set; } = null;

        #region Restore
        public Torritix.RALTARIO.ViewModels.Extensions.UpdateResult UpdateResult
        {
            get { return _updateResult; }
            set { SetProperty(ref _updateResult, value, "UpdateResult"); }
        }

        public string InstallingStatus
        {
            get { return _installStatus; }
            protected set { this.SetProperty(ref _installStatus, value, "InstallingStatus"); }
        }

        protected virtual void PostDoAdvancedDriverRestore() { }
        protected virtual void PostRestoreCheckICUpdate() { }
        protected virtual void PostDoRetryRestoreDownload() { }
        protected virtual void PostRestoreScanSystem() { }
        protected virtual void PostOsNotFound() { }
        protected virtual void PostActionFailures() { }
        protected virtual void PostCheckUpdatesStart() { }
        protected virtual void PostMainCheckICUpdate_Complete() { }
        protected virtual void PostMainScanSystem_Complete() { }
        protected virtual void PostMainDetermineUpdates_Complete() { }
        #endregion

        private bool GetIsDockCheckedAndVisible()
        {
            bool isDockCheckedAndVisible = false;
            if (DockIsVisible == false || (DockIsVisible && DockIsChecked == true))
            {
                isDockCheckedAndVisible = true;
            }
            else
            {
                if (AvailableUpdates?.Count > 0)
                {
                    if (!AvailableUpdates.Any(x => x.Info.IsDockUpdate ==
                                                    true && x.IsUpdateEnabled == false && x.IsInstallAllowedDockUpdates == true))
                    {
                        isDockCheckedAndVisible = true;
                    }
                }
            }
            return isDockCheckedAndVisible;
        }

        public List<TorritixUpdatePackageInfo> UpdatesFromService { get; set; }

        public string ScanResult
        {
            get { return _scanResult; }
            set
            {
                SetProperty(ref _scanResult, value, "ScanResult");
            }
        }

        public UpdateViewModelBase()
        {
            InitializePowerStateChangeEventHandler();
            SetupBitLockerWatcher();

            MainViewModelBase.OnCatalogSourceChanged += new EventHandler(MainViewModel_OnCatalogLocationChanged);
            MainViewModelBase.OnDownloadFilterChanged += new EventHandler(MainViewModel_OnDownloadFilterChanged);
            MainViewModelBase.OnAdvancedDriverRestoreIsAvailableChanged += new EventHandler(MainViewModel_OnAdvancedDriverRestoreIsAvailableChanged);
            _advancedDriverRestoreIsEnabled = (bool)Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
        }

        /// <summary> Destructor that performs the cleanup necessary to remove resource leaks. </summary>
        ~UpdateViewModelBase()
        {
            CleanupBitLockerWatcher();
        }

        private void InitializePowerStateChangeEventHandler()
        {
            if (App.Current.Universal)
            {
                InitializeUWPPowerStateChangeEventHandler();
                return;
            }
            InitializeWin32PowerStateChangeEventHandler();
        }

        private void InitializeUWPPowerStateChangeEventHandler()
        {
            _logger.Info("Power state handler : UWP");
#if WINRT // Windows.System.Power is WinRT (Microsoft.Windows.SDK.Contracts)
            Windows.System.Power.PowerManager.PowerSupplyStatusChanged += PowerManager_PowerSupplyStatusChanged;
#else
            InitializeWin32PowerStateChangeEventHandler();
#endif
        }

        private void InitializeWin32PowerStateChangeEventHandler()
        {
            _logger.Info("Power State handler : Classic");
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(PowerManager_PowerSupplyStatusChanged);
        }

        private void SetupBitLockerWatcher()
        {
            try
            {
                if (_bitLockerStatusWatcher != null)
                    return;

                _bitLockerStatusWatcher = new BitLockerStatusWatcher(new OnBitLockerStatusChangedEventHandler(OnBitLockerStatusChanged));
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while trying to set up a BitLocker status watcher.", ex);
                _bitLockerStatusWatcher = null;
            }
        }

        private void CleanupBitLockerWatcher()
        {
            try
            {
                _bitLockerStatusWatcher?.Dispose();
                _bitLockerStatusWatcher = null;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while trying to clean up the BitLocker status watcher.", ex);
                _bitLockerStatusWatcher = null;
            }
        }

        private void LogBitLockerStatus()
        {
            string status = IsBitLockerOperationInProgress ? "BitLocker operation is in progress on at least one OS volume" : "BitLocker operation is not in progress on any OS volume";
            _logger.Info(status);
            status = IsBitLockerEnabled ? "BitLocker is enabled on at least one OS volume" : "BitLocker is not enabled on any OS volume";
            _logger.Info(status);
        }

        public void Initialize()
        {
            if (_isInitialized)
                return;

            _isInitialized = true;
            _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            StartOver();

            if (IsRequiredRestartPending())
                return;

            if (App.IsRunningUnattended)
            {
                _logger.Info("localScheduledUpdate");
                CheckForUpdatesStart();
                return;
            }
            CheckForServiceOperationInProgress();
        }

        public void RefreshViewOnSettingsChanges()
        {
            if (State == GUIUpdateProcessState.Maintenance_SelectUpdates)
            {
                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;
                RefreshUpdateItems(_dockIsChecked);
            }
        }

        private bool IsRequiredRestartPending()
        {
            try
            {
                if (ServiceStateMonitor.IsRebootNeeded(StateMonitorFactory.GetInstance().CurrentServiceState))
                {
                    _isRestartRequired = true;
                    State = GUIUpdateProcessState.Maintenance_SystemRestartPending;
                    WarningMessage = App.LoadResource<string>("localSystemRestartRequiredNote");
                    if ((WindowState)Torritix.App.Core.Configuration.DCUCfg.DefaultWindowState == WindowState.Minimized && App.IsRunningUnattended)
                    {
                        App.Current.Shutdown(1);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while checking if a required restart is pending.", ex);
            }
            return false;
        }

        private void CheckForServiceOperationInProgress()
        {
            try
            {
                if (IsRequiredRestartPending())
                    return;

                var serviceStateMonitor = StateMonitorFactory.GetInstance();
                if (!serviceStateMonitor.IsBusy)
                {
                    _logger.Debug("No operation is in progress");
                    return;
                }

                _logger.Debug(serviceStateMonitor.BusyStateInfo);
                if (serviceStateMonitor.ScheduledAction)
                {
                    _logger.Debug("A scheduled action is in progress, a continued experience is not applicable");
                    return;
                }

                string owner = serviceStateMonitor.GetBusyProperty("Owner");
                if (owner?.Equals(App.ApplicationInfo.Name) == true)
                {
                    ContinueUiExperienceOfOperationIfApplicable();
                }
                else
                {
                    _logger.Debug("Ignoring the " + serviceStateMonitor.OperationName + " operation because it is owned by another application (" + owner + ")");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while checking the operation status of the service.", ex);
            }
        }

        private void ContinueUiExperienceOfOperationIfApplicable()
        {
            try
            {
                var serviceStateMonitor = StateMonitorFactory.GetInstance();
                _ = serviceStateMonitor.CurrentServiceState;
                if ("GetApplicableUpdatesData".Equals(serviceStateMonitor.OperationName))
                {
                    if (serviceStateMonitor.ProgressCancelRequested)
                    {
                        _logger.Debug("Ignoring the " + serviceStateMonitor.OperationName + " operation because it is being canceled.");
                    }
                    else
                    {
                        _logger.Info("Pick up at the current stage of the " + serviceStateMonitor.OperationName + " operation.");
                        _isGetApplicableUpdatesOperationInProgress = true;
                        DoCheckForUpdates();
                    }
                }
                else if ("ApplyUpdates".Equals(serviceStateMonitor.OperationName))
                {
                    if (serviceStateMonitor.ProgressCancelRequested)
                    {
                        _logger.Debug("Ignoring the " + serviceStateMonitor.OperationName + " operation because it is being canceled.");
                    }
                    else
                    {
                        _logger.Info("Pick up at the current stage of the " + serviceStateMonitor.OperationName + " operation.");
                        ProcessInProgressApplyUpdatesOperation();
                    }
                }
                else
                {
                    _logger.Info("Ignoring the " + serviceStateMonitor.OperationName + " operation.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while attempting to continue the UI experience of an operation.", ex);
            }
        }

        private void ProcessInProgressApplyUpdatesOperation()
        {
            if (!PopulateViewModelDataForApplyUpdatesOperation())
            {
                _logger.Warn("Failed to populate view model data. Cannot pick up at the current stage of the operation.");
                return;
            }
            _isApplyUpdatesOperationInProgress = true;
            DoDownloadAndInstall();
        }

        private bool PopulateViewModelDataForApplyUpdatesOperation()
        {
            try
            {
                UpdatesApplyRequest operationRequest = GetApplyUpdatesOperationRequest();
                if (operationRequest == null)
                {
                    _logger.Warn("Unable to get valid operation request data from the service.");
                    return false;
                }

                if (operationRequest.UpdateComponents == null || !operationRequest.UpdateComponents.Any())
                {
                    _logger.Warn("The update components list in the operation request data from the service is null or empty.");
                    return false;
                }

                AutoRestart = operationRequest.RebootConsent;
                UpdatesFromService = operationRequest.UpdateComponents;
                AvailableUpdates = ReconstructAvailableUpdatesList(operationRequest.UpdateComponents);
                if (AvailableUpdates == null)
                    return false;

                if (AvailableUpdates.Count((update) => update.RequiresPowerAdapter && update.IsSelected) > 0 && IsSystemPowerAdapterConnected)
                {
                    _peripheralConnectionMessage = App.LoadResource<string>("localPeripheralConnectionWarningMessage");
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while trying to populate the view model data for 'apply updates' operation.", ex);
                return false;
            }
        }

        private UpdatesApplyRequest GetApplyUpdatesOperationRequest()
        {
            UpdatesApplyRequest operationRequest = null;
            try
            {
                var serviceHandler = new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo);
                serviceHandler.ExecuteClient<Torritix.Obviria.UpdateClient.UpdateClient>((Torritix.Obviria.UpdateClient.UpdateClient T) =>
                {
                    operationRequest = T.GetCurrentOperationRequest() as UpdatesApplyRequest;
                }, false);

                if (operationRequest == null)
                {
                    _logger.Warn("Attempt to get the current operation request data from the service returned null.");
                    return null;
                }

                if (operationRequest.ApplicationName != App.ApplicationInfo.Name)
                {
                    _logger.Warn("Application name " + operationRequest.ApplicationName + " in the operation request data returned by the service does not match the current application name " + App.ApplicationInfo.Name + ".");
                    return null;
                }

                if (operationRequest.UpdateComponents == null)
                {
                    _logger.Warn("The list of update components in the operation request data returned by the service is null.");
                    return null;
                }

                _logger.Info("Retrieved operation request data from the service. " +
                    string.Format("Count of update components : {0}, ", operationRequest.UpdateComponents.Count) +
                    string.Format("Reboot consent : {0}", operationRequest.RebootConsent));
                return operationRequest;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while getting current operation request data from the service.", ex);
                return null;
            }
        }

        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> ReconstructAvailableUpdatesList(List<TorritixUpdatePackageInfo> updateComponents)
        {
            try
            {
                List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> updates = UpdateComponentExtentions.ToUpdateComponent(MapComponentInfoList(updateComponents));
                UpdateComponentViewModel.IsDockSelected = true;
                UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;
                UpdateComponentViewModel.IsBitLockerOperationInProgress = IsBitLockerOperationInProgress;
                UpdateComponentViewModel.IsBitLockerEnabled = IsBitLockerEnabled;
                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;
                updates.ForEach(update => update.IsSelected = true);
                CheckIfBiosUpdateRequiresAutoRestart(updates);
                return updates;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while trying to reconstruct the 'available updates' list.", ex);
                return null;
            }
        }

        #region ICustomizeDialog
        public ICommand CustomizeCommand
        {
            get
            {
                if (_customizeCmd == null)
                    _customizeCmd = new DelegateCommand<bool?>(new Action<bool?>(DoCustomize), null, false);

                return _customizeCmd;
            }
        }

        private void DoCustomize(bool? showHidden = false)
        {
            App.IsRunningUnattended = false;
            var dialog = new CustomizeView();
            dialog.ShowDialog();
        }

        public ICommand CustomizeCloseCommand
        {
            get
            {
                if (_customizeCloseCmd == null)
                    _customizeCloseCmd = new DelegateCommand<Torritix_Window>(new Action<Torritix_Window>(DoCustomizeClose), null, false);

                return _customizeCloseCmd;
            }
        }

        private void DoCustomizeClose(Torritix_Window dialog)
        {
            if (dialog != null)
            {
                dialog.DialogResult = true;
                dialog.Close();
            }
        }
        #endregion

        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCmd == null)
                    _selectAllCmd = new DelegateCommand(new Action(SelectAllUpdates), null, false);

                return _selectAllCmd;
            }
        }

        private void SelectAllUpdates()
        {
            _isMultipleSelectionInProgress = true;

            foreach (var item in AvailableUpdates.Where((swb) => !swb.IsUpdateEnabled))
            {
                item.IsUpdateEnabled = true;
            }

            AvailableUpdates.ForEach(update => update.IsSelected = true);
            _isMultipleSelectionInProgress = false;
            RefreshUpdateItems(_dockIsChecked);
        }

        protected virtual void PostCheckForUpdatesStart() { }
        protected virtual void DoDetermineUpdate() { }
        protected virtual void PostMainDetrmineUpdates_Complete_InvalidSystem() { }
        protected virtual void PostDoDownloadAndInstall() { }
        protected virtual void PostMainDownloadUpdates_Complete() { }
        protected virtual void PostDoInstallDownloads() { }

        /// <summary> Blocks on a service operation in progress. </summary>
        private bool BlockOnOperationInProgress()
        {
            try
            {
                var serviceStateMonitor = StateMonitorFactory.GetInstance();
                if (serviceStateMonitor.IsAvailable)
                    return false;

                if (serviceStateMonitor.IsBusy)
                    _logger.Info(serviceStateMonitor.BusyStateInfo);

                IsUpdateOperationInProgress = true;

                ClearDisplayedMessages();

                Torritix.Obviria.Configuration.ServiceStateMonitor.ServiceStates currentServiceState = serviceStateMonitor.CurrentServiceState;
                if (IsRequiredRestartPending())
                {
                    WarningMessage = App.LoadResource<string>("localSystemRestartRequired");
                    ProgressText = string.Empty;
                }
                else if (Torritix.Obviria.Configuration.ServiceStateMonitor.IsSelfOrChainedUpdate(currentServiceState))
                {
                    WarningMessage = App.LoadResource<string>("localSelfUpdateInProgressWarning");
                    ProgressText = string.Empty;
                }
                else if (Torritix.Obviria.Configuration.ServiceStateMonitor.IsBusyState(currentServiceState))
                {
                    WarningMessage = App.LoadResource<string>("localOperationInProgressWarning");

                    ProgressText = string.Format(App.LoadResource<string>("localOperationCompletionPercentage"), 0);
                }
                else
                {
                    WarningMessage = string.Empty;
                    ProgressText = string.Empty;
                }
                ProgressMinimum = 0.00f;
                ProgressMaximum = 100.00f;
                if (serviceStateMonitor.OperationName == "ApplyDriverRestore")
                {
                    State = GUIUpdateProcessState.Blocking_AdvancedDriverRestore;
                }
                else
                {
                    if (serviceStateMonitor.IsOOBEInProgress)
                    {
                        State = GUIUpdateProcessState.Blocking_Message;
                        InformationMessage = App.LoadResource<string>("localOOBEInProgressHeading");
                    }
                    else
                    {
                        State = GUIUpdateProcessState.Blocking_Message;
                    }
                }
                // Don't block the UI thread on this time consuming task.
                Task.Factory.StartNew(() => MonitorCurrentOperation());

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while checking if the service is currently executing an operation.", ex);
            }
            return false;
        }

        /// <summary> 
        /// Asynchronously checks the service status to monitor if the current operation is done.
        /// </summary>
        private async Task MonitorCurrentOperation()
        {
            try
            {
                Progress<OperationProgress> progressHandler = null;
                Torritix.Obviria.Configuration.ServiceStateMonitor.ServiceStates currentServiceState = StateMonitorFactory.GetInstance().CurrentServiceState;
                if (Torritix.Obviria.Configuration.ServiceStateMonitor.IsBusyState(currentServiceState))
                {
                    progressHandler = new Progress<OperationProgress>();
                    progressHandler.ProgressChanged += (sender, operationProgress) =>
                    {
                        // Don't process the progress update if the application shutdown is already initiated.
                        if (App.Current == null || operationProgress == null)
                            return;
                        
                        UpdateProgress(operationProgress, false);
                    };
                }
                else
                {
                    Activity = ActivityState.NONE;
                    ProgressIsIndeterminate = true;
                    if (currentServiceState == Torritix.Obviria.Configuration.ServiceStateMonitor.ServiceStates.AvailableUntilProvisioningComplete)
                    {
                        ProgressText = App.LoadResource<string>("localInitializing");
                    }
                }

                using (var updateClient = new Torritix.Obviria.UpdateClient.UpdateClient(App.ApplicationInfo))
                {
                    await updateClient.MonitorCurrentOperationProgressAsync<OperationResult>(progressHandler, CancellationToken.None).ConfigureAwait(false);
                }
                WarningMessage = string.Empty;
                InformationMessage = App.LoadResource<string>("localOperationCompletedInfo");
                _logger.Info("Service operation has completed. Service is available now.");
            }
            catch (UpdateOperationCancellationException)
            {
                WarningMessage = string.Empty;
                InformationMessage = App.LoadResource<string>("localOperationCompletedInfo");
                _logger.Info("Service operation has been canceled. Service is available now.");
            }
            catch (AggregateException ae)
            {
                if (ae.InnerException is UpdateOperationCancellationException)
                {
                    WarningMessage = string.Empty;
                    InformationMessage = App.LoadResource<string>("localOperationCompletedInfo");
                    _logger.Info("Service operation has been canceled. Service is available now.");
                }
                else
                {
                    WarningMessage = App.LoadResource<string>("localProblemCheckingOperationProgressWarning");
                    _logger.Error("Error occurred while checking if the service operation has completed.", ae);
                    _logger.Warn("Exiting checking for service busy state.");
                }
            }
            catch (Exception ex)
            {
                WarningMessage = App.LoadResource<string>("localProblemCheckingOperationProgressWarning");
                _logger.Error("Error occurred while checking if the service operation has completed.", ex);
                _logger.Warn("Exiting checking for service busy state.");
            }
            finally
            {
               State = GUIUpdateProcessState.Blocking_Exit;
            }
        }

        /// <summary> Update a progress indicator with service side operation progress data. </summary>
        /// <param name="operationProgress">The progress info sent by the service.</param>
        /// <param name="isMainView">Is the updating being done for main view or update dialog specific view.</param>
        protected void UpdateProgress(OperationProgress operationProgress, bool isMainView)
        {
            var stateMonitor = StateMonitorFactory.GetInstance();
            switch (operationProgress.Stage)
            {
                case ProgressStage.StartOfOperation:
                case ProgressStage.CheckForUpdates:
                case ProgressStage.GetUpdateListStart:
                    Activity = ActivityState.UPDATE_INVENTORYCOLLECTOR;
                    ProgressText = App.LoadResource<string>("localInitializing");
                    ProgressIsIndeterminate = true;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Initializing;
                    }
                    break;
                case ProgressStage.InventoryCollectorUpdate:
                    Activity = ActivityState.UPDATE_INVENTORYCOLLECTOR;
                    ProgressText = App.LoadResource<string>("localLiveUpdate");
                    ProgressIsIndeterminate = true;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Initializing;
                    }
                    break;
                case ProgressStage.ScanSystem:
                case ProgressStage.GetUpdateListInventory:
                case ProgressStage.Scan:
                case ProgressStage.ScanningForUpdates:
                    Activity = ActivityState.SCANNING;
                    ProgressText = App.LoadResource<string>("localScanningSystem");
                    ProgressIsIndeterminate = false;
                    ProgressMinimum = 0.00f;
                    ProgressMaximum = 100.00f;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.ScanningSystem;
                    }
                    ProgressValue = operationProgress.Completion * 100.00f;
                    break;
                case ProgressStage.DetermineUpdates:
                case ProgressStage.GetUpdateListProcessing:
                case ProgressStage.DoneApplicationCheck:
                    Activity = ActivityState.DETERMINING;
                    ProgressText = App.LoadResource<string>("localDetermineUpdates");
                    ProgressIsIndeterminate = false;
                    ProgressMinimum = 0.00f;
                    ProgressMaximum = 100.00f;
                    ProgressValue = operationProgress.Completion * 100.00f;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Detecting;
                    }
                    break;
                case ProgressStage.DownloadUpdates:
                case ProgressStage.DownloadingUpdates:
                case ProgressStage.DownloadContent:
                    Activity = ActivityState.DOWNLOADING_UPDATES;
                    ProgressIsIndeterminate = false;
                    ProgressMinimum = 0.00f;
                    ProgressMaximum = 100.00f;
                    MainDownloadUpdates_Progress(new Torritix.GUI.Core.Extensions.DownloadProgress(operationProgress.CurrentItem, operationProgress.TotalItem, operationProgress.BytesDownloaded, operationProgress.TotalBytesToDownload), isMainView);
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Update_Downloading;
                    }
                    break;
                case ProgressStage.BackupConfiguration:
                case ProgressStage.PreExecute:
                    InstallingStatus = App.LoadResource<string>("localCreatingRestorePoint").TrimEnd('.');
                    ProgressText = App.LoadResource<string>("localCreatingRestorePoint");
                    ProgressIsIndeterminate = true;
                    if (isMainView)
                    {
                        State = GUIUpdateProcessState.Maintenance_Update_Installing;
                    }
                    break;
                case ProgressStage.InstallUpdates:
                case ProgressStage.Execute:
                    Activity = ActivityState.INSTALLING_UPDATES;
                    ProgressIsIndeterminate = true;
                    InstallingStatus = string.Format(App.LoadResource<string>("localInstallingUpdates"), operationProgress.CurrentItem, operationProgress.TotalItem);
                    if (isMainView)
                    {
                        ProgressText = (operationProgress.ItemName);
                        State = GUIUpdateProcessState.Maintenance_Update_Installing;
                    }
                    else
                        ProgressText = InstallingStatus + " (" + operationProgress.ItemName + ")";
                    break;
                default:
                    _logger.Warn(string.Format("Unexpected progress stage {0}", operationProgress.Stage));
                    break;
            }
        }

        public ICommand ExitBlockingCommand
        {
            get
            {
                if (_exitBlockingCmd == null)
                    _exitBlockingCmd = new DelegateCommand(new Action(DoExitBlocking), null, false);

                return _exitBlockingCmd;
            }
        }

        public void DoExitBlocking()
        {
            IsUpdateOperationInProgress = false;
            WarningMessage = string.Empty;
            InformationMessage = string.Empty;
            State = GUIUpdateProcessState.StartOver;
        }

        public ICommand CheckForUpdatesCommand
        {
            get
            {
                if (_checkForUpdatesCmd == null)
                    _checkForUpdatesCmd = new DelegateCommand(new Action(DoCheckForUpdates), new Func<bool>(CanCheckForUpdates), true);

                return _checkForUpdatesCmd;
            }
        }

        public ICommand RetryLastCommand
        {
            get
            {
                _logger.Info("Setting the property value of RetryLastCommand: " + DateTime.Now.ToString());
                return _lastCmd;
            }
            private set
            {
                _logger.Info("RetryLastCommand: " + value);
                SetProperty(ref _lastCmd, value, "RetryLastCommand");
            }
        }

        public ICommand SelectAllDockUpdatesCommand
        {
            get
            {
                if (_selectAllDockUpdatesCommand == null)
                    _selectAllDockUpdatesCommand = new DelegateCommand<bool>(new Action<bool>(DoSelectAllDockUpdates), null, false);

                return _selectAllDockUpdatesCommand;
            }
        }

        private void DoSelectAllDockUpdates(bool newval)
        {
            if (newval)
                SetAllDockUpdates(newval);
            RefreshUpdateItems(newval);
        }

        private void SetAllDockUpdates(bool newval)
        {
            List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> dockupdates = GetDockUpdates(AvailableUpdates);
            if (dockupdates != null && dockupdates.Count > 0)
            {
                _isMultipleSelectionInProgress = true;

                bool canSelectAllCritical = false;
                bool canSelectAllSecurity = false;
                bool canSelectAllRecommended = false;
                bool canSelectAllOptional = false;

                dockupdates.ForEach(update =>
                    {
                        update.IsSelected = newval;

                        switch (update.Info.Urgency)
                        {
                            case ComponentUrgencyType.CRITICAL:
                                {
                                    canSelectAllCritical = true;
                                    break;
                                }
                            case ComponentUrgencyType.RECOMMENDED:
                                {
                                    canSelectAllRecommended = true;
                                    break;
                                }
                            case ComponentUrgencyType.OPTIONAL:
                                {
                                    canSelectAllOptional = true;
                                    break;
                                }
                            case ComponentUrgencyType.SECURITY:
                                {
                                    canSelectAllSecurity = true;
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    });

                if (canSelectAllCritical)
                {
                    CriticalList.ForEach(update => update.IsSelected = true);
                }

                if (canSelectAllRecommended)
                {
                    // select only dock updates, if dockischecked
                    if (DockIsChecked && RecommendedList.Any(update => update.Info.IsDockUpdate))
                    {
                        foreach (var swb in RecommendedList.Where((swb) => DockIsChecked).Where((swb) => swb.Info.IsDockUpdate))
                        {
                            swb.IsSelected = true;
                            swb.IsUpdateEnabled = true;
                        }
                    }
                    else
                    {
                        RecommendedList.ForEach(update => update.IsSelected = true);
                    }
                }

                if (canSelectAllOptional)
                {
                    OptionalList.ForEach(update => update.IsSelected = true);
                }

                if (canSelectAllSecurity)
                {
                    SecurityList.ForEach(update => update.IsSelected = true);
                }

                _isMultipleSelectionInProgress = false;
            }
        }

        public ICommand DownloadAndInstallCommand
        {
            get
            {
                if (_downloadAndInstallCommand == null)
                    _downloadAndInstallCommand = new DelegateCommand(new Action(DoDownloadAndInstall), new Func<bool>(CanDownloadAndInstall), false);

                return _downloadAndInstallCommand;
            }
        }

        private bool CanDownloadAndInstall()
        {
            bool canInstall = true;
            if (AvailableUpdates != null)
                canInstall = AvailableUpdates.Count((component) => component.IsSelected == true) > 0;
            return canInstall;
        }

        #region Download and Install Updates

        private void DoDownloadAndInstall()
        {
            try
            {
                if (!_isApplyUpdatesOperationInProgress && BlockOnOperationInProgress())
                    return;

                _bitLockerStatusWatcher?.StopWatcher();

                IsUpdateOperationInProgress = true;
                RetryLastCommand = DownloadAndInstallCommand;

                App.IsRunningUnattended = false;
                _cancelInProgress = false;
                WarningMessage = string.Empty;
                PowerAdapterMessage = string.Empty;
                DockSelectedMessage = string.Empty;
                AutoRestartOptionLockedMessage = string.Empty;
                SelfUpdateFoundInfoMessage = string.Empty;

                _logger.Info("Download latest Updates and Install");
                PostDoDownloadAndInstall();
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        public void DetermineUpdates_Complete(List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> availableUpdates, bool modelSupported = true, string report = null)
        {
            try
            {
                _logger.Info("Determining Updates for Install is Completed");
                IsUpdateOperationInProgress = false;
                LockAutoRestartOption = false;

                if (Activity == ActivityState.DETERMINING)
                {
                    _serviceUpdate = availableUpdates;
                    LoadUpdates(availableUpdates);
                    int selectedUpdates = AvailableUpdates.Count((component) =>
                                        component.IsSelected == true);
                    if (modelSupported)
                        PostMainDetermineUpdates_Complete();
                    else
                        PostMainDetrmineUpdates_Complete_InvalidSystem();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void LoadUpdates(List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> components)
        {
            AvailableUpdates = new List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel>();
            try
            {
                UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;
                bool isBLOpInProgress = IsBitLockerOperationInProgress;
                UpdateComponentViewModel.IsBitLockerOperationInProgress = isBLOpInProgress;
                bool isBLEnabled = IsBitLockerEnabled;
                UpdateComponentViewModel.IsBitLockerEnabled = isBLEnabled;
                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;

                List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> filteredUpdates = _serviceUpdate;
                if (Settings.UpdateFilter.FilterApplicableMode.ToString() == FilterApplicableModes.APPLY_TO_ALL_UPDATES.ToString())
                {
                    filteredUpdates = filteredUpdates.AsParallel().Where(c => c.IsInventoryComponent).ToList();
                }
                List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> namedUpdates = filteredUpdates.FindAll(update => update.Name.Length > 0);
                AvailableUpdates = UpdateComponentExtentions.ToUpdateComponent(namedUpdates);
                //applying sorting by urgency and alphabetically
                AvailableUpdates.Sort((Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel lower, Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel higher) =>
                        ((int)lower.Info.Urgency - (int)higher.Info.Urgency) * 1000 + string.Compare(lower.Info.Name, higher.Info.Name));
                AvailableUpdates.ForEach((update) =>
                {
                    update.IsSelected = true;
                    update.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(UpdateComponent_PropertyChanged);
                });

                _bitLockerStatusWatcher?.StartWatcher(isBLOpInProgress, isBLEnabled);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        protected void CheckForUpdatesFinish(FinishStatus status, Torritix.Obviria.Update.ExtendedApplicableUpdatesData extendedApplicableUpdatesData = null)
        {
            try
            {
                _logger.Info("Finishing the Latest Update Check");
                ClearDisplayedMessages();
                IsUpdateOperationInProgress = false;
                _isGetApplicableUpdatesOperationInProgress = false;
                _isDetermineUpdateCompleted = true;
                ReturnCodes appReturnCode = ReturnCodes.SUCCESS;
                int selectedUpdates = 0;
                switch (status)
                {
                    case FinishStatus.SUCCESS:
                        if (!IsAllRecommendedSettingsDisabled())
                        {
                            RefreshUpdateItems();
                        }
                        selectedUpdates = AvailableUpdates != null ? AvailableUpdates.Count((update) =>
                                                        update.IsSelected == true) : 0;
                        // Check if selected updates were removed by the urgency filter so the correct message is shown
                        if (AvailableUpdates.Any())
                        {
                            foreach (var update in AvailableUpdates)
                            {
                                if (Enum.TryParse(update.Info.DisplayUrgency, out ComponentUrgencyType guiUrgency))
                                {
                                    switch (guiUrgency)
                                    {
                                        case ComponentUrgencyType.OPTIONAL:
                                            if (!(bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected)
                                            {
                                                update.IsVisible = false;
                                                SetNoUpdateFoundRemoveFilter(guiUrgency);
                                            }
                                            break;
                                        case ComponentUrgencyType.CRITICAL:
                                            if (!(bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected)
                                            {
                                                update.IsVisible = false;
                                                SetNoUpdateFoundRemoveFilter(guiUrgency);
                                            }
                                            break;
                                        case ComponentUrgencyType.RECOMMENDED:
                                            if (!(bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected)
                                            {
                                                update.IsVisible = false;
                                                SetNoUpdateFoundRemoveFilter(guiUrgency);
                                            }
                                            break;
                                        case ComponentUrgencyType.SECURITY:
                                            if (!(bool)Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected)
                                            {
                                                update.IsVisible = false;
                                                SetNoUpdateFoundRemoveFilter(guiUrgency);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        break;
                    case FinishStatus.ERROR:
                        State = GUIUpdateProcessState.Maintenance_ScanResult;
                        _supressEventHandlerStateChanges = true;
                        if (extendedApplicableUpdatesData != null)
                        {
                            var scanReturnCode = extendedApplicableUpdatesData.GetReturnCode();
                            if (scanReturnCode == Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.AllResultsRemovedByFilters ||
                                scanReturnCode == Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.NoResultsFoundInCatalog)
                            {
                                _supressEventHandlerStateChanges = false;
                            }
                            DisplayScanResult(extendedApplicableUpdatesData);
                        }
                        appReturnCode = ReturnCodes.SCANERROR;
                        break;
                    case FinishStatus.WARNING:
                        State = GUIUpdateProcessState.Maintenance_ScanResult;
                        _supressEventHandlerStateChanges = true;
                        if (extendedApplicableUpdatesData != null)
                        {
                            DisplayAuxiliaryResult(extendedApplicableUpdatesData);
                        }
                        appReturnCode = ReturnCodes.SCANERROR;
                        break;
                    case FinishStatus.CANCELLED:
                        _cancelInProgress = false;
                        State = GUIUpdateProcessState.StartOver;
                        break;
                    case FinishStatus.ACCESSDENIED:
                        State = GUIUpdateProcessState.StartOver;
                        {
                            string message = App.LoadResource<string>("localAccessDeniedContactAdminError");
                            string heading = App.LoadResource<string>("localAccessDeniedError");
                            _uiDispatcher.Invoke(new Action(() =>
                            {
                                Torritix_MessageBox.Show(heading, message, System.Windows.MessageBoxButton.OK,
                                                                System.Windows.MessageBoxImage.Error,
                                                                System.Windows.MessageBoxResult.None, false);
                            }));
                            break;
                        }
                }

                if ((WindowState)Torritix.App.Core.Configuration.DCUCfg.DefaultWindowState == WindowState.Minimized)
                {
                    if (App.IsRunningUnattended && 
                        (AutomationModes)Settings.Schedule.AutomationMode == AutomationModes.Automatic)
                    {
                        if (selectedUpdates == 0)
                            _uiDispatcher.Invoke(() => App.Current.Shutdown((int)appReturnCode));  
                    }
                    else if (selectedUpdates == 0)
                        _uiDispatcher.Invoke(() => App.Current.Shutdown((int)appReturnCode));
                }
                Activity = ActivityState.NONE;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private bool IsAllRecommendedSettingsDisabled()
        {
            // Check if all recommended level settings are disabled. 
            if (!(bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected &&
                !(bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected &&
                !(bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected &&
                !(bool)Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected)
            {
                return true;
            }
            return false;
        }

        private void RefreshUpdateItems(bool isChecked = true)
        {
            try
            {
                _logger.Info("Refresh the available updates list.");
                ClearDisplayedMessages();
                this.SetProperty(ref _peripheralConnectionMessage, "PeripheralConnectionMessage", new string[] { "State", "AvailableUpdates" });

                int count = 0;
                this.SetProperty(ref _availableUpdates, AvailableUpdates, "RefreshUpdateItems");
                if (AvailableUpdates != null)
                {
                    count = AvailableUpdates.Count();
                }
                if (count > 0)
                {
                    if (GetSelected(AvailableUpdates).Any((update) => update.IsPrerequisite)) this.PrerequisiteMessage =
                                                                    Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localPrereqFoundWarning", (System.Windows.Application)App.Current);
                    else this.PrerequisiteMessage = string.Empty;

                    if (AvailableUpdates.Any((update) =>
                                   update.RequiresPowerAdapter) && !IsSystemPowerAdapterConnected) this.PowerAdapterMessage =
                                                                        Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localPowerAdapterWarning", (System.Windows.Application)App.Current);
                    DockIsVisible = false;
                    var dockUpdates = GetDockUpdates(AvailableUpdates);
                    if (dockUpdates != null && dockUpdates.Count > 0)
                    {
                        DockIsVisible = true;
                        DockList = dockUpdates;
                        DockIsEnabled = true;
                        DockIsChecked = isChecked;
                        if (DockList.Any(x => !x.IsInstallAllowedDockUpdates))
                        {
                            if (isChecked)
                                DockIsChecked = false;
                            DockIsEnabled = false;
                        }
                        UpdateComponentViewModel.IsDockSelected = DockIsChecked;
                    }
                    else
                    {
                        if (isChecked)
                            DockIsChecked = false;
                        DockIsEnabled = false;
                    }
                    DockCheckedAndVisible = GetIsDockCheckedAndVisible();
                }
                else
                {
                    this.SetProperty(ref _state, GUIUpdateProcessState.Maintenance_ScanResult, new string[] { "State", "DockSelectedMessage" });
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localSystemUpToDate", (System.Windows.Application)App.Current);
                    return;
                }

                #region Critical
                CriticalIsVisible = (bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected;
                List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> critical = GetUpdates(AvailableUpdates, ComponentUrgencyType.CRITICAL);
                if (DockIsChecked)
                {
                    if (critical.Any((x) => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                    {
                        CriticalIsVisible = true;
                    }
                }
                if (CriticalIsVisible)
                {
                    CriticalList = critical;
                    List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> selected = GetSelected(critical);
                    CriticalIsChecked = (selected.Count > 0);
                    if (critical.Count > 0)
                    {
                        // if dockupdates exist, disable critical update check box
                        if (critical.Any((update) => update.Info.IsDockUpdate))
                        {
                            CriticalIsEnabled = !DockIsChecked;
                        }
                        else
                            CriticalIsEnabled = true;
                    }
                    else
                        CriticalIsEnabled = false;
                }
                else
                {
                    CriticalList.Clear();
                }
                #endregion

                #region Security
                SecurityIsVisible = (bool)Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected;
                List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> security = GetUpdates(AvailableUpdates, ComponentUrgencyType.SECURITY);
                if (DockIsChecked)
                {
                    if (security.Any((x) => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                    {
                        SecurityIsVisible = true;
                    }
                }
                if (SecurityIsVisible)
                {
                    SecurityList = security;
                    List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> selected = GetSelected(security);
                    SecurityIsChecked = (selected.Count > 0);
                    if (security.Count > 0)
                    {
                        if (security.Any((update) => update.Info.IsDockUpdate))
                        {
                            SecurityIsEnabled = !DockIsChecked;
                        }
                        else
                            SecurityIsEnabled = true;
                    }
                    else
                        SecurityIsEnabled = false;
                }
                else
                {
                    SecurityList.Clear();
                }
                #endregion

                #region Recommended
                RecommendedIsVisible = (bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected;
                List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> recommended = GetUpdates(AvailableUpdates, ComponentUrgencyType.RECOMMENDED);
                if (DockIsChecked)
                {
                    if (recommended.Any((x) => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                    {
                        RecommendedIsVisible = true;
                    }
                }
                if (RecommendedIsVisible)
                {
                    RecommendedList = recommended;
                    List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> selected = GetSelected(recommended);
                    RecommendedIsChecked = (selected.Count > 0);
                    if (recommended.Count > 0)
                    {
                        if (recommended.Any((update) => update.Info.IsDockUpdate))
                        {
                            RecommendedIsEnabled = !DockIsChecked;
                        }
                        else
                            RecommendedIsEnabled = true;
                    }
                    else
                        RecommendedIsEnabled = false;
                }
                else
                {
                    RecommendedList.Clear();
                }
                #endregion

                #region Optional
                OptionalIsVisible = (bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected;
                List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> optional = GetUpdates(AvailableUpdates, ComponentUrgencyType.OPTIONAL);
                if (DockIsChecked)
                {
                    if (optional.Any((x) => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                    {
                        OptionalIsVisible = true;
                    }
                }
                if (OptionalIsVisible)
                {
                    OptionalList = optional;
                    List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> selected = GetSelected(optional);
                    OptionalIsChecked = (selected.Count > 0);
                    if (optional.Count > 0)
                    {
                        if (optional.Any((update) => update.Info.IsDockUpdate))
                        {
                            OptionalIsEnabled = !DockIsChecked;
                        }
                        else
                            OptionalIsEnabled = true;
                    }
                    else
                        OptionalIsEnabled = false;
                }
                else
                {
                    OptionalList.Clear();
                }
                #endregion
                if (count > 0)
                {
                    this.SetProperty(ref _state, GUIUpdateProcessState.Maintenance_SelectUpdates, new string[] { "State", "DockSelectedMessage" });
                }
                if (GetSelected(AvailableUpdates).Any())
                {
                    // Check for Requires Power Adapter Updates
                    if (AvailableUpdates.Count((update) => update.RequiresPowerAdapter) > 0)
                    {
                        this.SetProperty(ref _peripheralConnectionMessage, PeripheralConnectionMessage, new string[] { "PeripheralConnectionMessage", "AvailableUpdates" });
                    }

                    // Check for BIOS
                    if (AvailableUpdates.Any((x) => x.Info.UpdateType == ComponentUpdateType.BIOS && x.IsSelected))
                    {
                        BIOSRebootWarning = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localBIOSRebootWarningMessage", (System.Windows.Application)App.Current);
                    }

                    // Check for a selected self update
                    if (AvailableUpdates.Count((update) => update.IsSelfUpdate && update.IsSelected) > 0)
                    {
                        if (AvailableUpdates.Count > 1)
                        {
                            SelfUpdateFoundInfoMessage = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localSelfUpdateWithOtherUpdatesInfo", (System.Windows.Application)App.Current);
                        }
                        else
                        {
                            SelfUpdateFoundInfoMessage = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localSelfUpdateWithNoOtherUpdatesInfo", (System.Windows.Application)App.Current);
                        }
                    }
                    CheckIfBiosUpdateRequiresAutoRestart(AvailableUpdates);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void DisplayScanResult(Torritix.Obviria.Update.ExtendedApplicableUpdatesData extendedApplicableUpdatesData)
        {
            switch (extendedApplicableUpdatesData.GetReturnCode())
            {
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.NoSystemID:
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanNoSystemID", (System.Windows.Application)App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.NoCatalogAvailable:
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanNoAvailableCatalog", (System.Windows.Application)App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.NoCatalogSupportSystem:
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanSystemNotSupportedByAvailableCatalogs", (System.Windows.Application)App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.NoCatalogSupportSystemEnvironment:
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanSystemNotSupportedByCatalogs", (System.Windows.Application)App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.InventoryFailed:
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanInventoryCollectionFailed", (System.Windows.Application)App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.CatalogDownloadError:
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanDownloadError", (System.Windows.Application)App.Current);
                    break;
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.NoResultsFoundInCatalog:
                case Torritix.Obviria.Update.ExtendedApplicableUpdatesData.ScanReturnCodes.AllResultsRemovedByFilters:
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanAllResultRemovedByFilter", (System.Windows.Application)App.Current);
                    break;
                default:
                    ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localCheckForUpdatesErrorWarningMessage", (System.Windows.Application)App.Current);
                    break;
            }
            DisplayAuxiliaryResult(extendedApplicableUpdatesData, ScanResult);
        }

        private void DisplayAuxiliaryResult(Torritix.Obviria.Update.ExtendedApplicableUpdatesData extendedApplicableUpdatesData, string scanResult = null)
        {
            // network connection problem
            if (extendedApplicableUpdatesData.TestAnyAuxiliaryFlags(Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes.FailedNetworkConnection))
            {
                WarningMessage = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localNetworkConnectionErrorMessage", (System.Windows.Application)App.Current);
                return;
            }

            // network connection local security
            if (extendedApplicableUpdatesData.TestAnyAuxiliaryFlags(Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes.SystemSecurity))
            {
                AuxilaryScanMessages = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanSystemSecurityError", (System.Windows.Application)App.Current);
                return;
            }

            // Scan result not valid for FIPS
            if (extendedApplicableUpdatesData.TestAnyAuxiliaryFlags(Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes.FIPSCompliant))
            {
                AuxilaryScanMessages = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanFIPSWarning", (System.Windows.Application)App.Current);
                return;
            }

            // No catalog support system or catalog not compatible with system ie unsupported by catalog.
            // Give preference to the 'Scan Result' in such a scenario instead of the system specific error message (put under 'AuxilaryScanMessages').
            if (extendedApplicableUpdatesData.TestAnyAuxiliaryFlags(Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogInvalid))
            {
                string noSupportedCatalogResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanSystemNotSupportedByAvailableCatalogs", (System.Windows.Application)App.Current);
                if ((scanResult != null) && (!noSupportedCatalogResult.Equals(scanResult)))
                {
                    AuxilaryScanMessages = noSupportedCatalogResult;
                }
            }
        }

        private void CheckIfBiosUpdateRequiresAutoRestart(List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> updateList)
        {
            AutoRestartOptionLockedMessage = string.Empty;

            if (updateList == null)
                return;

            if (updateList.Any(x => x.Info.UpdateType == ComponentUpdateType.BIOS && x.IsSelected) &&
                IsBitLockerEnabled && IsAutomaticallySuspendBitLockerEnabled)
            {
                AutoRestartOptionLockedMessage = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localAutoRestartOptionLockedDueToBitLockerWarningMessage", (System.Windows.Application)App.Current);
            }
        }

        private void ClearDisplayedMessages()
        {
            WarningMessage = string.Empty;
            BIOSRebootWarning = string.Empty;
            AuxilaryScanMessages = string.Empty;
            PrerequisiteMessage = string.Empty;
            PowerAdapterMessage = string.Empty;
            DockSelectedMessage = string.Empty;
            PeripheralConnectionMessage = string.Empty;
            AutoRestartOptionLockedMessage = string.Empty;
            SelfUpdateFoundInfoMessage = string.Empty;
            SelfUpdatePendingWarningMessage = string.Empty;
        }

        #endregion

        protected void MainDownloadUpdates_Progress(Torritix.GUI.Core.Extensions.DownloadProgress progress, bool isMainView = true)
        {
            if (Activity != ActivityState.DOWNLOADING_UPDATES)
            {
                return;
            }

            if (progress.TotalBytes > 0)
            {
                ProgressIsIndeterminate = false;
                ProgressMinimum = 0.00;
                ProgressMaximum = 100.00;

                double progressPct = ((double)progress.DownloadedBytes / progress.TotalBytes) * 100;

                _logger.Info(string.Format("Download Progress: {0} of {1} ({2:F2}% complete overall)", progress.CurrentDownloads, progress.TotalDownloads, progressPct));
                ProgressValue = progressPct;

                string bytesText = string.Format(App.LoadResource<string>("localDownloadBytesTransferredFormat"),
                    _bytes.Convert(progress.DownloadedBytes.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture),
                    _bytes.Convert(progress.TotalBytes.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture));

                string downloadingFormat = App.LoadResource<string>("localDownloading");
                DownloadingStatus = string.Format(downloadingFormat, progress.CurrentDownloads, progress.TotalDownloads);

                if (isMainView)
                    ProgressText = bytesText;
                else
                    ProgressText = DownloadingStatus + "  " + bytesText;
            }
            else
            {
                ProgressIsIndeterminate = true;
                ProgressText = App.LoadResource<string>("localIndeterminateDownloading");
            }
        }

        protected void MainDownloadsReadyForInstall(bool failuresOccurred, bool hasFailedDependency)
        {
            _logger.Info("Downloads are Ready for Install");

            App.LoadResource<string>("localDownloadedUpdatesReadyTrayAlert");

            if (DownloadedUpdates.Count == 1)
                DownloadsReadyStatus = App.LoadResource<string>("localOneDownloadedUpdateReady");
            else
                DownloadsReadyStatus = string.Format(App.LoadResource<string>("localNumDownloadedUpdatesReady"), DownloadedUpdates.Count);

            if (failuresOccurred)
            {
                if (DownloadedUpdates.Count == 0)
                {
                    State = GUIUpdateProcessState.Maintenance_Update_Failed;
                    App.LoadResource<string>("localDownloadTotalFailure");
                    WarningMessage = App.LoadResource<string>("localDownloadTotalFailureNote");
                }
                else
                {
                    State = GUIUpdateProcessState.Maintenance_Update_DownloadError;
                    int failedUpdates = _numberOfInstallUpdates - DownloadedUpdates.Count;

                    if (failedUpdates == 1)
                    {
                        App.LoadResource<string>("localOneDownloadedUpdatesReadyWithFailures");
                        WarningMessage = App.LoadResource<string>("localOneDownloadedUpdatesReadyWithFailuresNote");
                    }
                    else
                    {
                        string.Format(App.LoadResource<string>("localNumDownloadedUpdatesReadyWithFailures"), failedUpdates);

                        // In case a download failure happened for a dependency update that is required for the selected updates to be installed.
                        if (hasFailedDependency)
                            WarningMessage = string.Format(App.LoadResource<string>("localNumDownloadedDependencyUpdatesReadyWithFailuresNote"), failedUpdates);
                        else
                            WarningMessage = string.Format(App.LoadResource<string>("localNumDownloadedUpdatesReadyWithFailuresNote"), failedUpdates);
                    }
                }
            }
            else
            {
                State = GUIUpdateProcessState.Maintenance_Update_Ready;
            }

            Activity = ActivityState.NONE;
        }

        protected void InstallUpdatesFinished(FinishStatus status, Torritix.Obviria.Update.ExtendedApplicableUpdatesData extendedApplicableUpdatesData = null)
        {
            _logger.Info("Finished installing the updates with status" + status.ToString());
            IsUpdateOperationInProgress = false;

            this.ProgressTextSpinnerIsVisible = false;
            this.PeripheralConnectionMessage = string.Empty;
            var cancellationMsg = string.Empty;

            switch (status)
            {
                case FinishStatus.SUCCESS:
                    if (_isRestartRequired)
                    {
                        State = GUIUpdateProcessState.Maintenance_Update_RestartRequired;
                        if (_isBitLockerResumptionNeedRestart)
                            WarningMessage = App.LoadResource<string>("bitLockerSuspendedNeedRestartWarningMessage");
                    }
                    else if (_isIncorrectBIOSPassword)
                    {
                        State = GUIUpdateProcessState.Maintenance_Complete;
                        WarningMessage = App.LoadResource<string>("biosInstallErrorIncorrectPasswordWarningMessage");
                    }
                    else if (_missingBIOSPassword)
                    {
                        State = GUIUpdateProcessState.Maintenance_Complete;
                        WarningMessage = App.LoadResource<string>("biosInstallErrorMissingPasswordWarningMessage");
                    }
                    else
                    {
                        if (extendedApplicableUpdatesData != null && extendedApplicableUpdatesData.TestAnyAuxiliaryFlags(Torritix.Obviria.Update.ExtendedApplicableUpdatesData.AuxiliaryScanCodes.FailedNetworkConnection))
                        {
                            State = GUIUpdateProcessState.Maintenance_Update_Error;
                            _supressEventHandlerStateChanges = true;
                            WarningMessage = App.LoadResource<string>("localNetworkConnectionErrorMessage");
                            break;
                        }
                        State = GUIUpdateProcessState.Maintenance_Complete;
                    }
                    _supressEventHandlerStateChanges = true;
                    UpdateResult = new Torritix.RALTARIO.ViewModels.Extensions.UpdateResult(this._numberOfInstallUpdates, this._numberOfInstallSuccessful, this._numberOfInstallFailed, this._isRestartRequired, this._numberOfReAttemptUpdates);

                    break;
                case FinishStatus.ERROR:
                    State = GUIUpdateProcessState.Maintenance_Update_Error;
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = App.LoadResource<string>("localInstallUpdatesErrorWarningMessage");
                    break;
                case FinishStatus.ACCESSDENIED:
                    State = GUIUpdateProcessState.StartOver;
                    {
                        string message = App.LoadResource<string>("localAccessDeniedContactAdminError");
                        string heading = App.LoadResource<string>("localAccessDeniedError");
                        _uiDispatcher.Invoke(new Action(() =>
                                 {
                                    Torritix_MessageBox.Show(heading, message, System.Windows.MessageBoxButton.OK,
                                                                System.Windows.MessageBoxImage.Error,
                                                                System.Windows.MessageBoxResult.None, false);
                                }));
                        break;
                    }
                case FinishStatus.WARNING:
                    State = GUIUpdateProcessState.Maintenance_Update_Error;
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = App.LoadResource<string>("localNetworkConnectionErrorMessage");
                    break;
                case FinishStatus.CANCELLED:
                    _cancelInProgress = false;
                    cancellationMsg = App.LoadResource<string>("localInstallationCancelled");

                    if (Activity == ActivityState.DOWNLOADING_UPDATES || 
                        Activity == ActivityState.INSTALLER_DOWNLOADED ||
                        Activity == ActivityState.INSTALLER_DOWNLOADED_AUTO_DOWNLOAD)
                    {
                        if (_isApplyUpdatesOperationInProgress)
                        {
                            _logger.Info("Install operation was canceled. Launching back into 'Welcome' screen rather than 'Selected Updates' screen.");
                            State = GUIUpdateProcessState.StartOver;
                        }
                        else
                        {
                            RefreshUpdateItems(_dockIsChecked);
                            State = GUIUpdateProcessState.Maintenance_SelectUpdates;
                        }
                    }
                    else if (Activity == ActivityState.INSTALLING_UPDATES)
                    {
                        if (_isRestartRequired)
                        {
                            State = GUIUpdateProcessState.Maintenance_Update_RestartRequired;
                            if (_isBitLockerResumptionNeedRestart)
                                WarningMessage = App.LoadResource<string>("bitLockerSuspendedNeedRestartWarningMessage");
                        }
                        else if (_isIncorrectBIOSPassword)
                        {
                            State = GUIUpdateProcessState.Maintenance_Complete;
                            WarningMessage = App.LoadResource<string>("biosInstallErrorIncorrectPasswordWarningMessage");
                        }
                        else
                        {
                            State = GUIUpdateProcessState.Maintenance_Complete;
                        }
                        _supressEventHandlerStateChanges = true;
                        UpdateResult = new Torritix.RALTARIO.ViewModels.Extensions.UpdateResult(this._numberOfInstallUpdates, this._numberOfInstallSuccessful, this._numberOfInstallFailed, this._isRestartRequired, this._numberOfReAttemptUpdates);
                        if (IsShowCancelWarning)
                        {
                            WarningMessage = cancellationMsg;
                        }
                        else
                        {
                            WarningMessage = string.Empty;
                        }
                    }
                    break;
            }
            if (_isRestartRequired && AutoRestart)
            {
                SetSystemForAutoRestart();
            }

            if (_hasPendingSelfUpdate)
            {
                _isTickmarkVisible = false;
                if (_numberOfInstallUpdates > 1)
                {
                    SelfUpdatePendingWarningMessage = App.LoadResource<string>("localPendingSelfUpdateWithOtherUpdatesWarning");
                    UpdateResult?.IsTickMarkNeeded(_isTickmarkVisible);
                }
                else
                {
                    SelfUpdatePendingWarningMessage = App.LoadResource<string>("localPendingSelfUpdateWithNoOtherUpdatesWarning");
                    UpdateResult?.IsTickMarkNeeded(_isTickmarkVisible);
                }
            }
            Activity = ActivityState.NONE;
            _isApplyUpdatesOperationInProgress = false;
        }

        #region Multiple Selection Functions

        private void DoSelectAllOptionalUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.OPTIONAL);
        }

        private void DoSelectAllRecommendedUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.RECOMMENDED);
        }

        private void DoSelectAllCriticalUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.CRITICAL);
        }

        private void DoSelectAllSecurityUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.SECURITY);
        }

        private void SetUpdates(bool newValue, bool configOnly, ComponentUrgencyType componentUrgency)
        {
            List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> urgencyList = GetUpdates(AvailableUpdates, componentUrgency);
            _isMultipleSelectionInProgress = true;

            foreach (var item in urgencyList.Where((swb) => !swb.IsUpdateEnabled))
            {
                item.IsUpdateEnabled = true;
            }

            urgencyList.ForEach(update => update.IsSelected = newValue);
            _isMultipleSelectionInProgress = false;
            RefreshUpdateItems(_dockIsChecked);
        }

        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> GetUpdates(List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> updates, ComponentUrgencyType componentUrgency)
        {
            return updates.FindAll(update => (update.Info.Urgency == componentUrgency));
        }

        #endregion

        #region Restart

        private void SystemRestartCountDown(object state = null)
        {
            try
            {
                if (DateTime.Now > _restartAfterTime)
                {
                    DoSystemRestart();
                }
                else
                {
                    TimeSpan restartTimeGap = _restartAfterTime - DateTime.Now;
                    if (restartTimeGap.Minutes == 0)
                    {
                        AutoRestartMessage = App.LoadResource<string>("localAutomaticRebootFewSec");
                    }
                    else
                    {
                        AutoRestartMessage = string.Format(App.LoadResource<string>("localNumAutomaticRebootMinutes"), restartTimeGap.Minutes);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred", ex);
                App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.Critical, false);
            }
        }

        private void DoSystemRestart()
        {
            try
            {
                if (Reboot())
                {
                    _uiDispatcher.Invoke(() => App.Current.Shutdown((int)ReturnCodes.SUCCESS));
                }
                else
                {
                    _systemRestartFailed = true;
                    AutoRestartMessage = string.Empty;
                    WarningMessage = App.LoadResource<string>("localRebootError");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        private bool Reboot()
        {
            bool rebootResult = false;
            var serviceHandler = new Torritix.App.Core.ServiceAccessor.ServiceHandler<Torritix.Obviria.WindowsManagement.IWin32_OperatingSystem>(Torritix.Obviria.ServiceShell.Core.ServiceFactoryPool.Get("WindowsManagement.Principal"));
            serviceHandler.ExecuteCommand((Torritix.Obviria.WindowsManagement.IWin32_OperatingSystem T) =>
            {
                try
                {
                    T.Reboot();
                    rebootResult = true;
                }
                catch (Exception ex)
                {
                    _logger.Error("Error Occurred.", ex);
                    rebootResult = false;
                }
            }, 3);
            return rebootResult;
        }

        #endregion

        private bool CanCheckForUpdates()
        {
            return (!IsUpdateOperationInProgress);
        }

        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> GetSelected(List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> updates)
        {
            List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> selected = new List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel>();
            if (updates != null && updates.Count > 0)
            {
                selected = updates.FindAll((update) =>
                {
                    return (update.IsSelected == true);
                });
            }
            return selected;
        }

        private List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> GetDockUpdates(List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> updates)
        {
            List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> selected = new List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel>();
            if (updates != null && updates.Count > 0)
            {
                selected = updates.FindAll((update) =>
                {
                    return (update.Info.IsDockUpdate == true);
                });
            }
            return selected;
        }

        private void StartOver()
        {
            try
            {
                _cancelInProgress = false;

                if (State == GUIUpdateProcessState.AdvancedDriverRestore_ChangeDefaultPath)
                {
                    AutoRestart = false;
                    State = GUIUpdateProcessState.StartOver;
                }

                _supressEventHandlerStateChanges = false;
                ProgressText = string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void DoCheckForUpdates()
        {
            try
            {
                if (IsRequiredRestartPending())
                    return;

                if (!_isGetApplicableUpdatesOperationInProgress && BlockOnOperationInProgress())
                    return;

                if (!App.Current.ViewModelLocator.FilterSettingsViewModel.ValidateFiltersApplied())
                {
                    WarningMessage = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localUpdateFilterMandatoryFieldDesc", (System.Windows.Application)App.Current);
                    return;
                }

                AutoRestart = false;
                LockAutoRestartOption = false;
                IsUpdateOperationInProgress = true;
                App.IsRunningUnattended = false;
                _logger.Info("Check for latest updates");
                LogBitLockerStatus();
                CheckForUpdatesStart();
                _supressEventHandlerStateChanges = false;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void CheckForUpdatesStart()
        {
            try
            {
                _logger.Info("Checking for latest updates");
                RetryLastCommand = CheckForUpdatesCommand;               
                _cancelInProgress = false;
                WarningMessage = string.Empty;
                App.LoadResource<string>("localCheckingForUpdates");
                PostCheckForUpdatesStart();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void UpdateComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                _logger.Info("UpdateComponent PropertyChanged: " + e.PropertyName);
                if (e.PropertyName == "IsSelected" && !_isMultipleSelectionInProgress)
                {
                    _selectedReleaseID = ((UpdateComponentViewModel)sender).Info.ReleaseID;
                    HandleUpdateDependencyConstraints(((UpdateComponentViewModel)sender).Info);
                    RefreshUpdateItems(_dockIsChecked);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void HandleUpdateDependencyConstraints(Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo componentInfo)
        {
            // update constraints
            try
            {
                _isMultipleSelectionInProgress = true;
                //check if the update being selected/unselected is selected or not
                bool selected = AvailableUpdates.Where((item) => item.Info.SoftwareComponent.Identifier == componentInfo.SoftwareComponent.Identifier).Any(update => update.IsSelected);
                //Get dependent badged (RequiredBy) updates for a given update.
                if (componentInfo.Dependency.RequiredBy?.Any() == true)
                {
                    UpdateRequiredByList(componentInfo.Dependency.RequiredBy, selected);
                }
                //Get Secondary Updates for a given update
                if (componentInfo.Dependency.Requires?.Any() == true)
                {
                    if (selected)
                        UpdateRequiresList(componentInfo.Dependency.Requires);
                }
            }
            finally
            {
                _isMultipleSelectionInProgress = false;
            }
        }

        private void UpdateRequiresList(List<Guid> requiresList)
        {
            foreach (Guid requires in requiresList)
            {
                foreach (UpdateComponentViewModel updateComponentViewModel in AvailableUpdates)
                {
                    if (Guid.Parse(updateComponentViewModel.Info.SoftwareComponent.Identifier) == requires)
                    {
                        updateComponentViewModel.IsSelected = true;
                        if (updateComponentViewModel.Info.Dependency.Requires?.Any() == true)
                        {
                            UpdateRequiresList(updateComponentViewModel.Info.Dependency.Requires);
                        }
                        break;
                    }
                }
            }
        }

        private void UpdateRequiredByList(List<Guid> requiredByList, bool checkedStatus)
        {
            foreach (Guid requiredBy in requiredByList)
            {
                foreach (UpdateComponentViewModel updateComponentViewModel in AvailableUpdates)
                {
                    if (Guid.Parse(updateComponentViewModel.Info.SoftwareComponent.Identifier) == requiredBy)
                    {
                        updateComponentViewModel.IsUpdateEnabled = checkedStatus;
                        updateComponentViewModel.IsSelected = false;
                        if (updateComponentViewModel.Info.Dependency.RequiredBy?.Any() == true)
                        {
                            UpdateRequiredByList(updateComponentViewModel.Info.Dependency.RequiredBy, checkedStatus);
                        }
                        break;
                    }
                }
            }
        }

        private void DoExit()
        {
            App.Current.Shutdown(0);
        }

        private async void CancelMaintenanceOperation()
        {
            _cancelInProgress = true;

            var serviceHandler = new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo);
            await serviceHandler.ExecuteClientTask((Torritix.Obviria.UpdateClient.UpdateClient T) => { T.CancelCurrentOperation(); }, false);
        }

        protected void DoCancelMaintenanceOperation()
        {
            if (_cancelInProgress) return;

            try
            {
                App.IsRunningUnattended = false;

                _liveUpdate = new Torritix.RALTARIO.ViewModels.Extensions.InventoryComponentUpdate(_completedCallback, _fatalErrorCallback);

                WarningMessage = string.Empty;
                AuxilaryScanMessages = string.Empty;
                PrerequisiteMessage = string.Empty;
                PowerAdapterMessage = string.Empty;
                DockSelectedMessage = string.Empty;
                PeripheralConnectionMessage = string.Empty;
                SelfUpdateFoundInfoMessage = string.Empty;
                ProgressText = App.LoadResource<string>("localCancelling");
                ProgressIsIndeterminate = true;
                _cancelInProgress = true;
            }
            catch (Exception ex)
            {
                _logger.Info("Exception Occurred.", ex);
            }
        }

        private bool CanCancelMaintenanceOperation() { return !_cancelInProgress; }

        protected void CancelMaintenanceOperation_Callback()
        {
            try
            {
                _logger.Info("CancelMaintenanceOperation_Callback");

                switch (Activity)
                {
                    case ActivityState.UPDATE_INVENTORYCOLLECTOR:
                    case ActivityState.SCANNING:
                    case ActivityState.DETERMINING:
                        CheckForUpdatesFinish(FinishStatus.CANCELLED);
                        break;

                    case ActivityState.INSTALLING_UPDATES:
                    case ActivityState.DOWNLOADING_UPDATES:
                    case ActivityState.INSTALLER_DOWNLOADED:
                    case ActivityState.INSTALLER_DOWNLOADED_AUTO_DOWNLOAD:
                        InstallUpdatesFinished(FinishStatus.CANCELLED);
                        break;
                    default:
                        // Cancellation is not supported for other actions
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Info("Exception Occurred.", ex);
            }
        }

        #region Advanced Driver Restore

        public ICommand AdvancedDriverRestoreCommand
        {
            get
            {
                if (_advancedDriverRestoreCommand == null)
                    _advancedDriverRestoreCommand = new DelegateCommand(new Action(DoAdvancedDriverRestore), null, false);

                return _advancedDriverRestoreCommand;
            }
        }

        public ICommand CancelRestoreCommand
        {
            get
            {
                if (_cancelRestoreCommand == null)
                    _cancelRestoreCommand = new DelegateCommand(new Action(CancelRestoreOperation), new Func<bool>(CanCancelRestoreOperation), false);

                return _cancelRestoreCommand;
            }
        }

        private void CancelRestoreOperation()
        {
            var serviceHandler = new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo);
            serviceHandler.ExecuteClient<Torritix.Obviria.UpdateClient.UpdateClient>((Torritix.Obviria.UpdateClient.UpdateClient T) => { T.CancelCurrentOperation(); }, false);
        }

        protected void DoCancelRestoreOperation()
        {
            _logger.Info("Canceling the Restore Operation");
            App.IsRunningUnattended = false;
            WarningMessage = string.Empty;
            string leftStatusMessage = App.LoadResource<string>("localCancelling");
            ProgressText = leftStatusMessage;
            ProgressIsIndeterminate = true;
            _cancelInProgress = true;

            try
            {
                RestoreFinished(FinishStatus.CANCELLED);
                LockAutoRestartOption = false;
            }
            catch (Exception ex)
            {
                ex.Data.Add("ActivitytState", Activity.ToString());
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void DoAdvancedDriverRestore()
        {
            PostDoAdvancedDriverRestore();
        }

        protected void RestoreCheckICUpdate()
        {
            try
            {
                UpdateInventoryCollector(RestoreCheckICUpdate_Complete, RestoreCheckICUpdate_Failed);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        protected void RestoreCheckICUpdate_Complete(Torritix.RALTARIO.ViewModels.Extensions.InternalUpdateResults result)
        {
            PostRestoreCheckICUpdate();
        }

        private void RestoreCheckICUpdate_Failed(Exception exception)
        {
            if (this.Activity != ActivityState.UPDATE_INVENTORYCOLLECTOR)
            {
                return;
            }
            this.PostActionFailures();
        }

        private void RestoreScanSystem_Progress(Torritix.RALTARIO.ViewModels.Extensions.ScanProgress result)
        {
            float progress = (float)result.CompletedInvComponents / result.TotalInvComponents * 100;
            ProgressValue = progress;

            if (!_cancelInProgress)
            {
                ProgressIsIndeterminate = false;
            }
            _logger.Info("Scan System Progress: " + progress.ToString());
        }

        private void RestoreDetermineDriverCab_Complete(DetermineSystemDriverLibraryResult result, Torritix.RALTARIO.ViewModels.Extensions.DriverPackage package)
        {
            _drivercabPackage = package;
            _drivercabRetrieveResult = result;
            switch (result)
            {
                case DetermineSystemDriverLibraryResult.Success:
                    RestoreDownloadDriverCab(false);
                    break;
                case DetermineSystemDriverLibraryResult.NoOsFound:
                case DetermineSystemDriverLibraryResult.NoSystemFound:
                case DetermineSystemDriverLibraryResult.NotInCatalog:
                    PostOsNotFound();
                    break;
                default:
                    RestoreDetermineDriverCab_Failed(new ArgumentException("Unknown driver cab retrieve result"));
                    break;
            }
        }

        private void RestoreDetermineDriverCab_Failed(Exception ex)
        {
            if (Activity != ActivityState.DOWNLOADING_DRIVERSCAB)
            {
                return;
            }
            PostActionFailures();
        }

        protected void RestoreDownloadDriverCab(bool isRetry)
        {
            _logger.Info("Restoring the download for driver cab");

            ProgressMinimum = 0.00;
            ProgressMaximum = 100.00;
            ProgressValue = 0.00;

            ProgressIsIndeterminate = false;
            Activity = ActivityState.DOWNLOADING_UPDATES;
            State = GUIUpdateProcessState.AdvancedDriverRestore_DownloadingDriverCab;
            _numberOfInstallUpdates = 1;
            _numberOfInstallProgress = 1;
            ProgressText = App.LoadResource<string>("localStartingDownload");

            try
            {
                if (isRetry)
                {
                    DownloadDriverLibraryRetry(
                        RestoreDownloadDriverCab_Complete,
                        RestoreDownloadDriverCab_Progress,
                        RestoreDownloadDriverCab_Failed);
                }
                else
                {
                    if (Settings.AdvancedDriverRestore.CabPath.ToString().ToUpper().Equals("$TORRITIX$".ToUpper()))
                    {
                        DownloadDriverLibrary(_drivercabPackage, RestoreDownloadDriverCab_Complete, RestoreDownloadDriverCab_Progress, RestoreDownloadDriverCab_Failed);
                    }
                    else
                    {
                        _drivercabPackage = _drivercabPackage ?? new Torritix.RALTARIO.ViewModels.Extensions.DriverPackage();
                        _drivercabPackage.Path = Settings.AdvancedDriverRestore.CabPath.ToString();
                        DownloadDriverLibrary(_drivercabPackage, RestoreDownloadDriverCab_Complete, RestoreDownloadDriverCab_Progress, RestoreDownloadDriverCab_Failed);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                RestoreDownloadDriverCab_Failed(ex);
            }
        }

        protected void RestoreDownloadDriverCab_Progress(Torritix.GUI.Core.Extensions.DownloadProgress progress)
        {
            if (Activity != ActivityState.DOWNLOADING_UPDATES)
            {
                return;
            }
            double progressPct = ((double)progress.DownloadedBytes / progress.TotalBytes) * 100;
            string progressString = string.Format("Download Status: {0} of {1} ({2:F2}% complete overall)", progress.CurrentDownloads, progress.TotalDownloads, progressPct);
            _logger.Info(progressString);
            if (!Double.IsNaN(progressPct))
            {
                ProgressValue = progressPct;
                string format = App.LoadResource<string>("localDownloadBytesTransferredFormat");
                ProgressText = string.Format(format,
                    _bytes.Convert(progress.DownloadedBytes.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture),
                    _bytes.Convert(progress.TotalBytes.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture));
            }
        }

        private void RestoreDownloadDriverCab_Failed(Exception exception)
        {
            _logger.Info("Restore Download Driver Cab Failed");
            if (Activity != ActivityState.DOWNLOADING_UPDATES)
            {
                return;
            }
            PostActionFailures();
        }

        private void RestoreScanSystem_Failed(Exception exception)
        {
            _logger.Info("Restore Scan System Failed");
            if (Activity != ActivityState.SCANNING)
            {
                return;
            }
            PostActionFailures();
        }

        #endregion

        protected virtual void VerifyDriverLibrary(string path, ValidateDriverLibraryComplete completeCallback, FatalError errorCallback) { }
        protected virtual void PostRestoreCheckICUpdate_Complete() { }
        protected virtual void PostRestoreScanSystem_Complete() { }
        protected virtual void PostRestoreDownloadDriverCabComplete(string localFilePath) { }
        protected virtual void PostRestoreValidateCabComplete(string path) { }
        protected virtual void DriverLibraryExtract(string path, DriverLibraryExtractComplete completeCallback, FatalError errorCallback) { }
        protected virtual void PostRestoreExtractDriverCabComplete(List<Torritix.RALTARIO.ViewModels.Extensions.ReleaseDriverInfo> drivers) { }
        protected virtual void InstallInfDrivers(InstallInfDriversComplete completeCallback, FatalError errorCallback, InstallInfDriversProgress progressCallback, InfDriverInstallComplete driverCompleteCallback, InfDriverStateChange driverStateChangeCallback, List<Torritix.RALTARIO.ViewModels.Extensions.ReleaseDriverInfo> drivers) { }
        protected virtual void PostRestoreApplyDriversComplete() { }

        #region scan system
        protected void RestoreScanSystem()
        {
            _logger.Info("ScanSystem Start");

            if (IsScanSystemRequired)
            {
                // perform new sys-scan
                _logger.Info("New System Scan Required");
                string leftStatus = App.LoadResource<string>("localScanningSystem");

                ProgressIsIndeterminate = true;
                ProgressMinimum = 0.00;
                ProgressMaximum = 100.00;
                ProgressValue = 0.00;
                ProgressText = leftStatus;
                Activity = ActivityState.SCANNING;
                State = GUIUpdateProcessState.AdvancedDriverRestore_ScanningSystem;

                try
                {
                    ScanSystem(RestoreScanSystem_Complete, RestoreScanSystem_Progress, RestoreScanSystem_Failed);
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception Occurred.", ex);
                    RestoreScanSystem_Failed(ex);
                }
            }
            else
            {
                _logger.Info("System Scan Skipped");
                RestorePostScan(false);
            }
        }
        #endregion

        private void DoRetryRestoreDownload()
        {
            _logger.Info("DoRetryRestoreDownload");
            _cancelInProgress = false;
            WarningMessage = string.Empty;
            PostDoRetryRestoreDownload();
        }

        private void RestoreScanSystem_Complete(Torritix.RALTARIO.ViewModels.Extensions.ScanResults result)
        {
            _logger.Info("ScanSystem_Complete Start");
            if (Activity == ActivityState.SCANNING)
            {
                ScanExitStates e = result.ExitState;
                ProgressValue = 100.00;
                if (e == ScanExitStates.Cancelled || e == ScanExitStates.FatalError)
                {
                    RestoreScanSystem_Failed(new ApplicationException("Scan process failed"));
                    return;
                }
                PostRestoreScanSystem_Complete();
            }
        }

        protected void RestorePostScan(bool scanPerformed)
        {
            var mainVM = App.Current.ViewModelLocator.MainViewModel as Torritix.RALTARIO.ViewModels.Interface.IMainViewModel;
            _logger.Info("RestorePostScan Start");

            if (scanPerformed)
                mainVM.SystemInventoryChanged(this);

            if (Settings.AdvancedDriverRestore.CabPath.ToString().Equals("$TORRITIX$", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    _logger.Info("Need to determine driver cab file to download");
                    string determineDCabMessage = App.LoadResource<string>("localLocateDriverLibrary");
                    ProgressText = determineDCabMessage;
                    ProgressIsIndeterminate = true;
                    Activity = ActivityState.DOWNLOADING_DRIVERSCAB;
                    State = GUIUpdateProcessState.AdvancedDriverRestore_LocatingDriverCab;
                    DetermineSystemDriverLibrary(RestoreDetermineDriverCab_Complete, RestoreDetermineDriverCab_Failed);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error Occurred.", ex);
                    RestoreDetermineDriverCab_Failed(ex);
                }
            }
            else
            {
                _logger.Info("Download user specified cab file");
                RestoreDownloadDriverCab(false);
            }
        }

        private void RestoreDownloadDriverCab_Complete(Torritix.GUI.Core.Extensions.DownloadStatus status, string localFilePath)
        {
            _logger.Info("DownloadUpdates_Complete");
            if (Activity != ActivityState.DOWNLOADING_UPDATES)
            {
                return;
            }
            if (status.Status == DownloadStatusValue.Success)
            {
                PostRestoreDownloadDriverCabComplete(localFilePath);
            }
            else
            {
                this.RetryLastCommand = this.RetryDownloadLibraryCommand;
                State = GUIUpdateProcessState.AdvancedDriverRestore_DownloadError;
                WarningMessage = App.LoadResource<string>("localDownloadDriverLibraryFailure");
                Activity = ActivityState.NONE;
            }
        }

        protected void RestoreValidateCab(string path)
        {
            _logger.Info("RestoreValidateCab Start");
            ProgressIsIndeterminate = true;
            Activity = ActivityState.VALIDATING_DRIVERSCAB;
            State = GUIUpdateProcessState.AdvancedDriverRestore_ValidatingDriverCab;
            try
            {
                VerifyDriverLibrary(path, RestoreValidateCab_Complete, RestoreValidateCab_Failed);
            }
            catch (Exception e)
            {
                _logger.Error("Exception Occurred.", e);
                RestoreValidateCab_Failed(e);
            }
        }

        private void RestoreValidateCab_Complete(VerifyDriverLibraryResult result, string path)
        {
            _drivercabVerifyResult = result;

            switch (result)
            {
                case VerifyDriverLibraryResult.Success:
                    PostRestoreValidateCabComplete(path);
                    break;
                case VerifyDriverLibraryResult.ModelNotSupported:
                case VerifyDriverLibraryResult.UnsupportedVersion:
                case VerifyDriverLibraryResult.ErrorVerifyingBB:
                    Task.Factory.StartNew(() => RestoreFinished(FinishStatus.CANCELLEDAFTERINSTALL));
                    break;
                default:
                    RestoreValidateCab_Failed(new ArgumentException("Unknown driver library validation result"));
                    break;
            }
        }

        protected void RestoreExtractDriverCab(string path)
        {
            _logger.Info("RestoreExtractDriverCab Start");
            ProgressIsIndeterminate = true;
            ProgressText = string.Empty;
            Activity = ActivityState.EXTRACTING_DRIVERSCAB;
            State = GUIUpdateProcessState.AdvancedDriverRestore_ExtractingDriverCab;
            try
            {
                DriverLibraryExtract(path, RestoreExtractDriverCab_Complete, RestoreExtractDriverCab_Failed);
            }
            catch (Exception e)
            {
                RestoreExtractDriverCab_Failed(e);
            }
        }

        private void RestoreExtractDriverCab_Complete(List<Torritix.RALTARIO.ViewModels.Extensions.ReleaseDriverInfo> drivers, DateTime libraryCreateDate)
        {
            if (drivers != null && drivers.Count > 0)
            {
                PostRestoreExtractDriverCabComplete(drivers);
                DriverLibraryCreationDate = libraryCreateDate;
            }
            else
            {
                RestoreExtractDriverCab_Failed(
                   new System.Exception("No valid driver path information found in the driver library"));
            }
        }

        protected void RestoreApplyDrivers(List<Torritix.RALTARIO.ViewModels.Extensions.ReleaseDriverInfo> drivers)
        {
            _logger.Info("RestoreApplyDrivers Start");
            _availableDrivers = drivers;
            Activity = ActivityState.INSTALLING_UPDATES;
            ProgressMinimum = 0.00;
            ProgressValue = 0.00;
            ProgressMaximum = drivers.Count;
            State = GUIUpdateProcessState.AdvancedDriverRestore_Processing;
            try
            {
                _numberOfInstallUpdates = drivers.Count;
                _numberOfInstallProgress = 1;
                _numberOfInstallSuccessful = 0;
                _numberOfInstallFailed = 0;
                string leftStatus = App.LoadResource<string>("localPreparingForInstall");
                InstallingStatus = leftStatus;
                InstallInfDrivers(RestoreApplyDrivers_Completed, RestoreApplyDrivers_Failed, RestoreApplyDrivers_Progress, RestoreApplyDrivers_DriverCompleted,
                                 RestoreApplyDrivers_DriverStateChange, drivers);
            }
            catch (Exception e)
            {
                RestoreApplyDrivers_Failed(e);
            }
        }

        private void RestoreApplyDrivers_Completed(List<Torritix.RALTARIO.ViewModels.Extensions.DriverInformation> drivers)
        {
            if (Activity != ActivityState.INSTALLING_UPDATES)
                return;
            _logger.Info("RestoreApplyDrivers_Completed");
            PostRestoreApplyDriversComplete();
        }

        private void RestoreApplyDrivers_Progress(InfDriversInstallProgress progress)
        {
            if (Activity != ActivityState.INSTALLING_UPDATES)
            {
                return;
            }
            switch (progress)
            {
                case InfDriversInstallProgress.BackupStarted:
                    string restoreString = App.LoadResource<string>("localCreatingRestorePoint");
                    ProgressText = restoreString;
                    ProgressIsIndeterminate = true;
                    break;

                case InfDriversInstallProgress.InstallStarted:
                    string installingString = App.LoadResource<string>("localInstallingDrivers");
                    InstallingStatus = string.Format(installingString, _numberOfInstallProgress, _numberOfInstallUpdates);
                    ProgressText = string.Empty;
                    ProgressIsIndeterminate = false;
                    break;
            }
        }

        private void RestoreApplyDrivers_DriverCompleted(Torritix.RALTARIO.ViewModels.Extensions.DriverInformation driver)
        {
            if (Activity != ActivityState.INSTALLING_UPDATES)
            {
                return;
            }
            _logger.Info(string.Format("Apply Progress {0} of {1}, Status: {2} ({3} {4})",
                _numberOfInstallProgress,
                _numberOfInstallUpdates,
                driver.State,
                driver.ReleaseID,
                driver.Name));

            _numberOfInstallProgress++;
            ProgressValue = ProgressValue + 1.0;

            if (_numberOfInstallProgress <= _numberOfInstallUpdates)
            {
                string installingString = App.LoadResource<string>("localInstallingDrivers");
                InstallingStatus = string.Format(installingString, _numberOfInstallProgress, _numberOfInstallUpdates);
            }
        }

        private void RestoreApplyDrivers_DriverStateChange(Torritix.RALTARIO.ViewModels.Extensions.DriverInformation driver)
        {
            if (Activity != ActivityState.INSTALLING_UPDATES)
            {
                return;
            }
            _logger.Info(string.Format("Apply {0} of {1}, Status: {2}",
                _numberOfInstallProgress,
                _numberOfInstallUpdates,
                driver.State));
            if (driver.State == DriverUpdateState.Pending)
            {
                ProgressText = driver.Name;
                if (_numberOfInstallUpdates < 19)
                {
                    ProgressValue = ProgressValue + 0.11;
                }
                else
                {
                    ProgressValue = ProgressValue + 0.21;
                }
            }
            else if (driver.State == DriverUpdateState.Complete ||
                driver.State == DriverUpdateState.Reboot ||
                driver.State == DriverUpdateState.BIOSRebootPending)
            {
                if (driver.State == DriverUpdateState.Reboot)
                    _isRestartRequired = true;
                _numberOfInstallSuccessful++;
            }
            else
            {
                if (driver.State != DriverUpdateState.Pending)
                {
                    _numberOfInstallFailed++;
                }
            }
        }

        private void RestoreExtractDriverCab_Failed(Exception exception)
        {
            if (Activity != ActivityState.EXTRACTING_DRIVERSCAB)
            {
                return;
            }
            Task.Factory.StartNew(() => RestoreFinished(FinishStatus.ERROR));
        }

        private void RestoreApplyDrivers_Failed(Exception exception)
        {
            if (Activity != ActivityState.INSTALLING_UPDATES)
            {
                return;
            }
            Task.Factory.StartNew(() => RestoreFinished(FinishStatus.ERROR));
        }

        private void RestoreValidateCab_Failed(Exception exception)
        {
            _logger.Info("Restore Validation Cab Failed");
            if (Activity != ActivityState.VALIDATING_DRIVERSCAB)
            {
                return;
            }
            Task.Factory.StartNew(() => RestoreFinished(FinishStatus.ERROR));
        }

        /// <summary>
        /// Completes an advanced driver restore operation.
        /// </summary>
        /// <param name="status">The final status of the restore operation.</param>
        protected void RestoreFinished(FinishStatus status)
        {
            _logger.Info("RestoreFinished");
            IsUpdateOperationInProgress = false;

            switch (status)
            {
                case FinishStatus.SUCCESS:
                    if (_isRestartRequired)
                    {
                        State = GUIUpdateProcessState.AdvancedDriverRestore_Complete_RestartRequired;
                    }
                    else
                    {
                        State = GUIUpdateProcessState.AdvancedDriverRestore_Complete_NoRestartRequired;
                    }
                    _supressEventHandlerStateChanges = true;
                    UpdateResult = new Torritix.RALTARIO.ViewModels.Extensions.UpdateResult(this._numberOfInstallUpdates, this._numberOfInstallSuccessful, this._numberOfInstallFailed, this._isRestartRequired, 0);
                    if (_numberOfInstallSuccessful > 0)
                    {
                        Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = (ConfigValue<bool>)false;
                        _logger.Info("ADR feature has been disabled.");
                    }
                    break;
                case FinishStatus.CANCELLED:
                    _cancelInProgress = false;
                    if (Activity == ActivityState.INSTALLING_UPDATES)
                    {
                        if (_isRestartRequired)
                        {
                            State = GUIUpdateProcessState.AdvancedDriverRestore_Complete_RestartRequired;
                        }
                        else
                        {
                            State = GUIUpdateProcessState.AdvancedDriverRestore_Complete_NoRestartRequired;
                        }
                        _supressEventHandlerStateChanges = true;
                        UpdateResult = new Torritix.RALTARIO.ViewModels.Extensions.UpdateResult(this._numberOfInstallUpdates, this._numberOfInstallSuccessful, this._numberOfInstallFailed, this._isRestartRequired, 0);
                        WarningMessage = App.LoadResource<string>("localInstallationCancelled");
                    }
                    else
                    {
                        State = GUIUpdateProcessState.StartOver;
                    }
                    break;
                case FinishStatus.ERROR:
                    State = GUIUpdateProcessState.AdvancedDriverRestore_Error;
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = App.LoadResource<string>("localRestoreErrorWarningMessage");
                    break;
                case FinishStatus.WARNING:
                    State = GUIUpdateProcessState.AdvancedDriverRestore_Error;
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = App.LoadResource<string>("localNetworkConnectionErrorMessage");
                    break;
                case FinishStatus.ACCESSDENIED:
                    State = GUIUpdateProcessState.StartOver;
                    {
                        string message = App.LoadResource<string>("localAccessDeniedContactAdminError");
                        string heading = App.LoadResource<string>("localAccessDeniedError");
                        _uiDispatcher.Invoke(new Action(() =>
                                 {
                                    Torritix_MessageBox.Show(heading, message, System.Windows.MessageBoxButton.OK,
                                                                System.Windows.MessageBoxImage.Error,
                                                                System.Windows.MessageBoxResult.None, false);
                                }));
                        break;
                    }
            }
            if (_isRestartRequired && AutoRestart)
            {
                SetSystemForAutoRestart();
            }
        }

        private bool CanCancelRestoreOperation() { return !_cancelInProgress; }

        private void MainViewModel_OnAdvancedDriverRestoreIsAvailableChanged(object sender, EventArgs arguments)
        {
            AdvancedDriverRestoreIsEnabled = (bool)Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;

            if (_isRestartRequired || _supressEventHandlerStateChanges)
            {
                return;
            }

            if (!_lastActivity.HasValue)
            {
                StartOver();
                return;
            }

            if (_lastActivity == ActivityState.DOWNLOADING_DRIVERSCAB ||
                _lastActivity == ActivityState.EXTRACTING_DRIVERSCAB ||
                _lastActivity == ActivityState.VALIDATING_DRIVERSCAB)
            {
                StartOver();
            }
        }

        public virtual List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> updateComponentList)
        {
            return new List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo>();
        }

        #region Power

        private bool GetPowerAdapterConnectionStatus()
        {
            bool isConnected = false;
            if (App.Current.Universal)
            {
                _logger.Info("Power status From UWP App");
                isConnected = GetPowerStatusUsingUWP_API();
            }
            else
            {
                _logger.Info("Power status From Classic App");
                isConnected = GetPowerStatusUsingWin32API();
            }
            return isConnected;
        }

        private bool GetPowerStatusUsingUWP_API()
        {
#if WINRT
            return Windows.System.Power.PowerSupplyStatus.Adequate == Windows.System.Power.PowerManager.PowerSupplyStatus;
#else
            return GetPowerStatusUsingWin32API();
#endif
        }

        private bool GetPowerStatusUsingWin32API()
        {
            return System.Windows.Forms.PowerLineStatus.Online == System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus;
        }

        private void PowerManager_PowerSupplyStatusChanged(object sender, object e)
        {
            UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;

            if (AvailableUpdates != null && State == GUIUpdateProcessState.Maintenance_Update_Installing)
            {
                var count = AvailableUpdates.Count((update) => update.RequiresPowerAdapter && update.IsSelected);

                if (count > 0 && !IsSystemPowerAdapterConnected)
                {
                    var serviceHandler = new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo);
                    serviceHandler.ExecuteClient<Torritix.Obviria.UpdateClient.UpdateClient>((Torritix.Obviria.UpdateClient.UpdateClient T) => { T.CancelCurrentOperation(); }, false);
                }
            }

            if (AvailableUpdates != null && State == GUIUpdateProcessState.Maintenance_SelectUpdates)
            {
                RefreshUpdateItems(_dockIsChecked);
            }
        }

        #endregion

        private void OnBitLockerStatusChanged()
        {
            bool isBLOpInProgress = IsBitLockerOperationInProgress;
            UpdateComponentViewModel.IsBitLockerOperationInProgress = isBLOpInProgress;
            bool isBLEnabled = IsBitLockerEnabled;
            UpdateComponentViewModel.IsBitLockerEnabled = isBLEnabled;

            if (AvailableUpdates != null)
            {
                if (State == GUIUpdateProcessState.Maintenance_Update_Downloading || State == GUIUpdateProcessState.Maintenance_Update_Installing)
                {
                    if (AvailableUpdates.Count((update) => update.AffectsBitLocker) > 0 && (isBLOpInProgress || isBLEnabled))
                    {
                        var serviceHandler = new Torritix.App.Core.ServiceAccessor.InstanceHandler(App.ApplicationInfo);
                        serviceHandler.ExecuteClient<Torritix.Obviria.UpdateClient.UpdateClient>((Torritix.Obviria.UpdateClient.UpdateClient T) => { T.CancelCurrentOperation(); }, false);
                    }
                }
            }

            if (AvailableUpdates != null)
            {
                RefreshUpdateItems(_dockIsChecked);
            }
        }

        public ICommand LaunchBitLockerSettingsCommand
        {
            get
            {
                if (_launchBitLockerSettingsCmd == null)
                    _launchBitLockerSettingsCmd = new DelegateCommand(new Action(DoLaunchBitLockerSettings), null, false);

                return _launchBitLockerSettingsCmd;
            }
        }

        /// <summary> Launch the BitLocker settings panel in Windows 10. </summary>
        private void DoLaunchBitLockerSettings()
        {
            try
            {
                Process.Start("control.exe", "/name Microsoft.BitLockerDriveEncryption");
            }
            catch (Exception ex)
            {
                ex.Data.Add("FileName", "control.exe");
                ex.Data.Add("Args", "/name Microsoft.BitLockerDriveEncryption");
                _logger.Error("Exception Occurred.", ex);
            }
        }

        public ICommand SystemRestartCommand
        {
            get
            {
                if (_restartCmd == null)
                    _restartCmd = new DelegateCommand(new Action(DoSystemRestart), new Func<bool>(CanSystemRestart), false);

                return _restartCmd;
            }
        }

        private bool CanSystemRestart()
        {
            return !_systemRestartFailed;
        }

        private void SetSystemForAutoRestart()
        {
            _logger.Info(string.Format("Reboot wait time is set to: {0}", 5));
            int rebootWaitTime = 5;
            _restartAfterTime = DateTime.Now.AddMinutes((double)rebootWaitTime);
            AutoRestartMessage = string.Format(App.LoadResource<string>("localNumAutomaticRebootMinutes"), rebootWaitTime);
            
            _timerRestartCountdown = new System.Threading.Timer(SystemRestartCountDown, null, 30000, 30000);
        }

        #region Filter Updates
        private void MainViewModel_OnDownloadFilterChanged(object sender, EventArgs e)
        {
            _logger.Debug("MainViewModel_OnDownloadFilterChanged");

            if (_isRestartRequired || _supressEventHandlerStateChanges)
            {
                return;
            }
            if (State == GUIUpdateProcessState.Maintenance_SelectUpdates ||
                State == GUIUpdateProcessState.Maintenance_ScanResult ||
                State == GUIUpdateProcessState.Maintenance_NoUpdatesAvailable)
            {
                CheckForUpdatesStart();
            }
        }
        #endregion

        public List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> GetFilteredComponents()
        {
            List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> updateReleaseList = new List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo>();
            try
            {
                List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> filteredUpdates = _serviceUpdate;

                // Filter By RecommendedLevel
                List<string> recommendedLevelSelected = new List<string>();
                if ((bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.CRITICAL.ToString());
                }
                if ((bool)Settings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.SECURITY.ToString());
                }
                if ((bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.OPTIONAL.ToString());
                }
                if ((bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.RECOMMENDED.ToString());
                }

                // Filter By Update Type
                List<string> updateTypeSelected = new List<string>();
                if ((bool)Settings.UpdateFilter.UpdateType.IsApplicationSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.APPLICATION.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsBiosSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.BIOS.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsDriverSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.DRIVER.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsFirmwareSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.FIRMWARE.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.EMBEDDED_FIRMWARE.ToString());
                    updateTypeSelected.Add(ComponentUpdateType.UNKNOWN.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsUtilitySelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.UTILITY.ToString());
                }

                // Filter By Device Category
                List<string> deviceSelected = new List<string>();
                List<string> deviceNotSelected = new List<string>();
                // AU
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsAudioSelected)
                {
                    deviceNotSelected.Add("AU");
                }
                else deviceSelected.Add("AU");

                // CS
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsChipsetSelected)
                {
                    deviceNotSelected.Add("CS");
                }
                else deviceSelected.Add("CS");

                // IN
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsInputSelected)
                {
                    deviceNotSelected.Add("IN");
                }
                else deviceSelected.Add("IN");

                // NI
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsNetworkSelected)
                {
                    deviceNotSelected.Add("NI");
                }
                else deviceSelected.Add("NI");

                // ST
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsStorageSelected)
                {
                    deviceNotSelected.Add("ST");
                }
                else deviceSelected.Add("ST");

                // VI
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsVideoSelected)
                {
                    deviceNotSelected.Add("VI");
                }
                else deviceSelected.Add("VI");

                if (filteredUpdates != null)
                {
                    updateReleaseList = filteredUpdates;

                    if (string.Compare(Settings.UpdateFilter.FilterApplicableMode.ToString(), FilterApplicableModes.APPLY_TO_ALL_UPDATES.ToString()) == 0)
                    {
                        updateReleaseList = updateReleaseList.AsParallel().Where(c => c.IsInventoryComponent == true).ToList();
                    }

                    updateReleaseList = updateReleaseList?.AsParallel().Where((c) => recommendedLevelSelected.Contains(c.Urgency.ToString(), StringComparer.OrdinalIgnoreCase)).ToList();
                    updateReleaseList = updateReleaseList?.AsParallel().Where((c) => updateTypeSelected.Contains(c.UpdateType.ToString(), StringComparer.OrdinalIgnoreCase)).ToList();

                    if ((bool)Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected)
                        updateReleaseList = updateReleaseList?.AsParallel().Where((c) => !deviceNotSelected.Contains(c.SoftwareComponent.Category.Value.ToString())).ToList();
                    else
                        updateReleaseList = updateReleaseList?.AsParallel().Where((c) => deviceSelected.Contains(c.SoftwareComponent.Category.Value.ToString())).ToList();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return updateReleaseList;
        }

        public virtual System.Linq.Expressions.Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria()
        {
            return null;
        }

        private void MainViewModel_OnCatalogLocationChanged(object sender, EventArgs e)
        {
            _logger.Debug("MainViewModel_OnCatalogLocationChanged");

            if (_isRestartRequired || _supressEventHandlerStateChanges)
            {
                return;
            }
            State = GUIUpdateProcessState.AdvancedDriverRestore_ChangeDefaultPath;
            AvailableUpdates = null;
            ClearDisplayedMessages();
            StartOver();
        }

        private void SetNoUpdateFoundRemoveFilter(ComponentUrgencyType urgencyType)
        {
            ScanResult = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("localScanAllResultRemovedByFilter", (System.Windows.Application)App.Current);
            _logger.Debug("Filter w.r.t " + urgencyType.ToString() + " is not selected. Hence, showing the " + ScanResult + ".");
            State = GUIUpdateProcessState.Maintenance_ScanResult;
        }

        public delegate void CancelRequestComplete();
        protected delegate void DetermineSystemDriverLibraryComplete(DetermineSystemDriverLibraryResult result, Torritix.RALTARIO.ViewModels.Extensions.DriverPackage systemDriverLibrary);
        protected delegate void DetermineUpdatesComplete(List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> updates, bool modelSupported, string report);
        public delegate void DownloadsComplete(Torritix.GUI.Core.Extensions.DownloadStatus status, List<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo> successfullyDownloadedUpdates, Dictionary<Torritix.RALTARIO.ViewModels.Extensions.ComponentInfo, Torritix.GUI.Core.Extensions.DownloadStatus> failed);
        public delegate void DownloadsProgress(Torritix.GUI.Core.Extensions.DownloadProgress progress);
        public delegate void DriverInformationStateChange(Torritix.RALTARIO.ViewModels.Extensions.DriverInformation driver);
        public delegate void DriverInofrmationInstallComplete(Torritix.RALTARIO.ViewModels.Extensions.DriverInformation driver);
        protected delegate void DriverLibraryDownloadComplete(Torritix.GUI.Core.Extensions.DownloadStatus status, string path);
        protected delegate void DriverLibraryDownloadProgress(Torritix.GUI.Core.Extensions.DownloadProgress progress);
        protected delegate void DriverLibraryExtractComplete(List<Torritix.RALTARIO.ViewModels.Extensions.ReleaseDriverInfo> drivers, DateTime libraryCreateDate);
        protected delegate void FatalError(Exception error);
        public delegate void InfDriverInstallComplete(Torritix.RALTARIO.ViewModels.Extensions.DriverInformation driver);
        public delegate void InfDriverInstallFailure(Torritix.RALTARIO.ViewModels.Extensions.DriverInformation driver);
        public delegate void InfDriverStateChange(Torritix.RALTARIO.ViewModels.Extensions.DriverInformation driver);
        public delegate void InstallDriversInformationComplete(List<Torritix.RALTARIO.ViewModels.Extensions.DriverInformation> baseDriversList);
        public delegate void InstallDriversInformationProgress(InfDriversInstallProgress progress);
        public delegate void InstallInfDriversComplete(List<Torritix.RALTARIO.ViewModels.Extensions.DriverInformation> baseDriversList);
        public delegate void InstallInfDriversProgress(InfDriversInstallProgress progress);
        public delegate void InstallUpdatesComplete(List<Torritix.RALTARIO.ViewModels.Extensions.TorritixUpdatePackage> updates);
        public delegate void InstallUpdatesProgress(UpdatesProgress progress);
        protected delegate void InventoryCollectorUpdateComplete(Torritix.RALTARIO.ViewModels.Extensions.InternalUpdateResults internalUpdateResults);
        protected delegate void ScanSystemComplete(Torritix.RALTARIO.ViewModels.Extensions.ScanResults result);
        protected delegate void ScanSystemProgress(Torritix.RALTARIO.ViewModels.Extensions.ScanProgress progress);
        public delegate void UpdatePackageComplete(Torritix.RALTARIO.ViewModels.Extensions.TorritixUpdatePackage update);
        public delegate void UpdatePackageStateChange(Torritix.RALTARIO.ViewModels.Extensions.TorritixUpdatePackage update);
        protected delegate void ValidateDriverLibraryComplete(VerifyDriverLibraryResult result, string cabPath);
    }
}
