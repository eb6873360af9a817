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
        FileRetrieving
    }
}
