namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Defines the state of response.
    /// </summary>
    public enum ResponseState
    {
        /// <summary>
        /// Default.
        /// </summary>
        Undefined,
        /// <summary>
        /// Retrieval succeeded.
        /// </summary>
        Succeeded,
        /// <summary>
        /// Retrieval failed.
        /// </summary>
        Failed,
        /// <summary>
        /// Retrieval cancelled.
        /// </summary>
        Cancelled,
        /// <summary>
        /// Network failure.
        /// </summary>
        NetworkFailure,
        /// <summary>
        /// Authentication failure.
        /// </summary>
        AuthenticationFailure,
        /// <summary>
        /// Download path mismatch.
        /// </summary>
        DownloadRootPathMismatch,
        /// <summary>
        /// <see cref="Hash"/> validation failed.
        /// </summary>
        HashMismatch
    }
}
