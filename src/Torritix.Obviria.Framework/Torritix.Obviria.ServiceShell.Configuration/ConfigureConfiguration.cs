using System;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// Binds the service's configuration classes to their registry keys; run in every process and application
    /// domain that reads them (the shell, each module's domain, the Bradbury sub-agent).
    /// </summary>
    public static class ConfigureConfiguration
    {
        #region Constants

        /// <summary>Registry key of <see cref="ServiceCfg"/>.</summary>
        public const string ServiceRegistryPath = @"HKLM\SOFTWARE\TORRITIX\UpdateService\Service";

        /// <summary>Registry key of <see cref="CommonCfg"/> and <see cref="GlobalCfg"/>.</summary>
        public const string CommonRegistryPath = @"HKLM\SOFTWARE\TORRITIX\UpdateService\Common";

        #endregion

        #region Methods

        /// <summary>
        /// Binds ServiceCfg, CommonCfg, GlobalCfg, the user settings and MiscSettings to the registry.
        /// </summary>
        public static void Default()
        {
            ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(new RegistryStorage(ServiceRegistryPath)));
            ConfigManager.Configure(typeof(CommonCfg), new FirstReadLastWriteSelector(new RegistryStorage(CommonRegistryPath)));
            ConfigManager.Configure(typeof(GlobalCfg), new FirstReadLastWriteSelector(new RegistryStorage(CommonRegistryPath)));
            SettingsConfiguration.ConfigureSettingsCacheProvider();
            ConfigManager.Configure(typeof(MiscSettings), new FirstReadLastWriteSelector(SettingsStorage.SettingsRegistryStorage));
        }

        #endregion
    }
}
