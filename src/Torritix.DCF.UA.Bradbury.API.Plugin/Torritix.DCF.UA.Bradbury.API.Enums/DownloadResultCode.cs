namespace Torritix.DCF.UA.Bradbury.API.Enums
{
    /// <summary>
    /// Result of downloading one update (mirror of Torritix.Obviria.Update.DownloadResultCode, same values).
    /// </summary>
    public enum DownloadResultCode
    {
        NoError = 0,
        Canceled,
        Paused,
        SuspendedDownloading,
        SuspendedDueToUserActivity,
        FileDownloadError,
        ErrorLocatingPayload,
        ErrorCopyingFileFromCache,
        PackageValidationFailure,
        FileContentInvalid,
        FileSignatureInvalid,
        PasswordMissingAdminIssue,
        NotOnLocalSystemOrCatalog,
        NMinusIndexCatalogDowngradeNotAllowed
    }
}
