namespace Torritix.Obviria.UserActivityMonitor
{
    /// <summary>
    /// What the interactive user is doing that an operation honouring user activity must not disturb.
    /// </summary>
    public enum UserActivityType
    {
        /// <summary>No activity that suspends an operation.</summary>
        None = 0,
        /// <summary>A full-screen (Direct3D) application is running, e.g. a game.</summary>
        FullScreenApplication,
        /// <summary>The user is presenting (presentation mode, or a full-screen application that is busy).</summary>
        PresentationMode
    }
}
