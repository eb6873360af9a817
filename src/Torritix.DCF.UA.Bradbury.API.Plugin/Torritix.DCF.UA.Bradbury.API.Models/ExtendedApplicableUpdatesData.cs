using System;
using System.Collections.Generic;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// Holds scan outcome data in the ExtendedResults dictionary under the string keys below.
    /// Getters return a default when the dictionary is null or the key is missing. Setters and
    /// ClearScanAuxiliaryFlags index the dictionary directly, so it must be non-null before they
    /// are called.
    /// </summary>
    public class ExtendedApplicableUpdatesData : ApplicableUpdatesData
    {
        #region constant key
        /// <summary>
        /// These strings are the lookup keys into ExtendedResults. Changing a value, not just a
        /// name, changes which entry every accessor reads or writes.
        /// </summary>
        private const string SCAN_RETURN_CODE = "SCAN_RETURN_CODE";
        public const string SCAN_AUX_RETURN_FLAGS = "SCAN_AUX_RETURN_FLAGS";
        public const string SCAN_INVALID_CATALOG_LIST = "SCAN_INVALID_CATALOG_LIST";
        public const string SCAN_ERROR_MESSAGES = "SCAN_ERROR_MESSAGES";
        public const string SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO = "SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO";
        public const string SCAN_FAILED_DELLUPDATEPACKAGEINFO = "SCAN_FAILED_DELLUPDATEPACKAGEINFO";
        private const string SCAN_IS_BKC_COMPLIANT = "SCAN_IS_BKC_COMPLIANT";
        private const string USED_CUSTOM_CATALOG = "USED_CUSTOM_CATALOG";
        private const string EXTENDED_AUXILIARY_SCAN_CODE = "EXTENDED_AUXILIARY_SCAN_CODE";
        #endregion

        /// <summary>
        /// ScanReturnCodes can be extended via the ExtendedResults dictionary
        /// </summary>
        [Flags]
        public enum AuxiliaryScanCodes
        {
            // Base flags
            NO_ERROR = 0,
            /// <summary>
            /// Each flag is a single bit, so several are combined into one stored number. For
            /// example, NETWORK_ERROR | RESULTS_FROM_CACHE = 1024 + 8192 = 9216.
            /// </summary>
            INDEX_CATALOG_FAILED_DOWNLOAD = 1 << 0,
            INDEX_CATALOG_ERROR = 1 << 1,
            INDEX_CATALOG_SYSTEM_NOT_SUPORTED = 1 << 2,
            DEFAULT_SYSTEM_CATALOG_DOWNLOAD_FAILED = 1 << 3,
            DEFAULT_SYSTEM_CATALOG_ERROR = 1 << 4,
            CUSTOM_CATALOG_DOWNLOAD_FAILED = 1 << 5,
            CUSTOM_CATALOG_ERROR = 1 << 6,
            CUSTOM_CATALOG_SYSTEM_NOT_SUPPORTED = 1 << 7,
            INVENTORY_COMPONENT_UNAVAILABLE = 1 << 8,
            INVENTORY_FILE_UNAVAILABLE = 1 << 9,
            NETWORK_ERROR = 1 << 10,
            SYSTEM_SECURITY_ERROR = 1 << 11,
            INVALID_BASE_LOCATION = 1 << 12,
            RESULTS_FROM_CACHE = 1 << 13,

            PRECEDENCE_DOWNLOAD_FALIURE = 1 << 14,
            PRECEDENCE_EXTRACT_ERROR = 1 << 15,

            SYSTEM_COMPONENTS_NOTFOUND = 1 << 16,
            SYSTEMCONFIG_COMPONENTS_NOTFOUND = 1 << 17,
            LOCKED_COMPONENTS_REMOVED = 1 << 18,
            NONISV_COMPONENTS_REMOVED = 1 << 19,
            BLOCKLIST_COMPONENTS_REMOVED = 1 << 20,
            DELAYED_COMPONENTS_REMOVED = 1 << 21,
            MISSING_DEPENDENCIES_REMOVED = 1 << 22,
            NO_SYSTEM_UPDATES_FOUND = 1 << 23,
            NO_INVENTORIED_UPDATES_FOUND = 1 << 24,
            CATALOG_NOT_SUPPORTED_FIPSMODE = 1 << 25
        }

        /// <summary>
        /// These are plain sequential codes, not bit flags; several are reported as a list.
        /// ROOT_NODE_MISSING is 0, so zero is a real code here, not "none".
        /// </summary>
        public enum ExtendedAuxiliaryScanCodes
        {
            ROOT_NODE_MISSING = 0,
            INVENTORY_XML_MISSING_OR_INCORRECT_ROOT_NODE = 1,
            INVENTORY_XML_DATA_IS_INVALID_OR_CORRUPT = 2,
            INVENTORY_XML_MISSING_SYSTEM_NODE = 3,
            INVENTORY_XML_MISSING_OR_CORRUPT_SYSTEM_INFO_DATA = 4,
            INVENTORY_XML_MISSING_OPERATINGSYSTEM_NODE = 5,
            INVENTORY_XML_MISSING_OR_CORRUPT_OS_DATA = 6,
            INVENTORY_XML_MISSING_DEVICE_NODES = 7,
            INVENTORY_XML_MISSING_OR_CORRUPT_SYSTEM_DEVICE_DATA = 8,
            INVALID_INVENTORY_DATA_FOUND_EXCEPTION = 9,
            OTHER_ERROR = int.MaxValue
        }

        /// <summary>
        /// GetReturnCode maps any stored number not defined here to OTHER_ERROR.
        /// </summary>
        public enum ScanReturnCodes
        {
            /// <summary>
            /// This code is returned when the scan has completed successfully and results are found. Though it is possible to get the "valid result" return with an empty result list and a
            /// a few possible auxiliary codes.
            /// </summary>
            VALID_RESULT = 0,
            /// <summary>
            /// This error is returned when the SID is not retrieved successfully and no catalogs are provided.
            /// </summary>
            NO_SYSTEM_ID = 1,
            /// <summary>
            /// This code is returned when the scan is attempted without the SDP having a catalog.
            /// </summary>
            NO_AVAILABLE_CATALOG = 2,
            /// <summary>
            /// This error is returned when there are no updates for the system in the catalogs provided, when searching the default catalog, or if a cab is provided this error is returned if the system's SID
            /// is not found within the cab.
            /// </summary>
            SYSTEM_NOT_SUPPORTED_BY_ANY_CATALOG = 3,
            /// <summary>
            /// This error is returned when there are no updates for the system in the custom catalog, but the system is supported by the default catalog.
            /// </summary>
            SYSTEM_NOT_SUPPORTED_BY_AVAILABLE_CATALOG = 4,
            /// <summary>
            /// This code is returned when the inventory collection failed while trying to scan the system.
            /// </summary>
            INVENTORY_COLLECTION_FAILED = 5,
            /// <summary>
            /// This code is returned when an error occured when trying to download remote files that are required to scan the system
            /// </summary>
            DOWNLOAD_ERROR = 6,
            /// <summary>
            /// This code is returned when all results are removed by the filtering options (like locked filter, non-ISV, etc.) passed with the scan. To determine the reason for this 
            /// the auxiliaryCodes must be inspected.
            /// </summary>
            ALL_RESULTS_REMOVED_BY_FILTERING = 7,
            /// <summary>
            /// This code is returned when all results are removed by the filtering options (like locked filter, non-ISV, etc.) passed with the scan.
            /// To determine the reason for this the auxiliaryCodes must be inspected and the user removed "upto date" results.
            /// </summary>
            ALL_INVENTORIED_RESULTS_REMOVED_BY_FILTERING = 8,
            /// <summary>
            /// This error indicates that the Custom SDP or local inventory xml is not compliant with the DTD structure defined by Torritix.
            /// Using this SDP would result in Software Delivery and Update solution failing to load, Please revalidate the SysCfg Loader and/or Local Inventory XML.
            /// </summary>
            INVALID_INVENTORY_XML = 9,
            /// <summary>
            /// This code is returned when specific error handling is not implemented.
            /// </summary>
            OTHER_ERROR = int.MaxValue
        }

        public Dictionary<string, object> ExtendedResults { get; set; }

        public void ClearScanAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            // A missing key is a no-op; no entry is created.
            if (this.ExtendedResults.ContainsKey(SCAN_AUX_RETURN_FLAGS))
            {
                // The stored value may be any boxed numeric or numeric string. A negative number
                // throws OverflowException, and non-numeric text throws FormatException.
                uint value = Convert.ToUInt32(this.ExtendedResults[SCAN_AUX_RETURN_FLAGS]);
                // For example, stored 9216 with RESULTS_FROM_CACHE (8192) cleared leaves 1024
                // (NETWORK_ERROR).
                value &= ~(uint)flags;
                // The value is written back as a boxed uint, whatever type was stored before.
                this.ExtendedResults[SCAN_AUX_RETURN_FLAGS] = value;
            }
        }

        public ScanReturnCodes GetReturnCode()
        {
            object value = int.MaxValue;
            if (ExtendedResults?.TryGetValue(SCAN_RETURN_CODE, out value) == true)
            {
                // The value is reboxed as int because Enum.IsDefined throws ArgumentException for
                // a boxed type other than the enum's underlying int.
                value = Convert.ToInt32(value);
                if (Enum.IsDefined(typeof(ScanReturnCodes), value))
                {
                    return (ScanReturnCodes)(int)value;
                }
            }
            // A null dictionary, a missing key, or an undefined number all end here.
            return ScanReturnCodes.OTHER_ERROR;
        }

        /// <summary>
        /// Despite the name, this is a setter.
        /// </summary>
        public void IsCustomCatalogUsed(bool isCutomCatalog)
        {
            ExtendedResults[USED_CUSTOM_CATALOG] = isCutomCatalog;
        }

        public bool GetcustomCatalogInfo()
        {
            object value = null;
            // A missing key gives false. A stored value that is not a boxed bool throws
            // InvalidCastException.
            return ExtendedResults?.TryGetValue(USED_CUSTOM_CATALOG, out value) == true && (bool)value;
        }

        /// <summary>
        /// Returns true if any requested bit is set, not all of them. For example, stored 1024
        /// tested with NETWORK_ERROR | RESULTS_FROM_CACHE gives true. Passing NO_ERROR always gives
        /// false.
        /// </summary>
        public bool TestAnyAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            object value = null;
            if (ExtendedResults?.TryGetValue(SCAN_AUX_RETURN_FLAGS, out value) == true)
            {
                value = Convert.ToUInt32(value);
                var req = (uint)flags;
                return ((uint)value & req) != 0;
            }

            return false;
        }

        /// <summary>
        /// Splits the stored number into defined flags, in enum value order. Set bits with no enum
        /// member are dropped.
        /// </summary>
        public List<AuxiliaryScanCodes> GetAllAuxiliaryFlags()
        {
            var allAuxiliaryFlags = new List<AuxiliaryScanCodes>();
            object value = null;
            if (ExtendedResults?.TryGetValue(SCAN_AUX_RETURN_FLAGS, out value) == true)
            {
                value = Convert.ToUInt32(value);

                var flagsUint = (uint)value;
                // Zero yields an empty list, not a list holding NO_ERROR.
                if (flagsUint == 0)
                {
                    return allAuxiliaryFlags;
                }

                var auxiliaryScanCodesArray = Enum.GetValues(typeof(AuxiliaryScanCodes));

                foreach (var item in auxiliaryScanCodesArray)
                {
                    // Enum.GetValues yields boxed enum values, so each must be unboxed to int
                    // before widening to uint.
                    var scanCode = (uint)(int)item;

                    // NO_ERROR is skipped because x & 0 == 0 would match every stored value.
                    if (scanCode != 0)
                    {
                        //get individual flags
                        if ((flagsUint & scanCode) == scanCode)
                        {
                            allAuxiliaryFlags.Add((AuxiliaryScanCodes)item);
                        }
                    }
                }
            }
            return allAuxiliaryFlags;
        }

        /// <summary>
        /// GetFailedCatalogList
        /// </summary>
        /// <returns>List of all catalogs in Catalog List array</returns>
        public List<string> GetFailedCatalogList()
        {
            object value = null;
            if (ExtendedResults?.TryGetValue(SCAN_INVALID_CATALOG_LIST, out value) == true)
            {
                // This is bound at runtime. The stored object must expose a generic ToObject
                // method, or a RuntimeBinderException is thrown; a stored null throws too.
                return ((dynamic)value).ToObject<List<string>>();
            }
            else
            {
                // A missing key gives a new empty list, never null.
                return new List<string>();
            }
        }

        /// <summary>
        /// GetDiagnosticMessageList
        /// </summary>
        /// <returns>List of DiagnosticMessages in Error Message array</returns>

        public List<string> GetDiagnosticMessageList()
        {
            object value = null;
            if (ExtendedResults?.TryGetValue(SCAN_ERROR_MESSAGES, out value) == true)
            {
                // Same runtime-binding rule as GetFailedCatalogList.
                return ((dynamic)value).ToObject<List<string>>();
            }
            else
            {
                return new List<string>();
            }

        }

        /// <summary>
        /// Both collections start non-null, so the setters that index ExtendedResults directly can
        /// be used straight away.
        /// </summary>
        public static ExtendedApplicableUpdatesData CreateEmptyExtendedApplicableUpdatesData()
        {
            return new ExtendedApplicableUpdatesData()
            {
                PdkUpdates = new List<TorritixUpdatePackageInfo>(),
                ExtendedResults = new Dictionary<string, object>()
            };
        }

        public void SetPdkUpdates(List<TorritixUpdatePackageInfo> pdkUpdates)
        {
            // The list reference is stored as given, and null is accepted.
            this.PdkUpdates = pdkUpdates;
        }

        public List<string> GetUpToDateTorritixUpdatePackageInfoList()
        {
            object value = null;
            if (ExtendedResults?.TryGetValue(SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO, out value) == true)
            {
                // Same runtime-binding rule as GetFailedCatalogList.
                return ((dynamic)value).ToObject<List<string>>();
            }
            else
            {
                return new List<string>();
            }
        }

        public bool GetIsBKCCompliant()
        {
            object value = null;
            // A missing key gives false. A non-bool stored value throws InvalidCastException.
            return ExtendedResults?.TryGetValue(SCAN_IS_BKC_COMPLIANT, out value) == true && (bool)value;
        }

        public void SetIsBKCCompliant(bool isBKCCompliant)
        {
            this.ExtendedResults[SCAN_IS_BKC_COMPLIANT] = isBKCCompliant;
        }

        public List<ExtendedAuxiliaryScanCodes> GetExtendedAuxiliaryScanCodes()
        {
            object value = null;
            if (ExtendedResults?.TryGetValue(EXTENDED_AUXILIARY_SCAN_CODE, out value) == true)
            {
                // The stored object must convert through ToObject to a list of the enum, or
                // runtime binding throws.
                return ((dynamic)value).ToObject<List<ExtendedAuxiliaryScanCodes>>();
            }
            else
            {
                return new List<ExtendedAuxiliaryScanCodes>();
            }
        }
    }
}
