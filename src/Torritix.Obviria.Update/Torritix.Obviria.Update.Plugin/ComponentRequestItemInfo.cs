/*
 * Copies one request item and wraps its credential and hash in new objects when they are present.
 * Validation and response creation are forwarded to ResponseItemInfoEx using the copied path,
 * identifier and hash.
 */
namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.Update.Custom;
    using System;

    sealed class ComponentRequestItemInfo
    {
        #region Properties surfaced from RequestItemInfo

        public Guid UniqueID
        {
            get;
        }

        public Uri RequestUri
        {
            get;
        }

        public String FilePathName
        {
            get;
        }

        public WebCredential Credential
        {
            get;
        }

        public Hash Hash
        {
            get;
        }

        public Int64 FileSize
        {
            get;
        }

        #endregion

        public ComponentRequestItemInfo(RequestItemInfo requestItemInfo)
        {
            this.UniqueID = requestItemInfo.UniqueID;
            this.RequestUri = requestItemInfo.RequestUri;
            this.FilePathName = requestItemInfo.FilePathName;
            // A null credential stays null; the same holds for Hash on the next line.
            this.Credential = (requestItemInfo.Credential != null) ? new WebCredential(requestItemInfo.Credential) : null;
            this.Hash = (requestItemInfo.Hash != null) ? new Hash(requestItemInfo.Hash) : null;
            this.FileSize = requestItemInfo.FileSize;
        }

        /// <see cref="ResponseItemInfoEx.IsValid(IUpdatePluginContext, string)" />
        public Boolean IsValid(PluginContext context)
        {
            // True only when the full path of FilePathName lies inside context.DownloadPath, as
            // decided by PackageInfoComparer.IsInsideFolder.
            return ResponseItemInfoEx.IsValid(context, FilePathName);
        }

        /// <see cref="ResponseItemInfoEx.Create(IUpdatePluginContext, Guid, string, ResponseState, Hash)" />
        public ResponseItemInfo ToResponseItemInfoWithValidation(IUpdatePluginContext context, ResponseState responseState)
        {
            // The file is hashed only when Hash is non-null and responseState is Success. A path
            // outside the download folder forces Failure.
            return ResponseItemInfoEx.Create(context, UniqueID, FilePathName, responseState, Hash);
        }
    }
}
