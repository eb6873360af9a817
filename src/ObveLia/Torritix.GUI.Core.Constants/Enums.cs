namespace Torritix.GUI.Core.Constants
{
    // The client's files were written over two naming generations (e.g. SUCCESS and Success); where both stand,
    // the second name is an alias of the first so that both generations mean the same value.

    /// <summary>The visual states of the update view (names of the VisualStates and of the steps of an operation).</summary>
    public enum GUIUpdateProcessState
    {
        StartOver,
        Maintenance_Initializing,
        Maintenance_Detecting,
        ScanningSystem,
        DETECT_CONFIG,
        Maintenance_ScanResult,
        Maintenance_NoUpdatesAvailable,
        Maintenance_SelectUpdates,
        DOWNLOAD,
        Maintenance_Update_Downloading,
        Maintenance_Update_DownloadError,
        Maintenance_Update_Ready,
        INSTALLER,
        INSTALL,
        INSTALLING,
        Maintenance_Update_Installing,
        ApplyUpdatesInProgress,
        Maintenance_Update_Failed,
        Maintenance_Update_Error,
        Maintenance_Complete,
        ApplyUpdatesSuccessful,
        Updated,
        Maintenance_Update_RestartRequired,
        Maintenance_SystemRestartPending,
        SystemRestartDialog,
        SystemRebootSuccessful,
        RESTORE_DRIVER,
        AdvancedDriverRestore_ChangeDefaultPath,
        AdvancedDriverRestore_ScanningSystem,
        AdvancedDriverRestore_LocatingDriverCab,
        AdvancedDriverRestore_DownloadingDriverCab,
        AdvancedDriverRestore_DownloadError,
        AdvancedDriverRestore_ExtractingDriverCab,
        AdvancedDriverRestore_ValidatingDriverCab,
        AdvancedDriverRestore_Processing,
        AdvancedDriverRestore_Complete_NoRestartRequired,
        AdvancedDriverRestore_Complete_RestartRequired,
        AdvancedDriverRestore_Error,
        Blocking_Message,
        Blocking_AdvancedDriverRestore,
        Blocking_Exit,
        GUIUpdateObsoleted
    }

    /// <summary>
    /// The states of the tool bar / tray as the update view moves through an operation, ordered by progress; the
    /// toasts parse the update view's <see cref="GUIUpdateProcessState"/> names into it and compare.
    /// </summary>
    public enum GUIVisualState
    {
        StartOver,
        GUIUpdateObsoleted,
        Blocking_Message,
        Blocking_Exit,
        Maintenance_Initializing,
        Maintenance_Detecting,
        ScanningSystem,
        DETECT_CONFIG,
        UpdatesAvailable,
        UpdatesGotDetermined,
        Maintenance_ScanResult,
        Maintenance_NoUpdatesAvailable,
        Maintenance_SelectUpdates,
        DOWNLOAD,
        Maintenance_Update_Downloading,
        Maintenance_Update_DownloadError,
        Maintenance_Update_Ready,
        INSTALLER,
        INSTALL,
        INSTALLING,
        Maintenance_Update_Installing,
        ApplyUpdatesInProgress,
        Maintenance_Update_Failed,
        Maintenance_Update_Error,
        Required,
        Maintenance_Update_RestartRequired,
        Maintenance_SystemRestartPending,
        SystemRestartDialog,
        Maintenance_Complete,
        ApplyUpdatesSuccessful,
        Updated,
        SystemRebootSuccessful,
        RESTORE_DRIVER,
        AdvancedDriverRestore_ChangeDefaultPath,
        AdvancedDriverRestore_ScanningSystem,
        AdvancedDriverRestore_LocatingDriverCab,
        AdvancedDriverRestore_DownloadingDriverCab,
        AdvancedDriverRestore_DownloadError,
        AdvancedDriverRestore_ExtractingDriverCab,
        AdvancedDriverRestore_ValidatingDriverCab,
        AdvancedDriverRestore_Processing,
        AdvancedDriverRestore_Complete_NoRestartRequired,
        AdvancedDriverRestore_Complete_RestartRequired,
        AdvancedDriverRestore_Error,
        Blocking_AdvancedDriverRestore
    }

    /// <summary>What the client is doing in an operation.</summary>
    public enum ActivityState
    {
        NONE,
        UPDATE_INVENTORYCOLLECTOR,
        DETECTING_SYSTEM_CONFIGURATION,
        SCANNING,
        ANALYZING,
        DETERMINING,
        DETERMINING_UPDATES,
        DOWNLOADING,
        DOWNLOADING_UPDATES,
        INSTALLER_DOWNLOADED,
        INSTALLER_DOWNLOADED_AUTO_DOWNLOAD,
        VALIDATING_UPDATES,
        INSTALLING,
        INSTALLING_UPDATES,
        DOWNLOADING_DRIVERSCAB,
        EXTRACTING_DRIVERSCAB,
        VALIDATING_DRIVERSCAB,
        DetermineUpdates = DETERMINING,
        Standby = NONE
    }

    /// <summary>How an operation finished.</summary>
    public enum FinishStatus
    {
        SUCCESS,
        WARNING,
        ERROR,
        UserFailToCompleteUpdate,
        CANCELLED,
        CANCELLEDAFTERINSTALL,
        ACCESSDENIED,
        UpdateOSNotFound,
        Success = SUCCESS,
        FAILED = ERROR,
        NETWORK_NOT_AVAILABLE = WARNING,
        USER_CANCELLED = CANCELLED,
        ACCESSOR_DENIED = ACCESSDENIED,
        OS_NOT_FOUND = UpdateOSNotFound
    }

    /// <summary>The tabs of the settings dialog.</summary>
    public enum SettingsTab
    {
        GeneralTab,
        Proxy,
        ScheduledUpdatesTab,
        UpdateFilterTab,
        AdvancedDriverRestoreTab,
        General = GeneralTab,
        GENERAL_SETTINGS = GeneralTab
    }

    /// <summary>The kinds of application error the views report.</summary>
    public enum ApplicationErrorType
    {
        Generic,
        InternalOperation,
        Critical,
        GlobalFatal,
        NotFound,
        LogsExportFailed,
        SettingsExportError,
        GENERIC = Generic
    }

    /// <summary>The elements of an update history / activity log entry (XML element names).</summary>
    public enum LogXmlElements
    {
        Date,
        Name,
        ReleaseID,
        VendorVersion,
        Type,
        UpdateType,
        Category,
        Criticality,
        Size,
        Status,
        Reboot,
        ExitCode,
        ErrorCode,
        Error,
        Description,
        Process,
        Framework,
        Data
    }

    /// <summary>The state of one update in the install list.</summary>
    public enum DriverUpdateState
    {
        Unknown,
        Pending,
        Installing,
        Complete,
        Skipped,
        Reboot,
        BIOSRebootPending,
        Completed = Complete
    }

    /// <summary>The date ranges of the activity log view; the value is the number of days shown.</summary>
    public enum LogDateRangeOption
    {
        LastWeek = 7,
        LastFortnight = 14,
        LastMonth = 30,
        LastQuarter = 91,
        LastYear = 365
    }

    /// <summary>The kind of system (chassis).</summary>
    public enum SystemType
    {
        DESKTOP,
        LAPTOP,
        TABLET,
        SERVER,
        DesktopPostSales,
        NOTEBOOK,
        Desktop = DESKTOP,
        Server = SERVER
    }

    /// <summary>How urgent an update is; the catalog's words map to these values.</summary>
    public enum ComponentUrgencyType
    {
        Unknown,
        CRITICAL,
        SECURITY,
        RECOMMENDED,
        OPTIONAL,
        Urgent = CRITICAL,
        Critical = CRITICAL,
        Security = SECURITY,
        Recommended = RECOMMENDED,
        Normal = RECOMMENDED,
        Optional = OPTIONAL
    }

    /// <summary>The kind of an update.</summary>
    public enum ComponentUpdateType
    {
        Unknown,
        Application,
        BIOS,
        Flash,
        BitLocker,
        Driver,
        Firmware,
        EMBEDDED_FIRMWARE,
        Utility,
        PatchUpgrade,
        UNKNOWN = Unknown,
        APPLICATION = Application,
        DRIVER = Driver,
        FIRMWARE = Firmware,
        UTILITY = Utility
    }

    /// <summary>The kind of driver package in the restore list.</summary>
    public enum DriverUpdateType
    {
        driver,
        dup
    }

    /// <summary>How the scan of the system ended.</summary>
    public enum ScanExitStates
    {
        Success = 0,
        Cancelled = 1,
        FatalError = 2,
        UnknownError = 3
    }

    /// <summary>The steps of an INF driver install (Advanced Driver Restore).</summary>
    public enum InfDriversInstallProgress
    {
        Initializing,
        BackupStarted,
        InstallStarted,
        InstallingDrivers
    }

    /// <summary>The result of checking the driver library (CAB) of Advanced Driver Restore.</summary>
    public enum VerifyDriverLibraryResult
    {
        Success,
        ModelNotSupported,
        UnsupportedVersion,
        ErrorVerifyingBB
    }

    /// <summary>The result of looking up the system's driver library in the catalog.</summary>
    public enum DetermineSystemDriverLibraryResult
    {
        Success,
        NotInCatalog,
        NoSystemFound,
        NoOsFound
    }

    /// <summary>The chassis type of the system (SMBIOS / Win32_SystemEnclosure.ChassisTypes values).</summary>
    public enum SystemChassisType
    {
        DESKTOP = 3,
        LOW_PROFILE_DESKTOP = 4,
        PIZZA_BOX = 5,
        MINI_TOWER = 6,
        TOWER = 7,
        PORTABLE = 8,
        LAPTOP = 9,
        NOTEBOOK = 10,
        HAND_HELD = 11,
        DOCKING_STATION = 12,
        ALL_IN_ONE = 13,
        SUB_NOTEBOOK = 14,
        SERVER = 17
    }

    /// <summary>The client's own components that can need an update before a scan (the inventory collector).</summary>
    public enum InternalUpdateTypes
    {
        InventoryCollector
    }

    /// <summary>The level of an update history entry (Info, Error) or of a user-level activity log entry (Normal).</summary>
    public enum LogLevel
    {
        Info,
        Error,
        Normal
    }

    /// <summary>The exit codes of the client when it ends after an unattended run.</summary>
    public enum ReturnCodes
    {
        SUCCESS = 0,
        SCANERROR = 4
    }

    /// <summary>The values of the Type element of an update history / activity log entry.</summary>
    public enum LogXmlType
    {
        Download,
        Hidden,
        Install,
        Log
    }

    /// <summary>The values of the Status element of an update history entry.</summary>
    public enum LogDataStatus
    {
        Success,
        Failed
    }

    /// <summary>The values of the Reboot element of an update history entry.</summary>
    public enum LogDataYesNo
    {
        Yes,
        No
    }

    /// <summary>The values of the Process element of an update history entry (which operation installed it).</summary>
    public enum LogDataProcess
    {
        AdvDrvRestore
    }
}
