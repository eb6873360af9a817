namespace Torritix.GUI.Core.Controls
{
    /// <summary>State shared by the title bars of the client's windows.</summary>
    public static class CustomTitleBar
    {
        /// <summary>Set when the user closed the splash window: the main window is then not shown.</summary>
        public static bool SplashClosed { get; set; }
    }
}
