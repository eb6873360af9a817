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
        /// The names the update operations use for <see cref="Succeeded"/>.
        /// </summary>
        Found = Succeeded,
        Success = Succeeded,
        Downloaded = Succeeded,
        /// <summary>
        /// Retrieval failed.
        /// </summary>
        Failed,
        /// <summary>
        /// The names the update operations use for <see cref="Failed"/>.
        /// </summary>
        NotFound = Failed,
        Failure = Failed,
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
