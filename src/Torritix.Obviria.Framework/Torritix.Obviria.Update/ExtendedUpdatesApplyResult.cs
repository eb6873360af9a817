using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Outcome of installing one update package. The members without [EnumMember] are the other names the
    /// operations and the client use for a code; declared in order of value, each stands where Enum.ToString (a
    /// binary search over the declared values) still gives the contract's name.
    /// </summary>
    [DataContract]
    [Serializable]
    public enum ExtensibleApplyResultCode
    {
        SUCCESS = Success,
        [EnumMember] Success = 0,
        Reboot = SuccessReboot,
        SuccessRebootRequired = SuccessReboot,
        [EnumMember] SuccessReboot = 1,
        SUCCESS_REQUIRES_REBOOT = SuccessReboot,
        SUCCESS_IN_PRE_OS = SuccessReboot,
        [EnumMember] RebootPending,
        [EnumMember] SuccessAgentRestartRequired,
        [EnumMember] Info,
        [EnumMember] NeedsReboot,
        [EnumMember] NeedsSelfUpdateToAgentInstall,
        Failure = Failed,
        FAILURE = Failed,
        [EnumMember] Failed = 7,
        [EnumMember] Skipped,
        [EnumMember] Unattempted,
        [EnumMember] CaughtUserCancellation,
        CANCEL = CaughtUserCancellation,
        [EnumMember] SuspendedDueToUserActivity,
        [EnumMember] SystemSuspended,
        [EnumMember] NotApplicable,
        [EnumMember] NotApplicableCertificate,
        [EnumMember] NotApplicableTrustedSource,
        [EnumMember] NotOnLocalSystemOrCatalog,
        [EnumMember] NMinusIndexCatalogDowngradeNotAllowed,
        [EnumMember] DownloadError,
        [EnumMember] FileNotFoundError,
        FILENOTFOUND_ERROR = FileNotFoundError,
        [EnumMember] FileAccessDeniedError,
        [EnumMember] HashValidationFailedError,
        [EnumMember] SignatureValidationFailedError,
        [EnumMember] MissingDependencyError,
        [EnumMember] ERR_SOFT_DEPENDENCY_FAILURE,
        ERR_BIOS_PASSWORD_INCORRECT = BiosPasswordIncorrect,
        [EnumMember] BiosPasswordIncorrect = 25,
        [EnumMember] MISSING_REQUIRED_PASSWORD,
        [EnumMember] BIOS_AUTHFAILURE_FILE,
        [EnumMember] BIOS_AIC_FAILURE,
        [EnumMember] BITLOCKER,
        [EnumMember] POWERADAPTER_ERROR
    }

    /// <summary>
    /// Reads what an <see cref="ExtensibleApplyResultCode"/> means for the package and the system.
    /// </summary>
    public struct ApplyResultCodeUnit
    {
        private readonly ExtensibleApplyResultCode _Code;

        public ApplyResultCodeUnit(ExtensibleApplyResultCode code)
        {
            _Code = code;
        }

        /// <summary>
        /// The package is on the system (installed now, staged for the next boot, or installed and rebooting).
        /// </summary>
        public bool IsPackageInstalled
        {
            get
            {
                switch (_Code)
                {
                    case ExtensibleApplyResultCode.Success:
                    case ExtensibleApplyResultCode.SuccessReboot:
                    case ExtensibleApplyResultCode.RebootPending:
                    case ExtensibleApplyResultCode.SuccessAgentRestartRequired:
                    case ExtensibleApplyResultCode.Info:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The installation completes only after a restart of the system.
        /// </summary>
        public bool IsRebootRequired
        {
            get
            {
                switch (_Code)
                {
                    case ExtensibleApplyResultCode.SuccessReboot:
                    case ExtensibleApplyResultCode.RebootPending:
                    case ExtensibleApplyResultCode.NeedsReboot:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The installation was put off because the user was active.
        /// </summary>
        public bool IsInterruptedByUserActivity
        {
            get { return _Code == ExtensibleApplyResultCode.SuspendedDueToUserActivity; }
        }

        /// <summary>
        /// The installation was attempted and did not succeed (not installed, and not put off, skipped, canceled or
        /// not applicable).
        /// </summary>
        public bool IsFailed
        {
            get
            {
                switch (_Code)
                {
                    case ExtensibleApplyResultCode.NeedsReboot:
                    case ExtensibleApplyResultCode.NeedsSelfUpdateToAgentInstall:
                    case ExtensibleApplyResultCode.Skipped:
                    case ExtensibleApplyResultCode.Unattempted:
                    case ExtensibleApplyResultCode.CaughtUserCancellation:
                    case ExtensibleApplyResultCode.SuspendedDueToUserActivity:
                    case ExtensibleApplyResultCode.SystemSuspended:
                    case ExtensibleApplyResultCode.NotApplicable:
                    case ExtensibleApplyResultCode.NotApplicableCertificate:
                    case ExtensibleApplyResultCode.NotApplicableTrustedSource:
                    case ExtensibleApplyResultCode.NotOnLocalSystemOrCatalog:
                        return false;
                    default:
                        return !IsPackageInstalled;
                }
            }
        }
    }

    /// <summary>
    /// Apply result of one update package.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ExtensibleUpdateComponentApplyResult
    {
        public ExtensibleUpdateComponentApplyResult()
        {
        }

        public ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            Code = code;
            UpdateComponent = updateComponent;
        }

        [DataMember(Name = "ExtensibleCodeInt")]
        public ExtensibleApplyResultCode Code { get; protected set; }

        [DataMember]
        public TorritixUpdatePackageInfo UpdateComponent { get; set; }
    }

    /// <summary>
    /// Result of the ApplyUpdates operation: one result per package and the scan that validated the request.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ExtendedUpdatesApplyResult : ApplyOperationResult
    {
        public ExtendedUpdatesApplyResult()
        {
            UpdateComponentApplyResultList = new List<ExtensibleUpdateComponentApplyResult>();
        }

        public ExtendedUpdatesApplyResult(List<ExtensibleUpdateComponentApplyResult> results, ExtendedApplicableUpdatesData scanResults, bool isRebootRequired)
            : base(isRebootRequired)
        {
            UpdateComponentApplyResultList = results;
            ValidationScanResult = scanResults;
        }

        [DataMember(Name = "ExtensibleUpdateComponentApplyResultList")]
        public List<ExtensibleUpdateComponentApplyResult> UpdateComponentApplyResultList { get; set; }

        [DataMember]
        public ExtendedApplicableUpdatesData ValidationScanResult { get; protected set; }

        /// <summary>
        /// The requested updates found not applicable, with the reason of each (JSON list of RequestedSWB).
        /// </summary>
        [DataMember]
        public string NotApplicableInfoList { get; private set; }

        public void SetNotApplicableInfoList(string notApplicableInfoList)
        {
            NotApplicableInfoList = notApplicableInfoList;
        }

        /// <summary>
        /// The result in the form of clients that do not ask for extended results: installed, installed but
        /// requiring a reboot, or failed, for each package.
        /// </summary>
        public UpdatesApplyResult ConvertToLegacyResults()
        {
            return new UpdatesApplyResult(
                (UpdateComponentApplyResultList ?? new List<ExtensibleUpdateComponentApplyResult>())
                    .Select(item => new UpdateComponentApplyResult(ToLegacyCode(item.Code), item.UpdateComponent))
                    .ToList(),
                IsRebootRequired);
        }

        private static ApplyResultCode ToLegacyCode(ExtensibleApplyResultCode code)
        {
            var unit = new ApplyResultCodeUnit(code);
            if (!unit.IsPackageInstalled)
            {
                return ApplyResultCode.Failed;
            }
            return unit.IsRebootRequired ? ApplyResultCode.SuccessReboot : ApplyResultCode.Success;
        }
    }

    /// <summary>
    /// Outcome of installing one update package, in the legacy result form.
    /// </summary>
    [DataContract]
    public enum ApplyResultCode
    {
        [EnumMember] Success = 0,
        [EnumMember] SuccessReboot,
        [EnumMember] Failed
    }

    /// <summary>
    /// Apply result of one update package, in the legacy result form.
    /// </summary>
    [DataContract]
    [Serializable]
    public class UpdateComponentApplyResult
    {
        public UpdateComponentApplyResult(ApplyResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            Code = code;
            UpdateComponent = updateComponent;
        }

        [DataMember]
        public ApplyResultCode Code { get; private set; }

        [DataMember]
        public TorritixUpdatePackageInfo UpdateComponent { get; private set; }
    }

    /// <summary>
    /// Result of the ApplyUpdates operation in the legacy form (clients that do not ask for extended results).
    /// </summary>
    [DataContract]
    [Serializable]
    public class UpdatesApplyResult : ApplyOperationResult
    {
        public UpdatesApplyResult(List<UpdateComponentApplyResult> updateComponentApplyResultList, bool isRebootRequired)
            : base(isRebootRequired)
        {
            UpdateComponentApplyResultList = updateComponentApplyResultList;
        }

        [DataMember]
        public List<UpdateComponentApplyResult> UpdateComponentApplyResultList { get; private set; }
    }

    /// <summary>
    /// Apply result of one ISV update package (ApplyAndLockISVUpdates).
    /// </summary>
    [DataContract]
    [Serializable]
    public class ISVUpdateComponentApplyResult
    {
        public ISVUpdateComponentApplyResult(ExtensibleApplyResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            Code = code;
            UpdateComponent = updateComponent;
        }

        [DataMember]
        public ExtensibleApplyResultCode Code { get; private set; }

        [DataMember]
        public TorritixUpdatePackageInfo UpdateComponent { get; private set; }
    }

    /// <summary>
    /// Result of the ApplyAndLockISVUpdates operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ISVUpdatesApplyResult : ApplyOperationResult
    {
        public ISVUpdatesApplyResult(List<ISVUpdateComponentApplyResult> updateComponentApplyResultList, bool isRebootRequired)
            : base(isRebootRequired)
        {
            UpdateComponentApplyResultList = updateComponentApplyResultList;
        }

        [DataMember]
        public List<ISVUpdateComponentApplyResult> UpdateComponentApplyResultList { get; private set; }
    }
}
