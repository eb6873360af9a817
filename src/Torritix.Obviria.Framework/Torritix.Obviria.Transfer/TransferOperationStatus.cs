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
    }
}
