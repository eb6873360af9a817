/*
 * Sets up configuration sources and the rolling log file for the sub-agent. Default prepares the
 * base configuration and the registry-backed Settings, then calls DcfLogFileSetup. DcfLogFileSetup
 * registers Settings again, with an ADMX-backed provider when ADMX is configured, and registers
 * the Client settings. It then attaches a size-rolled file appender, formatted by SERVICE_PATTERN,
 * to this assembly's loggers.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    public static class BradburySubAgentLogger
    {
        private static readonly Func<LoggingEvent, string> SERVICE_PATTERN = loggingEvent =>
        {
            return String.Format("[{0:yy-MM-dd HH:mm:ss}] ", loggingEvent.Timestamp) +
                String.Format("{{{0}->{1}}} ", StringEx.SanitizeString(loggingEvent.LoggerName), loggingEvent.Level) +
                StringEx.ObfuscateUserName(StringEx.SanitizeString(loggingEvent.Message), ServiceCfg.UserNameTracking.UserNames) +
                StringEx.InsertNewlineIfStringNotNullOrEmpty(loggingEvent.ExceptionObject?.ToString()) +
                StringEx.SanitizeString(loggingEvent.ExceptionObject?.ToString());
        };
        /// <summary>
        /// BradburySubAgent.log inside the shared log directory, computed once when the class is
        /// first used.
        /// </summary>
        public static readonly string DcfLogPathName = Path.Combine(FilePathUtility.LogPath, "BradburySubAgent.log");
        public static void Default()
        {
            ConfigureConfiguration.Default();
            ConfigManager.Configure(typeof(Settings), new CacheProvider(SettingsStorage.SettingsRegistryStorage));

            DcfLogFileSetup();

        }

        public static void DcfLogFileSetup()
        {
            // With ADMX configured, Settings gets an extra provider keyed by
            // ADMXSupportedAttribute over the ADMX registry storage. Otherwise only the normal
            // settings storage is used.
            if (AdmxHelper.IsADMXConfigured)
            {
                Dictionary<Type, ConfigProvider> typeConfigs = new Dictionary<Type, ConfigProvider>
                {
                    { typeof(ADMXSupportedAttribute), new CacheProvider(SettingsStorage.ADMXSettingsRegistryStorage) }
                };
                ConfigManager.Configure(typeof(Settings), new CacheProvider(SettingsStorage.SettingsRegistryStorage), true, typeConfigs);
            }
            else
            {
                ConfigManager.Configure(typeof(Settings), new CacheProvider(SettingsStorage.SettingsRegistryStorage));
            }
            ConfigManager.Configure(typeof(Torritix.Obviria.UserSettings.Configuration.Constants.Client), new CacheProvider(SettingsStorage.SettingsRegistryStorage));

            // Each file rolls over at 1024 × 990 = 1,013,760 bytes, at most 10 files are kept, and
            // the filter passes every level from Debug to Fatal.
            LogManager.Configure(typeof(BradburySubAgentLogger).Assembly,
                new RollingFileAppender
                {
                    File = DcfLogPathName,
                    MaxFileSize = 1024 * 990,// 990KB
                    MaxFileCount = 10,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = new PatternLayout(SERVICE_PATTERN)
                    {
                        IgnoresException = false
                    },
                    FilterList =
                    {
                        new LevelRangeFilter
                            {
                                LogLevelMax = LogLevel.Fatal,
                                LogLevelMin = LogLevel.Debug
                            }
                    }
                }
            );
        }
    }
}
