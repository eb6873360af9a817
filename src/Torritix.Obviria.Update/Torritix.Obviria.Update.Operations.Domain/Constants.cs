/*
 * Holds compile-time constants for the update domain: fixed strings, numeric limits, schedule
 * values, inventory error message texts, and XML attribute and element names grouped into two
 * nested static classes. Because each member is const, its value is copied into the calling
 * assemblies at compile time, so changing one requires rebuilding those callers as well as this
 * assembly.
 */
using System;

namespace Torritix.Obviria.Update.Operations.Domain
{
    public class UpdateDomainConstants
    {
        public const string MD5_STRING = "MD5";
        public const string TRUE = "True";
        public const string EmptyList = "[]";
        /// <summary>
        /// These are deferral bounds: a minimum of 1, a maximum count of 9 and a maximum interval
        /// of 99. No unit is attached to the interval.
        /// </summary>
        public const int MIN_DEFERRAL = 1;
        public const int MAX_DEFERRAL_COUNT = 9;
        public const int MAX_DEFERRAL_INTERVAL = 99;
        public const int COUNT_ZERO = 0;
        public const int COUNT_ONE = 1;
        /// <summary>
        /// These are schedule offsets in minutes: 30 for a forced restart notification and 5 for a
        /// forced notification.
        /// </summary>
        public const int FORCED_RESTART_NOTIFICATION_SCHEDULE_MINUTES = 30;
        public const int FORCED_NOTIFICATION_SCHEDULE_MINUTES = 5;
        /// <summary>
        /// This is a custom DateTime format: two-digit month/day followed by 24-hour hours and
        /// minutes, with no year or seconds.
        /// </summary>
        public const string TOAST_NOTIFICATION_TIMESTAMP = "MM/dd HH:mm";
        /// <summary>
        /// These are exact message strings, so spelling and punctuation, such as this trailing
        /// period, are part of each value.
        /// </summary>
        public const string ROOT_NODE_MISSING = "Root element is missing.";
        public const string INVENTORY_MISSING_OR_INCORRECT_ROOT_NODE = "Inventory missing or incorrect root node";
        public const string INVENTORY_XML_DATA_IS_INVALID_OR_CORRUPT = "Inventory XML data is invalid or corrupt";
        public const string MISSING_SYSTEM_NODE = "Missing System Node";
        public const string INVENTORY_MISSING_OR_CORRUPT_SYSTEM_INFO_DATA = "Inventory missing or corrupt system info data";
        public const string MISSING_OPERATINGSYSTEM_NODE = "Missing OperatingSystem node";
        public const string INVENTORY_MISSING_OR_CORRUPT_OS_DATA = "Inventory missing or corrupt OS data";
        public const string MISSING_DEVICE_NODES = "Missing Device nodes";
        public const string INVENTORY_MISSING_OR_CORRUPT_SYSTEM_DEVICE_DATA = "Inventory missing or corrupt system device data";
        public const string INVALID_INVENTORY_DATA_FOUND_EXCEPTION = "Invalid inventory data found";
        public const int SCHEDULE_REBOOT_TIME = 5;
        public const string TORRITIX_CORE_MODULE_ID = "107714";

        /// <summary>
        /// These are attribute names; MANIFESTURL's value is "URL", not the constant's own name.
        /// </summary>
        public static class Attributes
        {
            public const string BKC = "BKCCompliance";
            public const string IC_TYPE = "inventoryCollectorType";
            public const string BASELOCATION = "baseLocation";
            public const string BASELOCATIONPRO = "baseLocationAccessProtocols";
            public const string SYSID = "systemID";
            public const string PATH = "path";
            public const string VENDORVERSION = "vendorVersion";
            public const string SIZE = "size";
            public const string ALGORITHM = "algorithm";
            public const string MANIFESTURL = "URL";
            public const string ICMANIFEST = "ICManifest";
        }

        public static class Elements
        {
            public const string GROUPMANIFEST = "GroupManifest";
            public const string BRAND = "Brand";
            public const string MODEL = "Model";
            public const string MANIFESTINFO = "ManifestInformation";
            public const string INVENTORYCOMPONENT = "InventoryComponent";
        }
    }
}
