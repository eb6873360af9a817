using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The stage an operation of the update service is in; reported through <see cref="OperationProgress.Stage"/>.
    /// The names in capitals are the client's names of the stages (not data members); each stands where Enum.ToString
    /// (a binary search over the declared values) still gives the stage's own name.
    /// </summary>
    [DataContract]
    public enum ProgressStage
    {
        [EnumMember] Preparation,
        [EnumMember] Initializing,
        IMAGE_INGEST = Initializing,
        [EnumMember] Start,
        [EnumMember] StartOfOperation,
        [EnumMember] InventoryCollectorUpdate,
        [EnumMember] CheckForUpdates,
        [EnumMember] GetSystemInventory,
        [EnumMember] GetUpdateListStart,
        [EnumMember] GetUpdateListInventory,
        [EnumMember] GetUpdateListProcessing,
        [EnumMember] ScanSystem,
        [EnumMember] Scan,
        [EnumMember] ScanningForDevices,
        [EnumMember] ScanningForUpdates,
        [EnumMember] ApplyingFilters,
        [EnumMember] DiscoveringApplicability,
        SCANNING = DiscoveringApplicability,
        [EnumMember] DoneApplicationCheck,
        [EnumMember] DetermineUpdates,
        [EnumMember] Detect,
        [EnumMember] DownloadUpdates,
        DOWNLOADING = Download,
        [EnumMember] Download = 20,
        [EnumMember] DownloadingUpdates,
        [EnumMember] DownloadContent,
        [EnumMember] Verification,
        APPLY_UPDATES_START_UPDATE = Verification,
        APPLY_UPDATES_ANALYZING = Extracting,
        [EnumMember] Extracting = 24,
        [EnumMember] BackupConfiguration,
        CREATING_RESTORE_POINT = PreApplyRestorePoint,
        [EnumMember] PreApplyRestorePoint = 26,
        [EnumMember] InstallUpdates,
        [EnumMember] Apply,
        [EnumMember] PreExecute,
        [EnumMember] Execute,
        [EnumMember] Install,
        INSTALLING = Install,
        [EnumMember] Planning,
        [EnumMember] IndividualReboot,
        [EnumMember] Finalization,
        [EnumMember] Complete
    }
}
