using System;
using System.ComponentModel;
using System.Windows;
using Torritix.Obviria.Configuration;

namespace Torritix.App.Core.Configuration
{
    /// <summary>
    /// Machine-wide settings of the client, kept in the registry (and, when the ADMX policy is installed, in its
    /// policy key for the ADMX-supported ones).
    /// </summary>
    public static class DCUCfg
    {
        /// <summary>The registry key of the client's settings.</summary>
        public const string REGISTRY_STORAGE_CFG_LOCATION = @"HKLM\SOFTWARE\TORRITIX\UpdateService\Clients\CommandUpdate\Preferences\CFG";

        /// <summary>The registry key the ADMX policy writes the client's settings to.</summary>
        public const string ADMX_REGISTRY_STORAGE_CFG_LOCATION = @"HKLM\SOFTWARE\Policies\TORRITIX\UpdateService\Clients\CommandUpdate\Preferences\CFG";

        private const string DEFAULT_FEEDBACK_URL = "https://127.0.0.1/feedback?lang={0}&version={1}&model={2}&tag={3}&bios={4}&os={5}&oslang={6}";

        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DCUCfg));

        /// <summary>Whether the settings are locked (read-only in the client).</summary>
        public static ConfigValue<bool> LockSettings
        {
            get { return _ConfigHandler.Get<bool>(false, nameof(LockSettings)); }
            set { _ConfigHandler.Set(value, nameof(LockSettings)); }
        }

        /// <summary>How the main window opens.</summary>
        public static ConfigValue<WindowState> DefaultWindowState
        {
            get { return _ConfigHandler.Get<WindowState>(WindowState.Normal, nameof(DefaultWindowState)); }
            set { _ConfigHandler.Set(value, nameof(DefaultWindowState)); }
        }

        /// <summary>How long the client waits after start-up before it goes on.</summary>
        public static ConfigValue<TimeSpan> StartupDelay
        {
            get { return _ConfigHandler.Get<TimeSpan>(TimeSpan.Zero, nameof(StartupDelay)); }
            set { _ConfigHandler.Set(value, nameof(StartupDelay)); }
        }

        /// <summary>The feedback page; {0} language, {1} version, {2} model, {3} service tag, {4} BIOS, {5} OS, {6} OS language.</summary>
        public static ConfigValue<string> FeedbackURL
        {
            get { return _ConfigHandler.Get<string>(DEFAULT_FEEDBACK_URL, nameof(FeedbackURL)); }
            set { _ConfigHandler.Set(value, nameof(FeedbackURL)); }
        }

        /// <summary>The column the system details are sorted by.</summary>
        public static ConfigValue<string> SystemDetailsSortColumn
        {
            get { return _ConfigHandler.Get<string>("Name", nameof(SystemDetailsSortColumn)); }
            set { _ConfigHandler.Set(value, nameof(SystemDetailsSortColumn)); }
        }

        /// <summary>The direction the system details are sorted in.</summary>
        public static ConfigValue<ListSortDirection> SystemDetailsSortDirection
        {
            get { return _ConfigHandler.Get<ListSortDirection>(ListSortDirection.Ascending, nameof(SystemDetailsSortDirection)); }
            set { _ConfigHandler.Set(value, nameof(SystemDetailsSortDirection)); }
        }

        /// <summary>The column the update history is sorted by.</summary>
        public static ConfigValue<string> UpdateHistorySortColumn
        {
            get { return _ConfigHandler.Get<string>("Date", nameof(UpdateHistorySortColumn)); }
            set { _ConfigHandler.Set(value, nameof(UpdateHistorySortColumn)); }
        }

        /// <summary>The direction the update history is sorted in.</summary>
        public static ConfigValue<ListSortDirection> UpdateHistorySortDirection
        {
            get { return _ConfigHandler.Get<ListSortDirection>(ListSortDirection.Descending, nameof(UpdateHistorySortDirection)); }
            set { _ConfigHandler.Set(value, nameof(UpdateHistorySortDirection)); }
        }
    }
}
