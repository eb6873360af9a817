namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Defines stages in which the host/client tool is and part of which response is required.
    /// </summary>
    public enum HostStage
    {
        /// <summary>
        /// Default.
        /// </summary>
        Undefined,
        /// <summary>
        /// Manifest retrieving.
        /// </summary>
        MetadataRetrieving,
        /// <summary>
        /// File retrieving.
        /// </summary>
        FileRetrieving,
        /// <summary>
        /// A file asked for by the manifest request has been retrieved.
        /// </summary>
        RequestGetManifestInfo,
        /// <summary>
        /// The installer of an update is about to start.
        /// </summary>
        InstallerStart
    }
}
