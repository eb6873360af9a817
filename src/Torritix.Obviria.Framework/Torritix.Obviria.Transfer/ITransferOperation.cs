namespace Torritix.Obviria.Transfer
{
    using System;

    /// <summary>
    /// Defines the interface of a transfer operation
    /// </summary>
    public interface ITransferOperation
    {
        /// <summary>
        /// Gets the unique operation guid
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Starts the transfer
        /// </summary>
        void Start();

        /// <summary>
        /// Cancels any pending transfers
        /// </summary>
        void Cancel();

        /// <summary>
        /// Gets the current transfer status
        /// </summary>
        TransferOperationStatus TransferStatus { get; }

        /// <summary>
        /// Gets the exception of a transfer
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Gets or sets the time in seconds for the transfer to wait if there is a failure before retrying
        /// </summary>
        uint MinimumRetryDelay { get; set; }

        /// <summary>
        /// Gets or sets the time in seconds the transfer should wait after not making progress before failing the transfer.
        /// </summary>
        /// <remarks>A value of 0 indicates that the transfer should never timeout.</remarks>
        uint NoProgressTimeout { get; set; }
    }
}
