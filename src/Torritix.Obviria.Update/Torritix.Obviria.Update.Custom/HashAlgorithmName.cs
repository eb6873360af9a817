namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Indicates the name of the supported hash algorithms.
    /// </summary>
    public enum HashAlgorithmName
    {
        /// <summary>
        /// Default.
        /// </summary>
        Undefined,
        /// <summary>
        /// MD5.
        /// </summary>
        MD5,
        /// <summary>
        /// SHA-1.
        /// </summary>
        SHA1,
        /// <summary>
        /// SHA-256.
        /// </summary>
        SHA256,
        /// <summary>
        /// SHA-384.
        /// </summary>
        SHA384,
        /// <summary>
        /// SHA-512.
        /// </summary>
        SHA512,
    }
}
