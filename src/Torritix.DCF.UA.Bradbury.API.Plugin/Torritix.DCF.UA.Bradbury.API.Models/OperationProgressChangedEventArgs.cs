/*
 * Holds a progress snapshot for an operation: request id, stage and completion figures,
 * cancellation state, and optional error, driver-installation, scan, download and apply objects,
 * any of which may be null. ToString flattens the nested values into one semicolon-separated line
 * for logging.
 */
using Torritix.DCF.UA.Bradbury.APIs.Enums;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    public class OperationProgressChangedEventArgs
    {
        public string ClientRequestID { get; set; }

        public bool IsFinalResponse { get; set; }

        public string Stage { get; set; }

        public float StageCompletion { get; set; }

        public float ProgressCompletion { get; set; }

        public OperationInfo OperationInfo { get; set; }

        public bool IsCancellationRequested { get; set; }

        public bool IsCancelled { get; set; }

        public ErrorInfo ErrorInfo { get; set; }

        public DriverInstallationInfo DriverInstallationInfo { get; set; }

        public ExtendedApplicableUpdatesData ExtendedApplicableUpdatesData { get; set; }

        public UpdatesDownloadResult UpdatesDownloadResult { get; set; }

        public ExtendedUpdatesApplyResult ExtendedUpdatesApplyResult { get; set; }

        /// <summary>
        /// Override this to get a data dump if anyone ever needs one. 
        /// </summary>
        public override string ToString()
        {
            // The ratio is computed only when the total is positive; a null info object or a zero
            // total gives 0, which avoids dividing by zero. For example, 250 of 1000 bytes gives
            // 0.25, a fraction that is not scaled by 100.
            var percentTotalBytesDownloaded = DriverInstallationInfo?.TotalBytesToDownload > 0 ? ((float)DriverInstallationInfo.BytesDownloaded / DriverInstallationInfo.TotalBytesToDownload) : 0.0F;
            return
                string.Format("ClientRequestID: {0}; IsFinalResponse: {1}; Stage: {2}; StageCompletion: {3}; ProgressCompletion: {4}; OperationName: {5}; OperationCategory: {6}; OperationOwner: {7}; OperationId: {8}; IsCancellationRequested: {9}; IsCancelled: {10}; ErrorCode: {11}; ErrorMessage: {12}; ErrorRecoverable: {13}; BytesDownloaded: {14}; CurrentItem: {15}; ProgressItemId: {16}; ProgressItemName:{17}; ProgressSequence: {18}; TotalBytesToDownload: {19}; TotalItems: {20}; ItemCompletion: {21}",
                    ClientRequestID, IsFinalResponse, Stage, StageCompletion, ProgressCompletion, OperationInfo?.OperationName, OperationInfo?.OperationCategory, OperationInfo?.Owner, OperationInfo?.OperationId, IsCancellationRequested, IsCancelled, ErrorInfo?.Code, ErrorInfo?.Message, ErrorInfo?.IsRecoverable, DriverInstallationInfo?.BytesDownloaded, DriverInstallationInfo?.CurrentItem, DriverInstallationInfo?.ProgressItemId, DriverInstallationInfo?.ProgressItemName, DriverInstallationInfo?.ProgressSequence, DriverInstallationInfo?.TotalBytesToDownload, DriverInstallationInfo?.TotalItems, percentTotalBytesDownloaded);
        }

    }
}
