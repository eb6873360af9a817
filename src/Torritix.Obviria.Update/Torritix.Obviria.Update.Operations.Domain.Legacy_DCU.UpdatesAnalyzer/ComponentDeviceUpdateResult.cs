/*
 * Holds the outcome flags and the paired Catalog-side and IC-side identifier strings for one
 * device comparison, as public mutable fields of an assembly-internal class. Every string field
 * starts as an empty string, not null.
 */
namespace Torritix.Obviria.Update.Operations.Domain.Legacy_DCU.UpdatesAnalyzer
{
    class ComponentDeviceUpdateResult
    {
        /// <summary>
        /// The match flags start false, and DchDeviceMatchType starts at its enum's zero value,
        /// until a caller assigns them.
        /// </summary>
        public bool IsUpdate;
        public bool IsComponentIdMatch;
        public bool IsPciInfoMatch;
        public bool IsPnpIdMatch;
        public DchDeviceMatchType DchDeviceMatchType;
        public string CatalogDeviceComponentID = string.Empty;
        public string ICDevName = string.Empty;
        public string ICVersion = string.Empty;
        public string CatalogName = string.Empty;
        public string CatalogVersion = string.Empty;
        public string ICComponentID = string.Empty;
        public string ICPCIInfo = string.Empty;
        public string ICHardwareID = string.Empty;
        public string CatalogDchBaseDeviceGenericID = string.Empty;
        public string ICSoftwareComponentClassID = string.Empty;
        public string CatalogDchComponentDeviceGenericID = string.Empty;
        public string CatalogDchExtensionID = string.Empty;
        public string ICExtensionID = string.Empty;
        public string CatalogDchAppxID = string.Empty;
        public string ICPackageFamilyName = string.Empty;
    }
}
