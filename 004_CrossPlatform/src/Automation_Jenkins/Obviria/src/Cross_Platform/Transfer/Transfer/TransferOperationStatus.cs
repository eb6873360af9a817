namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Defines the transfer operation status
    /// </summary>
    public enum TransferOperationStatus
    {
        /// <summary>
        /// The operation is pending waiting for its turn
        /// </summary>
        Waiting,

        /// <summary>
        /// The operation is transferring
        /// </summary>
        Transferring,

        /// <summary>
        /// The operation is finished
        /// </summary>
        Completed,

        /// <summary>
        /// The operation is canceled
        /// </summary>
        Canceled,

        /// <summary>
        /// The operation is failed
        /// </summary>
        Failed,

        /// <summary>
        /// The operation is failed (name used by the update module)
        /// </summary>
        Error = Failed,

        /// <summary>
        /// The operation is canceled (name used by the update module)
        /// </summary>
        Cancelled = Canceled,
    }
}
