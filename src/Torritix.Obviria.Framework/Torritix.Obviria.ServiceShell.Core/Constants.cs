namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Names of the service shell.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The Windows service.
        /// </summary>
        public static class Service
        {
            /// <summary>
            /// Name the service is installed and controlled under (Main.ServiceName).
            /// </summary>
            public const string Name = "TorritixClientManagementService";
        }
    }
}
