namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Defines the state of update.
    /// </summary>
    public enum UpdateState
    {
        /// <summary>
        /// Default.
        /// </summary>
        Undefined,
        /// <summary>
        /// Running.
        /// </summary>
        Running,
        /// <summary>
        /// Succeeded.
        /// </summary>
        Succeeded,
        /// <summary>
        /// Cancelled.
        /// </summary>
        Cancelled,
        /// <summary>
        /// Failed.
        /// </summary>
        Failed,
        /// <summary>
        /// Power adapter required.
        /// </summary>
        PowerAdapterRequired,
        /// <summary>
        /// Invalid digital signature.
        /// </summary>
        InvalidDigitalSignature,
        /// <summary>
        /// Invalid checksum.
        /// </summary>
        InvalidChecksum,
        /// <summary>
        /// Custom.
        /// </summary>
        Custom
    }
}
