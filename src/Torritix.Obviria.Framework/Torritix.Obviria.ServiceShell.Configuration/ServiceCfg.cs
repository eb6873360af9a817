using System;
using System.IO;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The service's persisted state and settings, kept (once configured by the service and its clients) in
    /// HKLM\SOFTWARE\TORRITIX\UpdateService\Service; a nested class is a sub key of the same name.
    /// </summary>
    public static partial class ServiceCfg
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ServiceCfg));

        /// <summary>
        /// Folder the service is installed in; empty for the folder of the running executable.
        /// </summary>
        public static ConfigValue<string> InstallPath
        {
            get { return _ConfigHandler.Get<string>(string.Empty, nameof(InstallPath)); }
            set { _ConfigHandler.Set(value, nameof(InstallPath)); }
        }

        /// <summary>
        /// Whether the shell registers every module of its Service folder at start.
        /// </summary>
        public static ConfigValue<bool> RegisterAllModulesUponStartup
        {
            get { return _ConfigHandler.Get<bool>(true, nameof(RegisterAllModulesUponStartup)); }
            set { _ConfigHandler.Set(value, nameof(RegisterAllModulesUponStartup)); }
        }

        /// <summary>
        /// Largest size of a service log file, in bytes.
        /// </summary>
        public static ConfigValue<int> LogFileMaxSize
        {
            get { return _ConfigHandler.Get<int>(10 * 1024 * 1024, nameof(LogFileMaxSize)); }
            set { _ConfigHandler.Set(value, nameof(LogFileMaxSize)); }
        }

        /// <summary>
        /// Number of rolled service log files kept.
        /// </summary>
        public static ConfigValue<int> LogFileMaxCount
        {
            get { return _ConfigHandler.Get<int>(5, nameof(LogFileMaxCount)); }
            set { _ConfigHandler.Set(value, nameof(LogFileMaxCount)); }
        }

        /// <summary>
        /// Version of the update module at its last start.
        /// </summary>
        public static ConfigValue<string> LastServiceStartVersion
        {
            get { return _ConfigHandler.Get<string>(string.Empty, nameof(LastServiceStartVersion)); }
            set { _ConfigHandler.Set(value, nameof(LastServiceStartVersion)); }
        }

        /// <summary>
        /// Time of the last scan for updates.
        /// </summary>
        public static ConfigValue<DateTime> LastCheckTimestamp
        {
            get { return _ConfigHandler.Get<DateTime>(DateTime.MinValue, nameof(LastCheckTimestamp)); }
            set { _ConfigHandler.Set(value, nameof(LastCheckTimestamp)); }
        }

        /// <summary>
        /// Time of the last apply of updates.
        /// </summary>
        public static ConfigValue<DateTime> LastUpdateTimestamp
        {
            get { return _ConfigHandler.Get<DateTime>(DateTime.MinValue, nameof(LastUpdateTimestamp)); }
            set { _ConfigHandler.Set(value, nameof(LastUpdateTimestamp)); }
        }

        /// <summary>
        /// Time stamp of the newest catalog seen.
        /// </summary>
        public static ConfigValue<DateTime> CatalogTimestamp
        {
            get { return _ConfigHandler.Get<DateTime>(DateTime.MinValue, nameof(CatalogTimestamp)); }
            set { _ConfigHandler.Set(value, nameof(CatalogTimestamp)); }
        }

        /// <summary>
        /// Location of the catalog used by the last scan.
        /// </summary>
        public static ConfigValue<string> PreviousCatalogPath
        {
            get { return _ConfigHandler.Get<string>(string.Empty, nameof(PreviousCatalogPath)); }
            set { _ConfigHandler.Set(value, nameof(PreviousCatalogPath)); }
        }

        /// <summary>
        /// Whether plain (unsigned) XML catalogs are accepted.
        /// </summary>
        public static ConfigValue<bool> IsXMLEnabled
        {
            get { return _ConfigHandler.Get<bool>(false, nameof(IsXMLEnabled)); }
            set { _ConfigHandler.Set(value, nameof(IsXMLEnabled)); }
        }

        /// <summary>
        /// Boot time (UTC) of the session in which a reboot became required; MinValue for none.
        /// </summary>
        public static ConfigValue<DateTime> RequiredRebootPending
        {
            get { return _ConfigHandler.Get<DateTime>(DateTime.MinValue, nameof(RequiredRebootPending)); }
            set { _ConfigHandler.Set(value, nameof(RequiredRebootPending)); }
        }

        /// <summary>
        /// Time a reboot for prescribed (mandatory) updates became pending.
        /// </summary>
        public static ConfigValue<DateTime> PrescribedUpdateRebootPending
        {
            get { return _ConfigHandler.Get<DateTime>(DateTime.MinValue, nameof(PrescribedUpdateRebootPending)); }
            set { _ConfigHandler.Set(value, nameof(PrescribedUpdateRebootPending)); }
        }

        /// <summary>
        /// Folder (relative) of the inventory collector.
        /// </summary>
        public static ConfigValue<string> ICRootDir
        {
            get { return _ConfigHandler.Get<string>("InvColPC", nameof(ICRootDir)); }
            set { _ConfigHandler.Set(value, nameof(ICRootDir)); }
        }

        /// <summary>
        /// Path of the inventory collector's executable, relative to the install folder.
        /// </summary>
        public static ConfigValue<string> ICHostExecutablePath
        {
            get { return _ConfigHandler.Get<string>(Path.Combine("InvColPC", "InvColPC.exe"), nameof(ICHostExecutablePath)); }
            set { _ConfigHandler.Set(value, nameof(ICHostExecutablePath)); }
        }

        /// <summary>
        /// Version of the inventory collector (or its manifest) last installed.
        /// </summary>
        public static ConfigValue<string> LastICVersion
        {
            get { return _ConfigHandler.Get<string>("0.0.0.0", nameof(LastICVersion)); }
            set { _ConfigHandler.Set(value, nameof(LastICVersion)); }
        }

        /// <summary>
        /// Whether the proxy address is not checked before a download.
        /// </summary>
        public static ConfigValue<bool> DisableProxyCheck
        {
            get { return _ConfigHandler.Get<bool>(false, nameof(DisableProxyCheck)); }
            set { _ConfigHandler.Set(value, nameof(DisableProxyCheck)); }
        }

        /// <summary>
        /// Whether the host of a download location is not checked.
        /// </summary>
        public static ConfigValue<bool> DisableHostCheck
        {
            get { return _ConfigHandler.Get<bool>(false, nameof(DisableHostCheck)); }
            set { _ConfigHandler.Set(value, nameof(DisableHostCheck)); }
        }

        /// <summary>
        /// Whether the hash of a custom catalog is not checked.
        /// </summary>
        public static ConfigValue<bool> DisableCustomCatalogHashValueCheck
        {
            get { return _ConfigHandler.Get<bool>(false, nameof(DisableCustomCatalogHashValueCheck)); }
            set { _ConfigHandler.Set(value, nameof(DisableCustomCatalogHashValueCheck)); }
        }

        /// <summary>
        /// Folder of the demo mode's resources.
        /// </summary>
        public static ConfigValue<string> DemoModeResourceLocation
        {
            get { return _ConfigHandler.Get<string>(string.Empty, nameof(DemoModeResourceLocation)); }
            set { _ConfigHandler.Set(value, nameof(DemoModeResourceLocation)); }
        }

        /// <summary>
        /// Demo mode: the service answers from prepared files.
        /// </summary>
        public static class DemoMode
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DemoMode));

            /// <summary>
            /// Whether demo mode is on.
            /// </summary>
            public static ConfigValue<bool> IsEnabled
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(IsEnabled)); }
                set { _ConfigHandler.Set(value, nameof(IsEnabled)); }
            }

            /// <summary>
            /// Inventory XML file used in demo mode.
            /// </summary>
            public static ConfigValue<string> InventoryFile
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(InventoryFile)); }
                set { _ConfigHandler.Set(value, nameof(InventoryFile)); }
            }
        }

        /// <summary>
        /// Precedence catalog used instead of the online one.
        /// </summary>
        public static class PrecedenceDemoMode
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(PrecedenceDemoMode));

            /// <summary>
            /// Path of the precedence catalog; empty for the online one.
            /// </summary>
            public static string PrecedenceCatalogFile
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(PrecedenceCatalogFile)); }
                set { _ConfigHandler.Set<string>(value, nameof(PrecedenceCatalogFile)); }
            }
        }

        /// <summary>
        /// Applicability (scan result) caching.
        /// </summary>
        public static class Applicability
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Applicability));

            /// <summary>
            /// How long a scan result, an inventory and a downloaded catalog stay valid.
            /// </summary>
            public static ConfigValue<TimeSpan> CacheTimeoutPeriod
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromHours(1), nameof(CacheTimeoutPeriod)); }
                set { _ConfigHandler.Set(value, nameof(CacheTimeoutPeriod)); }
            }
        }

        /// <summary>
        /// WCF timeouts of the services a module hosts.
        /// </summary>
        public static class Service
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Service));

            /// <summary>
            /// Open timeout.
            /// </summary>
            public static ConfigValue<TimeSpan> OpenTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(1), nameof(OpenTimeout)); }
                set { _ConfigHandler.Set(value, nameof(OpenTimeout)); }
            }

            /// <summary>
            /// Close timeout.
            /// </summary>
            public static ConfigValue<TimeSpan> CloseTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(1), nameof(CloseTimeout)); }
                set { _ConfigHandler.Set(value, nameof(CloseTimeout)); }
            }

            /// <summary>
            /// Receive timeout.
            /// </summary>
            public static ConfigValue<TimeSpan> ReceiveTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(10), nameof(ReceiveTimeout)); }
                set { _ConfigHandler.Set(value, nameof(ReceiveTimeout)); }
            }

            /// <summary>
            /// Send timeout.
            /// </summary>
            public static ConfigValue<TimeSpan> SendTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(10), nameof(SendTimeout)); }
                set { _ConfigHandler.Set(value, nameof(SendTimeout)); }
            }
        }

        /// <summary>
        /// WCF timeouts of the shell's module container endpoint.
        /// </summary>
        public static class ModuleContainer
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ModuleContainer));

            /// <summary>
            /// Open timeout.
            /// </summary>
            public static ConfigValue<TimeSpan> OpenTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(1), nameof(OpenTimeout)); }
                set { _ConfigHandler.Set(value, nameof(OpenTimeout)); }
            }

            /// <summary>
            /// Close timeout.
            /// </summary>
            public static ConfigValue<TimeSpan> CloseTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(1), nameof(CloseTimeout)); }
                set { _ConfigHandler.Set(value, nameof(CloseTimeout)); }
            }

            /// <summary>
            /// Receive timeout.
            /// </summary>
            public static ConfigValue<TimeSpan> ReceiveTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(10), nameof(ReceiveTimeout)); }
                set { _ConfigHandler.Set(value, nameof(ReceiveTimeout)); }
            }

            /// <summary>
            /// Send timeout.
            /// </summary>
            public static ConfigValue<TimeSpan> SendTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(10), nameof(SendTimeout)); }
                set { _ConfigHandler.Set(value, nameof(SendTimeout)); }
            }
        }

        /// <summary>
        /// Module loader settings.
        /// </summary>
        public static class Loader
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Loader));

            /// <summary>
            /// Time an unused module stays loaded.
            /// </summary>
            public static ConfigValue<TimeSpan> IdleTimeout
            {
                get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.FromMinutes(10), nameof(IdleTimeout)); }
                set { _ConfigHandler.Set(value, nameof(IdleTimeout)); }
            }
        }

        /// <summary>
        /// Service side settings.
        /// </summary>
        public static class Settings
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Settings));

            /// <summary>
            /// Delay before a new update is offered (ring deployment); -1 until assigned.
            /// </summary>
            public static ConfigValue<int> InstallDelayInDays
            {
                get { return _ConfigHandler.Get<int>(-1, nameof(InstallDelayInDays)); }
                set { _ConfigHandler.Set(value, nameof(InstallDelayInDays)); }
            }
        }

        /// <summary>
        /// Telemetry state.
        /// </summary>
        public static class Eventing
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Eventing));

            /// <summary>
            /// Ring id sent once to telemetry; -1 until assigned.
            /// </summary>
            public static ConfigValue<int> RingId
            {
                get { return _ConfigHandler.Get<int>(-1, nameof(RingId)); }
                set { _ConfigHandler.Set(value, nameof(RingId)); }
            }

            /// <summary>
            /// JSON list of the client applications already reported.
            /// </summary>
            public static ConfigValue<string> ClientApps
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(ClientApps)); }
                set { _ConfigHandler.Set(value, nameof(ClientApps)); }
            }

            /// <summary>
            /// JSON list of the self-update packages installed.
            /// </summary>
            public static ConfigValue<string> SelfUpdateInfo
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(SelfUpdateInfo)); }
                set { _ConfigHandler.Set(value, nameof(SelfUpdateInfo)); }
            }

            /// <summary>
            /// JSON of the last BIOS update.
            /// </summary>
            public static ConfigValue<string> BiosUpdatedInfo
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(BiosUpdatedInfo)); }
                set { _ConfigHandler.Set(value, nameof(BiosUpdatedInfo)); }
            }
        }

        /// <summary>
        /// Best known configuration (BKC) state.
        /// </summary>
        public static class BestKnownCfg
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(BestKnownCfg));

            /// <summary>
            /// Whether the system matched its best known configuration at the last scan.
            /// </summary>
            public static ConfigValue<bool> BkcCompliant
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(BkcCompliant)); }
                set { _ConfigHandler.Set(value, nameof(BkcCompliant)); }
            }

            /// <summary>
            /// BKC penetration rate of the last scan.
            /// </summary>
            public static ConfigValue<string> PenetrationRate
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(PenetrationRate)); }
                set { _ConfigHandler.Set(value, nameof(PenetrationRate)); }
            }

            /// <summary>
            /// JSON list of the BKC updates not installed.
            /// </summary>
            public static ConfigValue<string> NotInstalledBkcUpdatesJson
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(NotInstalledBkcUpdatesJson)); }
                set { _ConfigHandler.Set(value, nameof(NotInstalledBkcUpdatesJson)); }
            }
        }

        /// <summary>
        /// User names seen by the service (obfuscated in the logs).
        /// </summary>
        public static class UserNameTracking
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UserNameTracking));

            /// <summary>
            /// The user names.
            /// </summary>
            public static ConfigValue<string[]> UserNames
            {
                get { return _ConfigHandler.Get<string[]>(new string[0], nameof(UserNames)); }
                set { _ConfigHandler.Set(value, nameof(UserNames)); }
            }

            /// <summary>
            /// Adds a user name to <see cref="UserNames"/> when not yet there.
            /// </summary>
            public static void AddUserName(string userName)
            {
                if (string.IsNullOrWhiteSpace(userName))
                {
                    return;
                }

                var names = (string[])UserNames ?? new string[0];
                if (!names.Contains(userName, StringComparer.OrdinalIgnoreCase))
                {
                    UserNames = names.Concat(new[] { userName }).ToArray();
                }
            }
        }

        /// <summary>
        /// Scheduled (automatic) update state.
        /// </summary>
        public static class UpdateScheduler
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateScheduler));

            /// <summary>
            /// File of the scheduler's events.
            /// </summary>
            public static ConfigValue<string> ServiceSchedulerStorageFullPath
            {
                get { return _ConfigHandler.Get<string>(Path.Combine(FilePathUtility.UpdateServiceFullPath, "Scheduler", "ServiceScheduler.xml"), nameof(ServiceSchedulerStorageFullPath)); }
                set { _ConfigHandler.Set(value, nameof(ServiceSchedulerStorageFullPath)); }
            }

            /// <summary>
            /// JSON list of the operations interrupted (suspended) for a later resume.
            /// </summary>
            public static ConfigValue<string> InterruptedOperations
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(InterruptedOperations)); }
                set { _ConfigHandler.Set(value, nameof(InterruptedOperations)); }
            }

            /// <summary>
            /// JSON of the updates downloaded and waiting for their install.
            /// </summary>
            public static ConfigValue<string> PendingInstallPackages
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(PendingInstallPackages)); }
                set { _ConfigHandler.Set(value, nameof(PendingInstallPackages)); }
            }

            /// <summary>
            /// Base download location of the pending updates.
            /// </summary>
            public static ConfigValue<string> BaseDownloadLocationForPendingUpdates
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(BaseDownloadLocationForPendingUpdates)); }
                set { _ConfigHandler.Set(value, nameof(BaseDownloadLocationForPendingUpdates)); }
            }

            /// <summary>
            /// Release ids of the self-updates installed.
            /// </summary>
            public static ConfigValue<string[]> SelfUpdateInstalledReleaseIdArray
            {
                get { return _ConfigHandler.Get<string[]>(null, nameof(SelfUpdateInstalledReleaseIdArray)); }
                set { _ConfigHandler.Set(value, nameof(SelfUpdateInstalledReleaseIdArray)); }
            }

            /// <summary>
            /// Whether the running self-update was started by the scheduler.
            /// </summary>
            public static ConfigValue<bool> IsScheduledSelfUpdate
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(IsScheduledSelfUpdate)); }
                set { _ConfigHandler.Set(value, nameof(IsScheduledSelfUpdate)); }
            }

            /// <summary>
            /// Process id of the running self-update installer.
            /// </summary>
            public static ConfigValue<int> SelfUpdatePID
            {
                get { return _ConfigHandler.Get<int>(0, nameof(SelfUpdatePID)); }
                set { _ConfigHandler.Set(value, nameof(SelfUpdatePID)); }
            }

            /// <summary>
            /// Whether BitLocker is suspended before the next reboot.
            /// </summary>
            public static ConfigValue<bool> SuspendBitLockerBeforeReboot
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(SuspendBitLockerBeforeReboot)); }
                set { _ConfigHandler.Set(value, nameof(SuspendBitLockerBeforeReboot)); }
            }

            /// <summary>
            /// Whether a reboot for mandatory updates is pending.
            /// </summary>
            public static ConfigValue<bool> IsMandatoryUpdatesRebootPending
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(IsMandatoryUpdatesRebootPending)); }
                set { _ConfigHandler.Set(value, nameof(IsMandatoryUpdatesRebootPending)); }
            }

            /// <summary>
            /// Whether an audio driver install is running.
            /// </summary>
            public static ConfigValue<bool> IsAudioInstallationRunning
            {
                get { return _ConfigHandler.Get<bool>(false, nameof(IsAudioInstallationRunning)); }
                set { _ConfigHandler.Set(value, nameof(IsAudioInstallationRunning)); }
            }

            /// <summary>
            /// Deadline ("MM/dd HH:mm") of the deferred restart.
            /// </summary>
            public static ConfigValue<string> MaximumDeferralRestartTime
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(MaximumDeferralRestartTime)); }
                set { _ConfigHandler.Set(value, nameof(MaximumDeferralRestartTime)); }
            }

            /// <summary>
            /// JSON list of the restart deferral notification times.
            /// </summary>
            public static ConfigValue<string> RestartDeferralTimestamps
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(RestartDeferralTimestamps)); }
                set { _ConfigHandler.Set(value, nameof(RestartDeferralTimestamps)); }
            }

            /// <summary>
            /// Restart deferrals left.
            /// </summary>
            public static ConfigValue<int> RestartDeferralRemaining
            {
                get { return _ConfigHandler.Get<int>(0, nameof(RestartDeferralRemaining)); }
                set { _ConfigHandler.Set(value, nameof(RestartDeferralRemaining)); }
            }

            /// <summary>
            /// Deadline of the deferred install.
            /// </summary>
            public static ConfigValue<string> MaximumDeferralInstallTime
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(MaximumDeferralInstallTime)); }
                set { _ConfigHandler.Set(value, nameof(MaximumDeferralInstallTime)); }
            }

            /// <summary>
            /// Days between install deferral notifications.
            /// </summary>
            public static ConfigValue<int> DeferralInstallInterval
            {
                get { return _ConfigHandler.Get<int>(0, nameof(DeferralInstallInterval)); }
                set { _ConfigHandler.Set(value, nameof(DeferralInstallInterval)); }
            }

            /// <summary>
            /// JSON list of the install deferral notification times.
            /// </summary>
            public static ConfigValue<string> DeferralNotificationsTimestamp
            {
                get { return _ConfigHandler.Get<string>(string.Empty, nameof(DeferralNotificationsTimestamp)); }
                set { _ConfigHandler.Set(value, nameof(DeferralNotificationsTimestamp)); }
            }

            /// <summary>
            /// Remind-me-later interval of the prescribed update reboot.
            /// </summary>
            public static ConfigValue<PrescribedRemindMeLaterInterval> PrescribedRemindMeLaterIntervalMinutes
            {
                get { return _ConfigHandler.Get<PrescribedRemindMeLaterInterval>(PrescribedRemindMeLaterInterval.FiftyFiveMinutes, nameof(PrescribedRemindMeLaterIntervalMinutes)); }
                set { _ConfigHandler.Set(value, nameof(PrescribedRemindMeLaterIntervalMinutes)); }
            }

            /// <summary>
            /// Notification deferred until a user session can show it.
            /// </summary>
            public static ConfigValue<PendingNotification> PendingNotification
            {
                get { return _ConfigHandler.Get<PendingNotification>(null, nameof(PendingNotification)); }
                set { _ConfigHandler.Set(value, nameof(PendingNotification)); }
            }

            /// <summary>
            /// State of the automatic update.
            /// </summary>
            public static ConfigValue<AutoUpdateState> CurrentUpdateState
            {
                get { return _ConfigHandler.Get<AutoUpdateState>(AutoUpdateState.None, nameof(CurrentUpdateState)); }
                set { _ConfigHandler.Set(value, nameof(CurrentUpdateState)); }
            }

            /// <summary>
            /// The client application that receives the scheduler's notifications.
            /// </summary>
            public static class ApplicationInfo
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ApplicationInfo));

                /// <summary>
                /// Executable (or URI) notified by the scheduler.
                /// </summary>
                public static ConfigValue<string> NotificationUri
                {
                    get { return _ConfigHandler.Get<string>(string.Empty, nameof(NotificationUri)); }
                    set { _ConfigHandler.Set(value, nameof(NotificationUri)); }
                }
            }
        }
    }
}
