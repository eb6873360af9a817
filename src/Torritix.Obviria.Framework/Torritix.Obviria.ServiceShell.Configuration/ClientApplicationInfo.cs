using System.Reflection;
using Torritix.Obviria.Update;
using ClientNames = Torritix.Obviria.UserSettings.Configuration.Constants.Client;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The client application of this product (Torritix Command | Update) as it names itself to the service.
    /// </summary>
    public static class ClientApplicationInfo
    {
        /// <summary>Name shown for the application.</summary>
        public const string AppDisplayName = ClientNames.DCU;

        /// <summary>
        /// Torritix Command | Update with the version of the running program.
        /// </summary>
        public static ApplicationInfo GetDCUAppInfo()
        {
            return new ApplicationInfo(ClientNames.DCU, (Assembly.GetEntryAssembly() ?? typeof(ClientApplicationInfo).Assembly).GetName().Version.ToString());
        }

        /// <summary>
        /// The application the service's scheduler notifies (Torritix Command | Update).
        /// </summary>
        public static ApplicationInfo GetAppInfo()
        {
            return new ApplicationInfo(ClientNames.DCU, (string)ClientNames.DCUVersion);
        }
    }
}
