namespace Torritix.DCF.UA.Bradbury.API.Interfaces.Enums
{
    /// <summary>
    /// Result of applying one update (mirror of Torritix.Obviria.Update.ExtensibleApplyResultCode, same values);
    /// UnknownCode stands for a value this mirror does not know.
    /// </summary>
    public enum ExtensibleApplyResultCode
    {
        Success = 0,
        SuccessReboot,
        RebootPending,
        SuccessAgentRestartRequired,
        Info,
        NeedsReboot,
        NeedsSelfUpdateToAgentInstall,
        Failed,
        Skipped,
        Unattempted,
        CaughtUserCancellation,
        SuspendedDueToUserActivity,
        SystemSuspended,
        NotApplicable,
        NotApplicableCertificate,
        NotApplicableTrustedSource,
        NotOnLocalSystemOrCatalog,
        NMinusIndexCatalogDowngradeNotAllowed,
        DownloadError,
        FileNotFoundError,
        FileAccessDeniedError,
        HashValidationFailedError,
        SignatureValidationFailedError,
        MissingDependencyError,
        ERR_SOFT_DEPENDENCY_FAILURE,
        BiosPasswordIncorrect,
        MISSING_REQUIRED_PASSWORD,
        BIOS_AUTHFAILURE_FILE,
        BIOS_AIC_FAILURE,
        BITLOCKER,
        POWERADAPTER_ERROR,
        UnknownCode = int.MaxValue
    }
}
