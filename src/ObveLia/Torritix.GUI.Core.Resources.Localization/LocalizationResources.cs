namespace Torritix.GUI.Core.Resources.Localization
{
    /// <summary>Keys of the localized strings shared by the client's views.</summary>
    public static class LocalizationResources
    {
        /// <summary>Key of the "localDownloadFileLocation" string.</summary>
        public const string LocalDownloadFileLocation = "localDownloadFileLocation";

        /// <summary>Key of the "localInaccessibleFolderLocation" string.</summary>
        public const string LocalInaccessibleFolderLocation = "localInaccessibleFolderLocation";

        /// <summary>Key of the "localValidationWarningHeading" string.</summary>
        public const string LocalValidationWarningHeading = "localValidationWarningHeading";
    }
}
