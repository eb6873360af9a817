using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.App.Core.Configuration
{
    /// <summary>Gives the client read access to the service's configuration.</summary>
    public static class ServiceInitialization
    {
        /// <summary>The registry key of the service's configuration.</summary>
        public const string SERVICE_REGISTRY_STORAGE_CFG_LOCATION = "HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service";

        /// <summary>Configures ServiceCfg over the service's registry key.</summary>
        public static void InitService()
        {
            ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(new RegistryStorage(SERVICE_REGISTRY_STORAGE_CFG_LOCATION)));
        }
    }
}
