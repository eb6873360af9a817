namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Net;

    /// <summary>
    /// Defines the interface for file transfer operation
    /// </summary>
    public interface IFileTransferOperation : ITransferOperation
    {
        /// <summary>
        /// Gets the remote file's path name
        /// </summary>
        Uri RemoteUri { get; }

        /// <summary>
        /// Gets the local path name
        /// </summary>
        string LocalPathName { get; }

        /// <summary>
        /// Gets the total bytes of file to transfer
        /// </summary>
        long TotalBytesToTransfer { get; }

        /// <summary>
        /// Gets the total bytes transferred
        /// </summary>
        long BytesTransferred { get; }

        /// <summary>
        /// Gets or sets the server credential
        /// </summary>
        NetworkCredential ServerCredential { get; set; }

        /// <summary>
        /// Gets or sets the proxy
        /// </summary>
        WebProxy Proxy { get; set; }
    }
}
