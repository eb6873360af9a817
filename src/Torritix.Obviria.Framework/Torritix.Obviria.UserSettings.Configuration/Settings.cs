using System;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using static Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// The user settings of the update clients, shared with the service (SettingsStorage.SettingsRegistryStorage;
    /// a nested class is a sub key of the same name). The values an administrative template (ADMX) may set are marked
    /// <see cref="ADMXSupportedAttribute"/> and read from the policy key first when ADMX is configured.
    /// </summary>
    public static partial class Settings
    {
        /// <summary>
        /// General settings.
        /// </summary>
        public static class General
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(General));

            /// <summary>
            /// Download folder of the updates; empty for the service's own folder.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> DownloadPath
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(DownloadPath)); }
                set { _ConfigHandler.Set(value, nameof(DownloadPath)); }
            }

            /// <summary>
            /// Custom catalog locations (files or URLs).
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string[]> CustomCatalogPaths
            {
                get { return _ConfigHandler.Get<string[]>(new string[0], nameof(CustomCatalogPaths)); }
                set { _ConfigHandler.Set(value, nameof(CustomCatalogPaths)); }
            }

            /// <summary>
            /// Whether the vendor's catalog is used beside the custom ones.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> EnableDefaultTorritixCatalog
            {
                get { return _ConfigHandler.Get<bool>(true, nameof(EnableDefaultTorritixCatalog)); }
                set { _ConfigHandler.Set(value, nameof(EnableDefaultTorritixCatalog)); }
            }

            /// <summary>
            /// Whether plain XML custom catalogs are accepted.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> EnableCatalogXML
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(EnableCatalogXML)); }
                set { _ConfigHandler.Set(value, nameof(EnableCatalogXML)); }
            }

            /// <summary>
            /// Locations of the precedence catalogs.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string[]> PrecedencePath
            {
                get { return _ConfigHandler.Get<string[]>(new string[0], nameof(PrecedencePath)); }
                set { _ConfigHandler.Set(value, nameof(PrecedencePath)); }
            }

            /// <summary>
            /// Days during which newly released updates are not offered ("0" for none).
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> ExcludeUpdatesFromLastNDays
            {
                get { return _ConfigHandler.Get<string>("0", nameof(ExcludeUpdatesFromLastNDays)); }
                set { _ConfigHandler.Set(value, nameof(ExcludeUpdatesFromLastNDays)); }
            }

            /// <summary>
            /// Whether updates are offered by deployment ring.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> EnableRingDeployment
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(EnableRingDeployment)); }
                set { _ConfigHandler.Set(value, nameof(EnableRingDeployment)); }
            }

            /// <summary>
            /// Times a failed install is retried.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<int> MaxRetryAttempts
            {
                get { return _ConfigHandler.Get<int>(0, nameof(MaxRetryAttempts)); }
                set { _ConfigHandler.Set(value, nameof(MaxRetryAttempts)); }
            }

            /// <summary>
            /// Whether BitLocker is suspended for a BIOS update.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> SuspendBitLocker
            {
                get { return _ConfigHandler.Get<bool>(true, nameof(SuspendBitLocker)); }
                set { _ConfigHandler.Set(value, nameof(SuspendBitLocker)); }
            }

            /// <summary>
            /// BIOS password, protected (RemoteSafeguard / ProtectionUtil).
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> BIOSCredential
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(BIOSCredential)); }
                set { _ConfigHandler.Set(value, nameof(BIOSCredential)); }
            }

            /// <summary>
            /// Whether the user agreed to send telemetry.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> UserConsent
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(UserConsent)); }
                set { _ConfigHandler.Set(value, nameof(UserConsent)); }
            }

            /// <summary>
            /// Whether custom catalogs are accepted from any application (tests).
            /// </summary>
            public static ConfigValue<bool> TestMode
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(TestMode)); }
                set { _ConfigHandler.Set(value, nameof(TestMode)); }
            }

            /// <summary>
            /// Whether notifications may open the user interface.
            /// </summary>
            public static ConfigValue<bool> ShowGUI
            {
                get { return _ConfigHandler.Get<bool>(true, nameof(ShowGUI)); }
                set { _ConfigHandler.Set(value, nameof(ShowGUI)); }
            }

            /// <summary>
            /// Folder where telemetry messages wait to be sent.
            /// </summary>
            public static ConfigValue<string> TelemetryHoldingDirectory
            {
                get { return _ConfigHandler.Get<string>(Path.Combine(FilePathUtility.UpdateServiceFullPath, "Telemetry"), nameof(TelemetryHoldingDirectory)); }
                set { _ConfigHandler.Set(value, nameof(TelemetryHoldingDirectory)); }
            }

            /// <summary>
            /// Log file of the client application.
            /// </summary>
            public static ConfigValue<string> ClientLogPathName
            {
                get { return _ConfigHandler.Get<string>(Path.Combine(FilePathUtility.LogPath, "Client.log"), nameof(ClientLogPathName)); }
                set { _ConfigHandler.Set(value, nameof(ClientLogPathName)); }
            }

            /// <summary>
            /// When the settings were last saved (as the client writes it).
            /// </summary>
            public static ConfigValue<string> SettingsModifiedTime
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(SettingsModifiedTime)); }
                set { _ConfigHandler.Set(value, nameof(SettingsModifiedTime)); }
            }

            /// <summary>
            /// Whether an import changed SettingsModifiedTime.
            /// </summary>
            public static ConfigValue<bool> SettingsModifiedTimeChanged
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(SettingsModifiedTimeChanged)); }
                set { _ConfigHandler.Set(value, nameof(SettingsModifiedTimeChanged)); }
            }

            /// <summary>
            /// The folder where the service downloads updates: the configured DownloadPath when it is an absolute path, else
            /// the service's own Downloads folder (a relative DownloadPath below it).
            /// </summary>
            /// <param name="isServiceFolder">true when the folder is the service's own and must be secured; false for a folder the user chose</param>
            public static string ServiceUniqueDownloadPath(out bool isServiceFolder)
            {
                var root = Path.Combine(FilePathUtility.UpdateServiceFullPath, FilePathUtility.DOWNLOADS_DIRECTORY);
                var configured = Environment.ExpandEnvironmentVariables(((string)DownloadPath ?? string.Empty).Trim());
                isServiceFolder = string.IsNullOrEmpty(configured) || !Path.IsPathRooted(configured);
                var path = isServiceFolder ? (string.IsNullOrEmpty(configured) ? root : Path.GetFullPath(Path.Combine(root, configured))) : configured;
                if (isServiceFolder && !string.IsNullOrEmpty(configured))
                {
                    var fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
                    isServiceFolder = path.TrimEnd(Path.DirectorySeparatorChar).Equals(fullRoot, StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith(fullRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
                }
                return path;
            }

            /// <summary>
            /// The folder where the service downloads the files of the update plugins (below the download folder).
            /// </summary>
            /// <param name="isServiceFolder">as for <see cref="ServiceUniqueDownloadPath"/></param>
            public static string ServiceUniquePluginDownloadPath(out bool isServiceFolder)
            {
                return Path.Combine(ServiceUniqueDownloadPath(out isServiceFolder), FilePathUtility.PLUGIN_DOWNLOADS_DIRECTORY);
            }

            /// <summary>
            /// Proxy of the downloads.
            /// </summary>
            public static class CustomProxySettings
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(CustomProxySettings));

                /// <summary>
                /// Whether the system's proxy is used rather than the one below.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> UseDefaultProxy
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(UseDefaultProxy)); }
                    set { _ConfigHandler.Set(value, nameof(UseDefaultProxy)); }
                }

                /// <summary>
                /// Proxy host.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<string> Server
                {
                    get { return _ConfigHandler.Get<string>(string.Empty, nameof(Server)); }
                    set { _ConfigHandler.Set(value, nameof(Server)); }
                }

                /// <summary>
                /// Proxy port.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<int?> Port
                {
                    get { return _ConfigHandler.Get<int?>(null, nameof(Port)); }
                    set { _ConfigHandler.Set(value, nameof(Port)); }
                }

                /// <summary>
                /// Whether the proxy needs credentials.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> UseAuthentication
                {
                    get { return _ConfigHandler.Get<bool>(false, nameof(UseAuthentication)); }
                    set { _ConfigHandler.Set(value, nameof(UseAuthentication)); }
                }

                /// <summary>
                /// Whether a failed proxy connection falls back to a direct one.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> EnableProxyFallbackToDirectConnection
                {
                    get { return _ConfigHandler.Get<bool>(false, nameof(EnableProxyFallbackToDirectConnection)); }
                    set { _ConfigHandler.Set(value, nameof(EnableProxyFallbackToDirectConnection)); }
                }

                /// <summary>
                /// Proxy credentials.
                /// </summary>
                public static class ProxyAuthentication
                {
                    private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ProxyAuthentication));

                    /// <summary>
                    /// User name.
                    /// </summary>
                    [ADMXSupported]
                    public static ConfigValue<string> UserName
                    {
                        get { return _ConfigHandler.Get<string>(string.Empty, nameof(UserName)); }
                        set { _ConfigHandler.Set(value, nameof(UserName)); }
                    }

                    /// <summary>
                    /// Password, protected (RemoteSafeguard / ProtectionUtil).
                    /// </summary>
                    [ADMXSupported]
                    public static ConfigValue<string> Credential
                    {
                        get { return _ConfigHandler.Get<string>(string.Empty, nameof(Credential)); }
                        set { _ConfigHandler.Set(value, nameof(Credential)); }
                    }
                }
            }
        }

        /// <summary>
        /// Scheduled (automatic) update.
        /// </summary>
        public static class Schedule
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Schedule));

            /// <summary>
            /// When the scheduled update runs.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<ScheduleModeOption> ScheduleMode
            {
                get { return _ConfigHandler.Get<ScheduleModeOption>(ScheduleModeOption.Automatic, nameof(ScheduleMode)); }
                set { _ConfigHandler.Set(value, nameof(ScheduleMode)); }
            }

            /// <summary>
            /// What it does.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<AutomationModes> AutomationMode
            {
                get { return _ConfigHandler.Get<AutomationModes>(AutomationModes.Notify, nameof(AutomationMode)); }
                set { _ConfigHandler.Set(value, nameof(AutomationMode)); }
            }

            /// <summary>
            /// Time of day it runs.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<DateTime> Time
            {
                get { return _ConfigHandler.Get<DateTime>(DateTime.Today.AddHours(3), nameof(Time)); }
                set { _ConfigHandler.Set(value, nameof(Time)); }
            }

            /// <summary>
            /// Day of a weekly schedule.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<DayOfWeek> DayOfWeek
            {
                get { return _ConfigHandler.Get<DayOfWeek>(global::System.DayOfWeek.Monday, nameof(DayOfWeek)); }
                set { _ConfigHandler.Set(value, nameof(DayOfWeek)); }
            }

            /// <summary>
            /// Day of a monthly schedule.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> DayOfMonth
            {
                get { return _ConfigHandler.Get<string>("1", nameof(DayOfMonth)); }
                set { _ConfigHandler.Set(value, nameof(DayOfMonth)); }
            }

            /// <summary>
            /// How a monthly schedule picks its day.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<MonthlyScheduleModes> MonthlyScheduleMode
            {
                get { return _ConfigHandler.Get<MonthlyScheduleModes>(MonthlyScheduleModes.DayOfMonth, nameof(MonthlyScheduleMode)); }
                set { _ConfigHandler.Set(value, nameof(MonthlyScheduleMode)); }
            }

            /// <summary>
            /// Week of a monthly schedule.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<WeekOfMonthOption> WeekOfMonth
            {
                get { return _ConfigHandler.Get<WeekOfMonthOption>(WeekOfMonthOption.First, nameof(WeekOfMonth)); }
                set { _ConfigHandler.Set(value, nameof(WeekOfMonth)); }
            }

            /// <summary>
            /// Deferral of the install.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<DeferUpdateOption> DeferUpdate
            {
                get { return _ConfigHandler.Get<DeferUpdateOption>(DeferUpdateOption.None, nameof(DeferUpdate)); }
                set { _ConfigHandler.Set(value, nameof(DeferUpdate)); }
            }

            /// <summary>
            /// Whether the install may be deferred.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> InstallationDeferral
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(InstallationDeferral)); }
                set { _ConfigHandler.Set(value, nameof(InstallationDeferral)); }
            }

            /// <summary>
            /// Days between install deferrals.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> DeferralInstallInterval
            {
                get { return _ConfigHandler.Get<string>("1", nameof(DeferralInstallInterval)); }
                set { _ConfigHandler.Set(value, nameof(DeferralInstallInterval)); }
            }

            /// <summary>
            /// Install deferrals allowed.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> DeferralInstallCount
            {
                get { return _ConfigHandler.Get<string>("1", nameof(DeferralInstallCount)); }
                set { _ConfigHandler.Set(value, nameof(DeferralInstallCount)); }
            }

            /// <summary>
            /// Whether the restart may be deferred.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> SystemRestartDeferral
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(SystemRestartDeferral)); }
                set { _ConfigHandler.Set(value, nameof(SystemRestartDeferral)); }
            }

            /// <summary>
            /// Hours between restart deferrals.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> DeferRestartInterval
            {
                get { return _ConfigHandler.Get<string>("1", nameof(DeferRestartInterval)); }
                set { _ConfigHandler.Set(value, nameof(DeferRestartInterval)); }
            }

            /// <summary>
            /// Restart deferrals allowed.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> DeferRestartCount
            {
                get { return _ConfigHandler.Get<string>("1", nameof(DeferRestartCount)); }
                set { _ConfigHandler.Set(value, nameof(DeferRestartCount)); }
            }

            /// <summary>
            /// Whether the system restarts after a forced install.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> EnableForceRestart
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(EnableForceRestart)); }
                set { _ConfigHandler.Set(value, nameof(EnableForceRestart)); }
            }

            /// <summary>
            /// Whether the notifications of the scheduled update are off.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> DisableNotification
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(DisableNotification)); }
                set { _ConfigHandler.Set(value, nameof(DisableNotification)); }
            }
        }

        /// <summary>
        /// Which updates are offered.
        /// </summary>
        public static class UpdateFilter
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateFilter));

            /// <summary>
            /// What the filter applies to.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<FilterApplicableModes> FilterApplicableMode
            {
                get { return _ConfigHandler.Get<FilterApplicableModes>(FilterApplicableModes.ALL, nameof(FilterApplicableMode)); }
                set { _ConfigHandler.Set(value, nameof(FilterApplicableMode)); }
            }

            /// <summary>
            /// Filter by urgency.
            /// </summary>
            public static class RecommendedLevel
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(RecommendedLevel));

                /// <summary>
                /// Urgent updates.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsCriticalUpdatesSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsCriticalUpdatesSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsCriticalUpdatesSelected)); }
                }

                /// <summary>
                /// Security updates.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsSecurityUpdatesSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsSecurityUpdatesSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsSecurityUpdatesSelected)); }
                }

                /// <summary>
                /// Recommended updates.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsRecommendedUpdatesSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsRecommendedUpdatesSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsRecommendedUpdatesSelected)); }
                }

                /// <summary>
                /// Optional updates.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsOptionalUpdatesSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsOptionalUpdatesSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsOptionalUpdatesSelected)); }
                }
            }

            /// <summary>
            /// Filter by type.
            /// </summary>
            public static class UpdateType
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateType));

                /// <summary>
                /// BIOS.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsBiosSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsBiosSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsBiosSelected)); }
                }

                /// <summary>
                /// Firmware.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsFirmwareSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsFirmwareSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsFirmwareSelected)); }
                }

                /// <summary>
                /// Drivers.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsDriverSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsDriverSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsDriverSelected)); }
                }

                /// <summary>
                /// Applications.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsApplicationSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsApplicationSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsApplicationSelected)); }
                }

                /// <summary>
                /// Utilities.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsUtilitySelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsUtilitySelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsUtilitySelected)); }
                }

                /// <summary>
                /// Other types.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsUpdateTypeOtherSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsUpdateTypeOtherSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsUpdateTypeOtherSelected)); }
                }
            }

            /// <summary>
            /// Filter by device category.
            /// </summary>
            public static class DeviceCategory
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DeviceCategory));

                /// <summary>
                /// Audio.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsAudioSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsAudioSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsAudioSelected)); }
                }

                /// <summary>
                /// Chipset.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsChipsetSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsChipsetSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsChipsetSelected)); }
                }

                /// <summary>
                /// Input.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsInputSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsInputSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsInputSelected)); }
                }

                /// <summary>
                /// Network.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsNetworkSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsNetworkSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsNetworkSelected)); }
                }

                /// <summary>
                /// Storage.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsStorageSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsStorageSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsStorageSelected)); }
                }

                /// <summary>
                /// Video.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsVideoSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsVideoSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsVideoSelected)); }
                }

                /// <summary>
                /// Other categories.
                /// </summary>
                [ADMXSupported]
                public static ConfigValue<bool> IsDeviceCategoryOtherSelected
                {
                    get { return _ConfigHandler.Get<bool>(true, nameof(IsDeviceCategoryOtherSelected)); }
                    set { _ConfigHandler.Set(value, nameof(IsDeviceCategoryOtherSelected)); }
                }
            }
        }

        /// <summary>
        /// Advanced driver restore (ADR).
        /// </summary>
        public static class AdvancedDriverRestore
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(AdvancedDriverRestore));

            /// <summary>
            /// Whether ADR is offered.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> IsAdvancedDriverRestoreEnabled
            {
                get { return _ConfigHandler.Get<bool>(true, nameof(IsAdvancedDriverRestoreEnabled)); }
                set { _ConfigHandler.Set(value, nameof(IsAdvancedDriverRestoreEnabled)); }
            }

            /// <summary>
            /// Whether the driver pack comes from the vendor.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<bool> IsCabSourceTorritix
            {
                get { return _ConfigHandler.Get<bool>(true, nameof(IsCabSourceTorritix)); }
                set { _ConfigHandler.Set(value, nameof(IsCabSourceTorritix)); }
            }

            /// <summary>
            /// Driver pack (CAB) used when not from the vendor.
            /// </summary>
            [ADMXSupported]
            public static ConfigValue<string> CabPath
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(CabPath)); }
                set { _ConfigHandler.Set(value, nameof(CabPath)); }
            }
        }
    }
}
