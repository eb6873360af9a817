using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Outcome of downloading one update package.
    /// </summary>
    [DataContract]
    [Serializable]
    public enum DownloadResultCode
    {
        [EnumMember] NoError = 0,
        [EnumMember] Canceled,
        [EnumMember] Paused,
        [EnumMember] SuspendedDownloading,
        [EnumMember] SuspendedDueToUserActivity,
        [EnumMember] FileDownloadError,
        [EnumMember] ErrorLocatingPayload,
        [EnumMember] ErrorCopyingFileFromCache,
        [EnumMember] PackageValidationFailure,
        [EnumMember] FileContentInvalid,
        [EnumMember] FileSignatureInvalid,
        [EnumMember] PasswordMissingAdminIssue,
        [EnumMember] NotOnLocalSystemOrCatalog,
        [EnumMember] NMinusIndexCatalogDowngradeNotAllowed
    }

    /// <summary>
    /// Download result of one update package.
    /// </summary>
    [DataContract]
    [Serializable]
    public partial class UpdateComponentDownloadResult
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
    public partial class UpdatesDownloadResult : OperationResult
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
