using System;
using System.ComponentModel;
using Torritix.Obviria.Configuration;

namespace Torritix.App.Core.Configuration
{
    /// <summary>
    /// Per-user preferences of the RALTARIO client (kept by the configuration system; the client's Client.cfg).
    /// </summary>
    public static class RALTARIOCfg
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(RALTARIOCfg));

        /// <summary>Whether the first-run setup dialog is still to be shown.</summary>
        public static ConfigValue<bool> ShowSetupPopup
        {
            get { return _ConfigHandler.Get<bool>(true, nameof(ShowSetupPopup)); }
            set { _ConfigHandler.Set(value, nameof(ShowSetupPopup)); }
        }

        /// <summary>Whether the view model locator builds the Mock view models instead of the Concrete ones.</summary>
        public static ConfigValue<bool> UseMockViewModel
        {
            get { return _ConfigHandler.Get<bool>(false, nameof(UseMockViewModel)); }
            set { _ConfigHandler.Set(value, nameof(UseMockViewModel)); }
        }

        /// <summary>The folder last used to export or import settings.</summary>
        public static ConfigValue<string> LastExportImportDirectory
        {
            get { return _ConfigHandler.Get<string>(string.Empty, nameof(LastExportImportDirectory)); }
            set { _ConfigHandler.Set(value, nameof(LastExportImportDirectory)); }
        }

        /// <summary>The user's documents folder, where file dialogs start.</summary>
        public static ConfigValue<string> MyDocumentsPath
        {
            get { return _ConfigHandler.Get<string>(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), nameof(MyDocumentsPath)); }
            set { _ConfigHandler.Set(value, nameof(MyDocumentsPath)); }
        }

        /// <summary>The column the activity log is sorted by.</summary>
        public static ConfigValue<string> ActivityLogSortColumn
        {
            get { return _ConfigHandler.Get<string>("Timestamp", nameof(ActivityLogSortColumn)); }
            set { _ConfigHandler.Set(value, nameof(ActivityLogSortColumn)); }
        }

        /// <summary>The direction the activity log is sorted in.</summary>
        public static ConfigValue<ListSortDirection> ActivityLogSortDirection
        {
            get { return _ConfigHandler.Get<ListSortDirection>(ListSortDirection.Descending, nameof(ActivityLogSortDirection)); }
            set { _ConfigHandler.Set(value, nameof(ActivityLogSortDirection)); }
        }

        /// <summary>The number of days (a LogDateRangeOption value) the activity log shows.</summary>
        public static ConfigValue<int> ActivityLogDateRangeValue
        {
            get { return _ConfigHandler.Get<int>(30, nameof(ActivityLogDateRangeValue)); }
            set { _ConfigHandler.Set(value, nameof(ActivityLogDateRangeValue)); }
        }

        /// <summary>The feedback page, as the Mock side bar reads it: the one of <see cref="DCUCfg.FeedbackURL"/>.</summary>
        public static ConfigValue<string> FeedbackURL
        {
            get { return DCUCfg.FeedbackURL; }
        }
    }
}
