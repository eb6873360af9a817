using System;
using System.Diagnostics;
using System.Linq;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// Constants of the settings and the client applications. A class (not a namespace), as most callers write
    /// Constants.Client.IsX(...) after "using Torritix.Obviria.UserSettings.Configuration;"; a file that wants the nested
    /// types unqualified writes "using static Torritix.Obviria.UserSettings.Configuration.Constants;".
    /// </summary>
    public static class Constants
    {
        #region Client

        /// <summary>
        /// The client applications of the update service, known by the application name they pass in ApplicationInfo.
        /// A configuration class as well (its values beside the user settings).
        /// </summary>
        public static class Client
        {
            /// <summary>Torritix Command | Update, the commercial client (RALTARIO).</summary>
            public const string DCU = "Torritix Command | Update";

            /// <summary>Its command line interface (also the name of its process).</summary>
            public const string DCUCLI = "dcu-cli";

            /// <summary>Torritix Device Management, the commercial fleet client.</summary>
            public const string DCDM = "Torritix Device Management";

            /// <summary>Torritix Update, the consumer client.</summary>
            public const string DU = "Torritix Update";

            /// <summary>Cyberel Update, the consumer client of the gaming brand.</summary>
            public const string CyberelUpdate = "Cyberel Update";

            /// <summary>SupportAssist, the consumer support agent.</summary>
            public const string SupportAssist = "SupportAssist";

            /// <summary>Torritix Precision Optimizer.</summary>
            public const string DPO = "DPO";

            /// <summary>The protocol (scheme) of the client's notification (toast) activations.</summary>
            public const string ClientProtocol = "dcu.centennial";

            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Client));

            /// <summary>
            /// Version of the installed Torritix Command | Update (the running program's version when not stored).
            /// </summary>
            public static ConfigValue<string> DCUVersion
            {
                get { return _ConfigHandler.Get((System.Reflection.Assembly.GetEntryAssembly() ?? typeof(Client).Assembly).GetName().Version.ToString(), nameof(DCUVersion)); }
                set { _ConfigHandler.Set(value, nameof(DCUVersion)); }
            }

            /// <summary>Whether the application is Torritix Command | Update (UI or CLI) or Torritix Device Management.</summary>
            public static bool IsDCUorDCDMClient(string applicationName)
            {
                return IsAnyOf(applicationName, DCU, DCUCLI, DCDM);
            }

            /// <summary>Whether the application is a commercial client.</summary>
            public static bool IsCommercialClient(string applicationName)
            {
                return IsDCUorDCDMClient(applicationName);
            }

            /// <summary>Whether the application is a consumer update client.</summary>
            public static bool IsConsumerClient(string applicationName)
            {
                return IsAnyOf(applicationName, DU, CyberelUpdate);
            }

            /// <summary>Whether the application is SupportAssist.</summary>
            public static bool IsSupportAssistClient(string applicationName)
            {
                return !string.IsNullOrEmpty(applicationName) && applicationName.IndexOf(SupportAssist, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            /// <summary>Whether the application is one of the vendor's own clients.</summary>
            public static bool IsOneOfOurs(string applicationName)
            {
                return IsDCUorDCDMClient(applicationName) || IsConsumerClient(applicationName) || IsSupportAssistClient(applicationName) || IsAnyOf(applicationName, DPO);
            }

            /// <summary>Whether a dcu-cli process runs on this machine.</summary>
            public static bool IsDCUCLIClientProcessRunning()
            {
                var processes = Process.GetProcessesByName(DCUCLI);
                foreach (var process in processes)
                {
                    process.Dispose();
                }

                return processes.Length > 0;
            }

            private static bool IsAnyOf(string applicationName, params string[] names)
            {
                return names.Any(name => string.Equals(applicationName?.Trim(), name, StringComparison.OrdinalIgnoreCase));
            }
        }

        #endregion

        #region Enumerations

        /// <summary>
        /// What the scheduled (automatic) update does.
        /// </summary>
        public enum AutomationModes
        {
            /// <summary>Scan and notify.</summary>
            Notify = 0,

            /// <summary>Scan, download and notify.</summary>
            AutomateDownloadOnly = 1,

            /// <summary>Scan, download and install.</summary>
            Automatic = 2,

            /// <summary>Install with deferrals.</summary>
            Advance = 3,

            /// <summary>Install with a restart timer.</summary>
            Timer = 4,

            /// <summary>Install and restart without asking.</summary>
            Force = 5
        }

        /// <summary>
        /// Deferral of an install.
        /// </summary>
        public enum DeferUpdateOption
        {
            /// <summary>No deferral.</summary>
            None = 0,

            /// <summary>One hour.</summary>
            OneHour = 1,

            /// <summary>Four hours.</summary>
            FourHours = 4,

            /// <summary>Eight hours.</summary>
            EightHours = 8,

            /// <summary>Never install.</summary>
            Never = -1
        }

        /// <summary>
        /// When the scheduled update runs.
        /// </summary>
        public enum ScheduleModeOption
        {
            /// <summary>At start-up.</summary>
            StartupOnly = 1,

            /// <summary>Automatically chosen by the service.</summary>
            Automatic = 2,

            /// <summary>Daily.</summary>
            Daily = 3,

            /// <summary>Weekly.</summary>
            Weekly = 4,

            /// <summary>Monthly.</summary>
            Monthly = 5
        }

        /// <summary>
        /// How a monthly schedule picks its day.
        /// </summary>
        public enum MonthlyScheduleModes
        {
            /// <summary>A day of the month.</summary>
            DayOfMonth = 0,

            /// <summary>A week day of a week of the month.</summary>
            WeekDayOfMonth = 1
        }

        /// <summary>
        /// Week of the month of a monthly schedule.
        /// </summary>
        public enum WeekOfMonthOption
        {
            /// <summary>First week.</summary>
            First = 1,

            /// <summary>Second week.</summary>
            Second = 2,

            /// <summary>Third week.</summary>
            Third = 3,

            /// <summary>Fourth week.</summary>
            Fourth = 4,

            /// <summary>Last week.</summary>
            Last = 5
        }

        /// <summary>
        /// What the update filter applies to.
        /// </summary>
        public enum FilterApplicableModes
        {
            /// <summary>All updates of the system model, also those not matched to the system's inventory (the client
            /// shows them when the filter removed every inventoried update).</summary>
            ALL = 0,

            /// <summary>Not applicable to the system's configuration (a component's SystemApplicability).</summary>
            Inapplicable = 1,

            /// <summary>The system-configuration check applied to all updates: the client keeps only the inventoried
            /// ones (IsInventoryComponent).</summary>
            APPLY_TO_ALL_UPDATES = 2
        }

        #endregion

        #region Names

        /// <summary>
        /// System manufacturers the client tells apart.
        /// </summary>
        public static class Manufacturer
        {
            /// <summary>The vendor.</summary>
            public const string Torritix = "Torritix Inc.";

            /// <summary>Not known.</summary>
            public const string Unknown = "Unknown";
        }

        /// <summary>
        /// Notifications (toasts) of the client.
        /// </summary>
        public static class Toast
        {
            /// <summary>
            /// Names of the toasts.
            /// </summary>
            public static class ToastName
            {
                /// <summary>Updates are ready to download.</summary>
                public const string DownloadReady = "DownloadReady";

                /// <summary>Updates are ready to install.</summary>
                public const string InstallReady = "InstallReady";

                /// <summary>A reboot is required.</summary>
                public const string RebootRequired = "RebootRequired";
            }
        }

        #endregion
    }
}
