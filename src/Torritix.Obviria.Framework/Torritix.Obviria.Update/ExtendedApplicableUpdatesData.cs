using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Result of a scan with its status: a return code, auxiliary flags, failed catalogs, diagnostic messages,
    /// the up-to-date and failed packages (as JSON strings) and BKC/custom-catalog markers, all kept in
    /// <see cref="ExtendedResults"/> under the keys the Bradbury client copy of this class reads.
    /// </summary>
    [DataContract(Name = "ExtendedApplicableUpdatesData")]
    [Serializable]
    public class ExtendedApplicableUpdatesData : ApplicableUpdatesData
    {
        #region constant key
        private const string SCAN_RETURN_CODE = "SCAN_RETURN_CODE";
        public const string SCAN_AUX_RETURN_FLAGS = "SCAN_AUX_RETURN_FLAGS";
        public const string SCAN_INVALID_CATALOG_LIST = "SCAN_INVALID_CATALOG_LIST";
        public const string SCAN_ERROR_MESSAGES = "SCAN_ERROR_MESSAGES";
        public const string SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO = "SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO";
        public const string SCAN_FAILED_DELLUPDATEPACKAGEINFO = "SCAN_FAILED_DELLUPDATEPACKAGEINFO";
        private const string SCAN_IS_BKC_COMPLIANT = "SCAN_IS_BKC_COMPLIANT";
        private const string USED_CUSTOM_CATALOG = "USED_CUSTOM_CATALOG";
        private const string USED_NMINUSONE_INDEX_CATALOG = "USED_NMINUSONE_INDEX_CATALOG";
        private const string EXTENDED_AUXILIARY_SCAN_CODE = "EXTENDED_AUXILIARY_SCAN_CODE";
        #endregion

        #region Codes

        /// <summary>
        /// Outcome of a scan. Numbers 0..9 and int.MaxValue are those of the Bradbury client copy. The second names
        /// are those other operations set or read for a code; each stands where Enum.ToString (a binary search over
        /// the declared values) still gives the first name.
        /// </summary>
        public enum ScanReturnCodes
        {
            ScanSuccessful = Success,
            COMPLETED = Success,
            Success = 0,
            SUCCESSFUL_WITH_UPDATES = Success,
            NoSystemID = 1,
            NoCatalogAvailable = 2,
            NO_CATALOGS_AVAILABLE = NoCatalogAvailable,
            NO_SUPPORTED_CATALOG_ERROR = NoCatalogSupportSystem,
            NoCatalogSupportSystem = 3,
            NoCatalogSupportSystemEnvironment = 4,
            InventoryFailure = InventoryFailed,
            InventoryFailed = 5,
            CatalogDownloadError = 6,
            CATALOG_RETRIEVAL_ERROR = CatalogDownloadError,
            AllResultsRemovedByFilters = 7,
            ApplicabilityFilterRemovedAll = AllResultsRemovedByFilters,
            NO_APPLICABLE_UPDATES_FOR_ASSESSED_FILTER = InventoryApplicabileFilterRemovedAll,
            InventoryApplicabileFilterRemovedAll = 8,
            /// <summary>The inventory XML was refused (an ApplicationException/XmlException of the scan, detailed by
            /// the ExtendedAuxiliaryScanCodes); the Bradbury copy's INVALID_INVENTORY_XML.</summary>
            APPLICATION_RETURNED_AN_ERROR = 9,
            SCAN_CACHING_DISABLED = 10,
            ErrorCannotFindUpdateFile = 11,
            NoResultsFoundInCatalog = 12,
            SuspendedDueToUserActivity = 13,
            GeneralFailure = int.MaxValue
        }

        /// <summary>
        /// Auxiliary scan flags (bits 0..25 as in the Bradbury client copy). A second name for a flag stands before
        /// it, so that Enum.ToString gives the first name.
        /// </summary>
        [Flags]
        public enum AuxiliaryScanCodes : uint
        {
            NO_ERROR = 0,
            IndexCatalogDownload = 1u << 0,
            IndexCatalogExtract = 1u << 1,
            NOT_SUPPORTED_ON_CATALOG_XML_POSSIBLE = CouldNotFindSystem,
            CouldNotFindSystem = 1u << 2,
            CatalogDownload = 1u << 3,
            CatalogExtract = 1u << 4,
            CustomCatalogDownload = 1u << 5,
            CATALOG_DATA_ERROR = 1u << 6,
            MACHINE_NOT_SUPPORTED_BY_CATALOG_XML = CatalogForSystemInvalid,
            CatalogInvalid = CatalogForSystemInvalid,
            CatalogForSystemInvalid = 1u << 7,
            BadCollectorManifest = 1u << 8,
            MalformedInventoryFile = FailedInventoryValidation,
            FailedInventoryValidation = 1u << 9,
            FailedNetworkConnection = DownloadFailure,
            DownloadFailure = 1u << 10,
            SystemSecurity = CatalogNotSecure,
            CatalogNotSecure = 1u << 11,
            CATALOG_LOCATION_UNKNOWN = CatalogBaseLocationIdentificationFailed,
            CatalogBaseLocationIdentificationFailed = 1u << 12,
            USED_SCAN_CACHING = 1u << 13,
            PrecedenceCatalogFailure = 1u << 14,
            PrecedenceCatalogExtractFailure = 1u << 15,
            NoSystemComponentsFound = 1u << 16,
            GetSystemUpdates = 1u << 17,
            RemovedLockedComponents = 1u << 18,
            RemoveNonIsvComponents = 1u << 19,
            RemoveDemotedUpdates = 1u << 20,
            DelayedPrecedence = 1u << 21,
            RemoveComponentsWithMissingDependencies = 1u << 22,
            NoApplicableComponentsFound = 1u << 23,
            UnableToDownloadUpdates = 1u << 24,
            FIPSCompliant = 1u << 25,
            CATALOG_MISMATCH = CatalogHashValueInvalid,
            CatalogHashValueInvalid = 1u << 26,
            NoSecureSoftwareComponents = 1u << 27,
            RemoveInsecureComponents = 1u << 28,
            FlagRequestForDriverPackNameAsTargetVersionString = 1u << 29,
            FAILED_XML_BASED_OPERATION = 1u << 30,
            ATTEMPT_RECATALOG_REMOTELY = 1u << 31
        }

        /// <summary>
        /// Why an inventory file was refused (numbers as in the Bradbury client copy).
        /// </summary>
        public enum ExtendedAuxiliaryScanCodes
        {
            MissingInventoryRootNode = 0,
            MissingInventorySystemNode = 1,
            InventoryMissingSystemNode = 2,
            MissingSystemInfoNode = 3,
            MissingOsInfoNode = 4,
            UnsupportedSystemOsInfoNode = 5,
            MissingSystemDevicesNode = 7,
            InventoryMissingSystemDevicesNode = 8,
            InventoryMissing = 9
        }

        #endregion

        [DataMember(Name = "ExtendedResults")]
        public Dictionary<string, object> ExtendedResults { get; set; }

        public static ExtendedApplicableUpdatesData CreateEmptyExtendedApplicableUpdatesData()
        {
            return new ExtendedApplicableUpdatesData()
            {
                PdkUpdates = new List<TorritixUpdatePackageInfo>(),
                ExtendedResults = new Dictionary<string, object>()
            };
        }

        #region Return code and flags

        public void SetScanResultCode(ScanReturnCodes code)
        {
            Results[SCAN_RETURN_CODE] = (int)code;
        }

        public ScanReturnCodes GetReturnCode()
        {
            object value = null;
            if (ExtendedResults?.TryGetValue(SCAN_RETURN_CODE, out value) == true && value != null)
            {
                return (ScanReturnCodes)Convert.ToInt32(value);
            }
            return ScanReturnCodes.GeneralFailure;
        }

        public void SetScanAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            Results[SCAN_AUX_RETURN_FLAGS] = GetFlags() | (uint)flags;
        }

        public void ClearScanAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            if (Results.ContainsKey(SCAN_AUX_RETURN_FLAGS))
            {
                Results[SCAN_AUX_RETURN_FLAGS] = GetFlags() & ~(uint)flags;
            }
        }

        public bool TestAnyAuxiliaryFlags(AuxiliaryScanCodes flags)
        {
            return (GetFlags() & (uint)flags) != 0;
        }

        public List<AuxiliaryScanCodes> GetAllAuxiliaryFlags()
        {
            var flags = GetFlags();
            return Enumerable.Range(0, 32).Select(bit => 1u << bit).Where(bit => (flags & bit) != 0)
                .Select(bit => (AuxiliaryScanCodes)bit).ToList();
        }

        public void SetExtendedAuxiliaryErrorCode(ExtendedAuxiliaryScanCodes code)
        {
            var codes = GetExtendedAuxiliaryScanCodes().Select(c => (int)c).ToList();
            if (!codes.Contains((int)code))
            {
                codes.Add((int)code);
            }
            Results[EXTENDED_AUXILIARY_SCAN_CODE] = codes;
        }

        public List<ExtendedAuxiliaryScanCodes> GetExtendedAuxiliaryScanCodes()
        {
            return GetList(EXTENDED_AUXILIARY_SCAN_CODE).Select(c => (ExtendedAuxiliaryScanCodes)Convert.ToInt32(c)).ToList();
        }

        #endregion

        #region Lists

        public void AddFailedCatalog(string catalog)
        {
            AddString(SCAN_INVALID_CATALOG_LIST, catalog);
        }

        public List<string> GetFailedCatalogList()
        {
            return GetStrings(SCAN_INVALID_CATALOG_LIST);
        }

        public void AddDiagnosticMessage(string message)
        {
            AddString(SCAN_ERROR_MESSAGES, message);
        }

        public List<string> GetDiagnosticMessageList()
        {
            return GetStrings(SCAN_ERROR_MESSAGES);
        }

        public void SetPdkUpdates(List<TorritixUpdatePackageInfo> pdkUpdates)
        {
            PdkUpdates = pdkUpdates;
        }

        /// <summary>Records an update found installed at the catalog's version (kept as JSON).</summary>
        public void AddUpToDateTorritixUpdatePackageInfo(TorritixUpdatePackageInfo update)
        {
            AddString(SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO, JsonConvert.SerializeObject(update));
        }

        public List<string> GetUpToDateTorritixUpdatePackageInfoList()
        {
            return GetStrings(SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO);
        }

        /// <summary>Records an applicable update that failed before (kept as JSON).</summary>
        public void AddFailedTorritixUpdatePackageInfo(TorritixUpdatePackageInfo update)
        {
            AddString(SCAN_FAILED_DELLUPDATEPACKAGEINFO, JsonConvert.SerializeObject(update));
        }

        public List<string> GetFailedTorritixUpdatePackageInfoList()
        {
            return GetStrings(SCAN_FAILED_DELLUPDATEPACKAGEINFO);
        }

        #endregion

        #region Markers

        public bool GetIsBKCCompliant()
        {
            return GetBool(SCAN_IS_BKC_COMPLIANT);
        }

        public void SetIsBKCCompliant(bool isBKCCompliant)
        {
            Results[SCAN_IS_BKC_COMPLIANT] = isBKCCompliant;
        }

        public void IsCustomCatalogUsed(bool isCustomCatalog)
        {
            Results[USED_CUSTOM_CATALOG] = isCustomCatalog;
        }

        public bool GetCustomCatalogInfo()
        {
            return GetBool(USED_CUSTOM_CATALOG);
        }

        public void IsNMinusOneIndexCatalogUsed(bool isNMinusOneIndexCatalog)
        {
            Results[USED_NMINUSONE_INDEX_CATALOG] = isNMinusOneIndexCatalog;
        }

        public bool GetNMinusOneIndexCatalogInfo()
        {
            return GetBool(USED_NMINUSONE_INDEX_CATALOG);
        }

        #endregion

        #region Helpers

        private Dictionary<string, object> Results => ExtendedResults ??= new Dictionary<string, object>();

        private uint GetFlags()
        {
            object value = null;
            return ExtendedResults?.TryGetValue(SCAN_AUX_RETURN_FLAGS, out value) == true && value != null ? Convert.ToUInt32(value) : 0u;
        }

        private bool GetBool(string key)
        {
            object value = null;
            return ExtendedResults?.TryGetValue(key, out value) == true && value != null && Convert.ToBoolean(value);
        }

        /// <summary>A list value as stored here (List), after a WCF trip (array) or after a JSON trip (JArray).</summary>
        private List<object> GetList(string key)
        {
            object value = null;
            if (ExtendedResults?.TryGetValue(key, out value) != true || value == null)
            {
                return new List<object>();
            }
            if (value is JArray array)
            {
                return array.Select(token => ((JValue)token).Value).ToList();
            }
            return value is IEnumerable enumerable && !(value is string) ? enumerable.Cast<object>().ToList() : new List<object> { value };
        }

        private List<string> GetStrings(string key)
        {
            return GetList(key).Select(item => item?.ToString()).ToList();
        }

        private void AddString(string key, string item)
        {
            var list = GetStrings(key);
            list.Add(item);
            Results[key] = list;
        }

        #endregion
    }
}
