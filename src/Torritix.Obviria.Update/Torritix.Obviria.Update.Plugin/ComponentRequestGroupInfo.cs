/*
 * Holds one group of download requests that share a single metadata record. The constructor reads
 * each metadata value once into a get-only property, so a later change that makes a metadata
 * property refer to a different object is not seen here. ComponentRequestInfo builds one instance
 * for each distinct metadata identifier and passes in the items it has already converted.
 */
namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.Update.Custom;
    using System;
    using System.Collections.ObjectModel;

    sealed class ComponentRequestGroupInfo
    {
        /// <summary>
        /// The group's items, in the order they appeared in the source request, wrapped read-only
        /// over the list the constructor was given.
        /// </summary>
        public ReadOnlyCollection<ComponentRequestItemInfo> RequestItemList
        {
            get;
        }

        #region Properties surfaced from ComponentRequestMetadata

        public Guid UniqueID
        {
            get;
        }

        public String ReleaseId
        {
            get;
        }

        public DateTime ReleaseDate
        {
            get;
        }

        public Version VendorVersion
        {
            get;
        }

        public String Name
        {
            get;
        }

        public Int64 FileSize
        {
            get;
        }

        public ComponentType ComponentType
        {
            get;
        }

        public Category Category
        {
            get;
        }

        public Criticality Criticality
        {
            get;
        }

        public String Description
        {
            get;
        }

        public Uri ImportantInfoUrl
        {
            get;
        }

        #endregion

        /// <summary>
        /// requestMetadata must not be null; the first property read would throw
        /// NullReferenceException. ComponentRequestInfo only calls this after its null check.
        /// </summary>
        public ComponentRequestGroupInfo(ComponentRequestMetadata requestMetadata, ReadOnlyCollection<ComponentRequestItemInfo> requestItemList)
        {
            this.UniqueID = requestMetadata.UniqueID;
            this.ReleaseId = requestMetadata.ReleaseId;
            this.ReleaseDate = requestMetadata.ReleaseDate;
            this.VendorVersion = requestMetadata.VendorVersion;
            this.Name = requestMetadata.Name;
            this.FileSize = requestMetadata.FileSize;
            this.ComponentType = requestMetadata.ComponentType;
            this.Category = requestMetadata.Category;
            this.Criticality = requestMetadata.Criticality;
            this.Description = requestMetadata.Description;
            this.ImportantInfoUrl = requestMetadata.ImportantInfoUrl;
            this.RequestItemList = requestItemList;
        }
    }
}
