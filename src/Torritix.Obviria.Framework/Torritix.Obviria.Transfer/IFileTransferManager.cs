namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Defines the interface for a file transfer manager
    /// </summary>
    public interface IFileTransferManager : ITransferManager
    {
        /// <summary>
        /// Creates a file transfer operation
        /// </summary>
        /// <param name="remoteUri">the remote URI of a file to transter</param>
        /// <param name="localPathName">local path name to save the file</param>
        /// <returns>a file transfer operation</returns>
        Task<IFileTransferOperation> CreateOperationAsync(Uri remoteUri, string localPathName, IProgress<IFileTransferOperation> progress = null);
    }
}
