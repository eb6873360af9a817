using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The stage an operation of the update service is in; reported through <see cref="OperationProgress.Stage"/>.
    /// </summary>
    [DataContract]
    public enum ProgressStage
    {
        [EnumMember] Preparation,
        [EnumMember] Initializing,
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
        [EnumMember] DoneApplicationCheck,
        [EnumMember] DetermineUpdates,
        [EnumMember] Detect,
        [EnumMember] DownloadUpdates,
        [EnumMember] Download,
        [EnumMember] DownloadingUpdates,
        [EnumMember] DownloadContent,
        [EnumMember] Verification,
        [EnumMember] Extracting,
        [EnumMember] BackupConfiguration,
        [EnumMember] PreApplyRestorePoint,
        [EnumMember] InstallUpdates,
        [EnumMember] Apply,
        [EnumMember] PreExecute,
        [EnumMember] Execute,
        [EnumMember] Install,
        [EnumMember] Planning,
        [EnumMember] IndividualReboot,
        [EnumMember] Finalization,
        [EnumMember] Complete
    }
}
