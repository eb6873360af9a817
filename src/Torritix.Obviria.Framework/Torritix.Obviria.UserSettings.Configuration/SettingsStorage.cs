using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Registry = Torritix.Obviria.FrameworkCore.Storage.Registry;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// Registry keys of the user settings and of the administrative template (ADMX) policy that overrides them.
    /// </summary>
    public static class SettingsStorage
    {
        /// <summary>Key of the user settings.</summary>
        public const string SETTINGS_REGISTRY_LOCATION = @"HKLM\SOFTWARE\TORRITIX\UpdateService\Clients\CommandUpdate\Preferences\Settings";

        /// <summary>Key of the ADMX policy.</summary>
        public const string ADMX_SETTINGS_REGISTRY_LOCATION = @"HKLM\SOFTWARE\Policies\TORRITIX\CommandUpdate";

        /// <summary>The user settings' storage.</summary>
        public static RegistryStorage SettingsRegistryStorage
        {
            get { return new RegistryStorage(SETTINGS_REGISTRY_LOCATION); }
        }

        /// <summary>The ADMX policy's storage.</summary>
        public static RegistryStorage ADMXSettingsRegistryStorage
        {
            get { return new RegistryStorage(ADMX_SETTINGS_REGISTRY_LOCATION); }
        }
    }

    /// <summary>
    /// Marks the settings an administrative template (ADMX) policy may set; when a policy is configured these are read
    /// from the policy key first (ConfigManager.Configure with a provider for this attribute).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class ADMXSupportedAttribute : Attribute
    {
    }

    /// <summary>
    /// Tells whether an administrative template (ADMX) policy is configured on this machine.
    /// </summary>
    public static class AdmxHelper
    {
        /// <summary>
        /// Whether the ADMX policy key exists and holds a value or a sub key.
        /// </summary>
        public static bool IsADMXConfigured
        {
            get
            {
                using (var key = Registry.OpenKey(SettingsStorage.ADMX_SETTINGS_REGISTRY_LOCATION))
                {
                    return key != null && (key.ValueCount > 0 || key.SubKeyCount > 0);
                }
            }
        }
    }

    /// <summary>
    /// Binds <see cref="Settings"/> to the registry: the service reads through a cache refreshed for each operation,
    /// a client writes each change through at once. The ADMX policy, when configured, takes precedence.
    /// </summary>
    public static class SettingsConfiguration
    {
        /// <summary>
        /// Binds the settings with cache providers (the service).
        /// </summary>
        public static void ConfigureSettingsCacheProvider()
        {
            ConfigManager.Configure(typeof(Settings), new CacheProvider(SettingsStorage.SettingsRegistryStorage), true,
                AdmxHelper.IsADMXConfigured
                    ? new Dictionary<Type, ConfigProvider> { { typeof(ADMXSupportedAttribute), new CacheProvider(SettingsStorage.ADMXSettingsRegistryStorage) } }
                    : null);
        }

        /// <summary>
        /// Binds the settings with write-through cache providers (a client).
        /// </summary>
        public static void ConfigureSettingsWriteThroughCacheProvider()
        {
            ConfigManager.Configure(typeof(Settings), new WriteThroughCacheProvider(SettingsStorage.SettingsRegistryStorage), true,
                AdmxHelper.IsADMXConfigured
                    ? new Dictionary<Type, ConfigProvider> { { typeof(ADMXSupportedAttribute), new WriteThroughCacheProvider(SettingsStorage.ADMXSettingsRegistryStorage) } }
                    : null);
        }
    }

    /// <summary>
    /// Settings for tests and diagnostics (beside the user settings).
    /// </summary>
    public static class MiscSettings
    {
        /// <summary>
        /// Test switches.
        /// </summary>
        public static class Test
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Test));

            /// <summary>Whether the service runs in test mode.</summary>
            public static ConfigValue<bool> TestMode
            {
                get { return _ConfigHandler.Get(false, nameof(TestMode)); }
                set { _ConfigHandler.Set(value, nameof(TestMode)); }
            }

            /// <summary>System id used in place of this machine's; null for the machine's own.</summary>
            public static ConfigValue<string> TestSystemID
            {
                get { return _ConfigHandler.Get<string>(null, nameof(TestSystemID)); }
                set { _ConfigHandler.Set(value, nameof(TestSystemID)); }
            }

            /// <summary>Whether the user logon (impersonation) code logs its details.</summary>
            public static ConfigValue<bool> EnableUserDebug
            {
                get { return _ConfigHandler.Get(false, nameof(EnableUserDebug)); }
                set { _ConfigHandler.Set(value, nameof(EnableUserDebug)); }
            }
        }
    }

    /// <summary>
    /// Settings of the client's own logs.
    /// </summary>
    public static class ClientShellCfg
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ClientShellCfg));

        /// <summary>Number of rolled update history (activity) log files kept.</summary>
        public static ConfigValue<int> HistoryLogFileCount
        {
            get { return _ConfigHandler.Get(5, nameof(HistoryLogFileCount)); }
            set { _ConfigHandler.Set(value, nameof(HistoryLogFileCount)); }
        }

        /// <summary>Largest size of an update history (activity) log file, in KB.</summary>
        public static ConfigValue<int> HistoryLogFileSizeMaxKB
        {
            get { return _ConfigHandler.Get(5 * 1024, nameof(HistoryLogFileSizeMaxKB)); }
            set { _ConfigHandler.Set(value, nameof(HistoryLogFileSizeMaxKB)); }
        }
    }
}
