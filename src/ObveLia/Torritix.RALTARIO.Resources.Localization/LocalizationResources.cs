namespace Torritix.RALTARIO.Resources.Localization
{
    /// <summary>Keys of the client's localized strings (Resources/Localization/Strings*.xaml) used by the settings views.</summary>
    public static class LocalizationResources
    {
        /// <summary>Key of the "localOverwriteWarningHeading" string.</summary>
        public const string LocalOverwriteWarningHeading = "localOverwriteWarningHeading";

        /// <summary>Key of the "localOverwriteWarningMessage" string.</summary>
        public const string LocalOverwriteWarningMessage = "localOverwriteWarningMessage";

        /// <summary>Key of the "localSettingsDefaultExt" string.</summary>
        public const string LocalSettingsDefaultExt = "localSettingsDefaultExt";

        /// <summary>Key of the "localSettingsDefaultFileFilter" string.</summary>
        public const string LocalSettingsDefaultFileFilter = "localSettingsDefaultFileFilter";

        /// <summary>Key of the "localSettingsDefaultFileName" string.</summary>
        public const string LocalSettingsDefaultFileName = "localSettingsDefaultFileName";

        /// <summary>Key of the "localSettingsExportDialogTitle" string.</summary>
        public const string LocalSettingsExportDialogTitle = "localSettingsExportDialogTitle";

        /// <summary>Key of the "localSettingsImportDialogTitle" string.</summary>
        public const string LocalSettingsImportDialogTitle = "localSettingsImportDialogTitle";

        /// <summary>Key of the "localUnsavedChangesWarningHeading" string.</summary>
        public const string LocalUnsavedChangesWarningHeading = "localUnsavedChangesWarningHeading";

        /// <summary>Key of the "localUnsavedChangesWarningMessage" string.</summary>
        public const string LocalUnsavedChangesWarningMessage = "localUnsavedChangesWarningMessage";

        /// <summary>Key of the "localValidationWarningHeading" string.</summary>
        public const string LocalValidationWarningHeading = "localValidationWarningHeading";

        /// <summary>Key of the "localValidationWarningMessage" string.</summary>
        public const string LocalValidationWarningMessage = "localValidationWarningMessage";
    }
}
