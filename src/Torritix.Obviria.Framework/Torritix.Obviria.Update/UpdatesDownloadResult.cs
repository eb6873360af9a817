using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Outcome of downloading one update package. The members without [EnumMember] are the other names the
    /// operations use for a code; each stands where Enum.ToString (a binary search over the declared values) still
    /// gives the contract's name.
    /// </summary>
    [DataContract]
    [Serializable]
    public enum DownloadResultCode
    {
        Success = NoError,
        [EnumMember] NoError = 0,
        Succeeded = NoError,
        [EnumMember] Canceled,
        [EnumMember] Paused,
        [EnumMember] SuspendedDownloading,
        [EnumMember] SuspendedDueToUserActivity,
        [EnumMember] FileDownloadError,
        DownloadError = FileDownloadError,
        [EnumMember] ErrorLocatingPayload,
        [EnumMember] ErrorCopyingFileFromCache,
        [EnumMember] PackageValidationFailure,
        [EnumMember] FileContentInvalid,
        HashValidationFailed = FileContentInvalid,
        [EnumMember] FileSignatureInvalid,
        SignatureValidationFailed = FileSignatureInvalid,
        [EnumMember] PasswordMissingAdminIssue,
        [EnumMember] NotOnLocalSystemOrCatalog,
        [EnumMember] NMinusIndexCatalogDowngradeNotAllowed
    }

    /// <summary>
    /// Download result of one update package.
    /// </summary>
    [DataContract]
    [Serializable]
    public class UpdateComponentDownloadResult
    {
        public UpdateComponentDownloadResult(DownloadResultCode code, TorritixUpdatePackageInfo updateComponent)
        {
            Code = code;
            UpdateComponent = updateComponent;
        }

        [DataMember]
        public DownloadResultCode Code { get; protected set; }

        [DataMember]
        public TorritixUpdatePackageInfo UpdateComponent { get; protected set; }
    }

    /// <summary>
    /// Result of the DownloadUpdates operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public class UpdatesDownloadResult : OperationResult
    {
        public UpdatesDownloadResult()
        {
            UpdateComponentDownloadResultList = new List<UpdateComponentDownloadResult>();
        }

        public UpdatesDownloadResult(List<UpdateComponentDownloadResult> updateComponentDownloadResultList)
        {
            UpdateComponentDownloadResultList = updateComponentDownloadResultList;
        }

        [DataMember]
        public List<UpdateComponentDownloadResult> UpdateComponentDownloadResultList { get; protected set; }
    }
}
