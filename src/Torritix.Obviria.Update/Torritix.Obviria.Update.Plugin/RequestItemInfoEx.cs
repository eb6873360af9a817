/*
 * Extension methods that validate a raw RequestItemInfo and turn it into a ResponseItemInfo the
 * same way ComponentRequestItemInfo does, by passing its path, identifier and hash to
 * ResponseItemInfoEx.
 */
namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.Update.Custom;
    using System;

    /// <summary>
    /// Provides extension methods for <see cref="RequestItemInfo" /> instances.
    /// </summary>
    static class RequestItemInfoEx
    {
        #region Members

        /// <see cref="ResponseItemInfoEx.IsValid(IUpdatePluginContext, string)" />
        public static Boolean IsValid(this RequestItemInfo requestItemInfo, IUpdatePluginContext context)
        {
            // True only when the full path of FilePathName is inside the context's download
            // folder.
            return ResponseItemInfoEx.IsValid(context, requestItemInfo.FilePathName);
        }

        /// <see cref="ResponseItemInfoEx.Create(IUpdatePluginContext, Guid, string, ResponseState, Hash)" />
        public static ResponseItemInfo ToResponseItemInfoWithValidation(this RequestItemInfo requestItemInfo, IUpdatePluginContext context, ResponseState responseState)
        {
            // The item's own Hash is passed as it is. A null hash skips the file hash check and
            // leaves responseState unchanged for a valid path.
            return ResponseItemInfoEx.Create(context, requestItemInfo.UniqueID, requestItemInfo.FilePathName, responseState, requestItemInfo.Hash);
        }

        #endregion
    }
}
