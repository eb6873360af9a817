/*
 * Converts a plugin's RequestInfo into an internal form in which request items are grouped by the
 * unique identifier of their metadata. For each group the constructor takes the first item's
 * metadata as the group's metadata and wraps every item in a ComponentRequestItemInfo. It then
 * records the group both in an ordered read-only list and in a dictionary keyed by that
 * identifier, which GetGroup uses for lookups. The request credential is copied into a new
 * WebCredential only when one is present.
 */
namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.Update.Custom;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    sealed class ComponentRequestInfo
    {
        /// <summary>
        /// Maps a metadata identifier to its group. It holds the same instances as
        /// RequestGroupList.
        /// </summary>
        readonly Dictionary<Guid, ComponentRequestGroupInfo> _RequestGroupMap;

        #region Properties surfaced from RequestInfo

        public ReadOnlyCollection<ComponentRequestGroupInfo> RequestGroupList
        {
            get;
        }

        public WebCredential Credential
        {
            get;
        }

        #endregion

        public ComponentRequestInfo(RequestInfo requestInfo)
        {
            var requestGroupMap = new Dictionary<Guid, ComponentRequestGroupInfo>();
            var requestGroupList = new List<ComponentRequestGroupInfo>();

            // internal format grouping is based on the metadata unique identifier

            foreach (var grouping in requestInfo.RequestItemList.GroupBy(item => item.Metadata?.UniqueID ?? Guid.Empty))
            {
                // Taken from the first item of the grouping. Items with null Metadata all fall
                // under the Guid.Empty key; if the first such item has null Metadata, this stays
                // null and the whole group, including any later items in it, is dropped.
                ComponentRequestMetadata componentRequestMetadata;

                // from each grouping, match up the items with the corresponding metadata

                var list = new List<ComponentRequestItemInfo>();
                using (var enumerator = grouping.GetEnumerator())
                {
                    if (enumerator.MoveNext())
                    {
                        var requestItemInfo = enumerator.Current;
                        // Only the first item's metadata is used for the group. The cast throws
                        // InvalidCastException if Metadata has any other runtime type.
                        componentRequestMetadata = (ComponentRequestMetadata)requestItemInfo.Metadata;
                        list.Add(new ComponentRequestItemInfo(requestItemInfo));

                        // continue enumerating metadata-item pairs from grouping

                        while (enumerator.MoveNext())
                        {
                            requestItemInfo = enumerator.Current;
                            list.Add(new ComponentRequestItemInfo(requestItemInfo));
                        }
                    }
                    else
                    {
                        // GroupBy never yields an empty grouping, so this branch only gives the
                        // variable a definite value.
                        componentRequestMetadata = null;
                    }
                }

                // deal with unexpected missing metadata if necessary

                if (componentRequestMetadata != null)
                {
                    var componentRequestGroupInfo = new ComponentRequestGroupInfo(componentRequestMetadata, list.AsReadOnly());
                    // Keys come from GroupBy and are therefore distinct, so Add cannot throw for a
                    // duplicate key.
                    requestGroupMap.Add(grouping.Key, componentRequestGroupInfo);
                    requestGroupList.Add(componentRequestGroupInfo);
                }
            }

            this._RequestGroupMap = requestGroupMap;
            this.RequestGroupList = requestGroupList.AsReadOnly();
            this.Credential = (requestInfo.Credential != null) ? new WebCredential(requestInfo.Credential) : null;
        }

        /// <summary>
        /// Looks up the component request group from its unique identifier.
        /// </summary>
        public ComponentRequestGroupInfo GetGroup(Guid groupID)
        {
            // Throws KeyNotFoundException for an identifier that has no group, including a
            // Guid.Empty group that was dropped for missing metadata.
            return _RequestGroupMap[groupID];
        }
    }
}
