using Torritix.Obviria.Transfer;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Members of <see cref="UpdateOperation"/> that its fragments use and none of them defines.
    /// </summary>
    internal abstract partial class UpdateOperation
    {
        #region Constants

        /// <summary>
        /// Value of the activity log's "Process" property for a package run as a DUP installer
        /// (driver restore writes "DPInst" in the same place).
        /// </summary>
        private const string DUP_TYPE = "DUP";

        #endregion

        #region Progress

        /// <summary>
        /// Called by the transfer loop of RemoteFile.Download while a package is downloading: reports the bytes
        /// the transfer has actually moved and the size it actually has, for the current item of the stage.
        /// </summary>
        /// <param name="package">The package being downloaded.</param>
        /// <param name="transfer">The running transfer.</param>
        private void ReportActualTransferSize(TorritixUpdatePackageInfo package, IFileTransferOperation transfer)
        {
            if (transfer == null)
            {
                return;
            }

            using (ProgressState.Access())
            {
                ProgressState.BytesDownloaded = transfer.BytesTransferred;
                ProgressState.TotalBytesToDownload = transfer.TotalBytesToTransfer > 0 ? transfer.TotalBytesToTransfer : package.FileSize;
            }
        }

        #endregion
    }
}
