using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.Models;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Class to represent a cache of applicability data (all applicable updates for a system).
    /// Accommodates caches for 2 catalog types: PDK and ISV.
    /// Types of caches are determined by cache catalog type at the entry point of the main flow.
    /// Main flow is to check if the cache is valid to use and return cached result.
    /// If not, it runs the regular catalog parser to get the updates.
    /// </summary>
    internal class ApplicabilityCache
    {
        /// <summary>
        /// The type is fixed at construction and decides which list
        /// ValidateApplicabilityCacheDataObject requires.
        /// </summary>
        private readonly CacheCatalogType _CacheCatalogType;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplicabilityCache));

        /// <summary>
        /// Cache validity if current time (in UTC) is less than the expiration time (in UTC).
        /// Expiration time is resettable. It is reset to extend caching time when the main flow leverages the cache.
        /// </summary>
        private DateTime _ExpirationTime;

        /// <summary>
        /// This is always assigned and cleared together with the cached data.
        /// </summary>
        private ApplicabilityCacheConfig _ApplicabilityCacheConfig;

        private ApplicabilityCacheData _CachedApplicabilityCacheData;

        /// <summary>
        /// Check if the cache is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return _CachedApplicabilityCacheData == null || _CachedApplicabilityCacheData == null; }
        }

        /// <summary>
        /// Initializes the constructor with cacheCatalogType and an empty applicability cache data.
        /// </summary>
        /// <param name="cacheCatalogType">Catalog type of the cache.</param>
        public ApplicabilityCache(CacheCatalogType cacheCatalogType)
        {
            _CacheCatalogType = cacheCatalogType;
        }

        /// <summary>
        /// Resets the expiration time of the cache if the cache is not empty. It does not clear the cache.
        /// </summary>
        public void ResetExpirationTime()
        {
            // On an empty cache this is a no-op. This keeps an expiry from being extended for data
            // that is not there.
            if (!IsEmpty)
            {
                // GetTimeoutPeriod throws ArgumentException when the configured timeout is
                // negative.
                _ExpirationTime = DateTime.UtcNow.AddSeconds(GetTimeoutPeriod());
                _Logger.Debug(string.Format("Cache will expire at {0}", _ExpirationTime));
            }
        }

        /// <summary>
        /// Check if the cache is empty, expired or dirty
        /// A cache is dirty if current catalog source is different from that of the cached catalog
        /// or if the applicability parser configuration has been changed.
        /// </summary>
        /// <param name="applicabilityCacheConfig">Configuration to check against the configuration stored within the cache</param>
        /// <param name="catalogInfo">The new catalog info object</param>
        /// <param name="delayDays">The new delay days timming</param>
        /// <param name="ringVersion">The new ring version timming</param>
        /// <returns>true if the cache is emtpy, expired or dirty, false otherwise.</returns>
        public bool IsEmptyExpiredOrDirty(ApplicabilityCacheConfig applicabilityCacheConfig, CatalogInfo catalogInfo = null, string delayDays = null, string ringVersion = null)
        {
            if (applicabilityCacheConfig == null)
            {
                throw new ArgumentNullException("applicabilityCacheConfig");
            }

            // In demo mode the cache is always reported invalid, even when it is filled and
            // current, so cached results are never used.
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug("Skipping cached results in demo mode");
                return true;
            }

            if (IsEmpty)
            {
                _Logger.Debug("The cache is empty.");
                return true;
            }

            _Logger.Debug("Checking the cache validity.");

            // The checks do not return early. Every changed condition is logged, and the result is
            // true if any one of them fails.
            var isCacheInvalid = false;

            // An expiration time equal to now already counts as expired. With a timeout of zero,
            // the cache is expired at its first check.
            if (_ExpirationTime <= DateTime.UtcNow)
            {
                _Logger.Debug(string.Format("The cache expired at {0}.", _ExpirationTime.ToLocalTime()));
                isCacheInvalid = true;
            }

            // The source check, and each check below it, is skipped when either side has no value.
            // A null argument, or data cached without that field, never invalidates the cache.
            if (catalogInfo == null || _CachedApplicabilityCacheData?.CatalogSource == null)
            {
                _Logger.Debug("Skipping catalog source check.");
            }
            else if (!catalogInfo.SourceCatalogPath.Equals(_CachedApplicabilityCacheData.CatalogSource))
            {
                _Logger.Debug("The catalog source has changed.");
                isCacheInvalid = true;
            }

            if (catalogInfo == null || _CachedApplicabilityCacheData?.CatalogHash == null)
            {
                _Logger.Debug("Skipping catalog content check.");
            }
            else if (!catalogInfo.CatalogFileHash.SequenceEqual(_CachedApplicabilityCacheData.CatalogHash))
            {
                _Logger.Debug("The catalog content has changed.");
                isCacheInvalid = true;
            }

            if (delayDays == null || _CachedApplicabilityCacheData?.DelayDays == null)
            {
                _Logger.Debug("Skipping delay days check.");
            }
            else if (!delayDays.Equals(_CachedApplicabilityCacheData.DelayDays))
            {
                _Logger.Debug("The setting delay days has changed.");
                isCacheInvalid = true;
            }

            if (ringVersion == null || _CachedApplicabilityCacheData?.RingVersion == null)
            {
                _Logger.Debug("Skipping Ring Version check.");
            }
            else if (!ringVersion.Equals(_CachedApplicabilityCacheData.RingVersion))
            {
                _Logger.Debug("The Ring Version has changed.");
                isCacheInvalid = true;
            }

            // IsConfigDirty reads the cached config's members. A non-empty cache always has a
            // config, because SetData assigns config and data together and ClearCache nulls both
            // together.
            if (IsConfigDirty(applicabilityCacheConfig, _ApplicabilityCacheConfig))
            {
                _Logger.Debug("The cache configuration has changed");
                isCacheInvalid = true;
            }

            if (!isCacheInvalid)
            {
                _Logger.Info("The cache is still valid");
            }

            return isCacheInvalid;
        }

        /// <summary>
        /// Gets the catalog type.
        /// </summary>
        /// <returns></returns>
        public CacheCatalogType GetCacheCatalogType()
        {
            return _CacheCatalogType;
        }

        /// <summary>
        /// Get the cached applicability data.
        /// This does not reset the expiration time.
        /// </summary>
        /// <returns>cached applicability data.</returns>
        public ApplicabilityCacheData GetData()
        {
            // This returns the stored instance without checking expiry or dirtiness. Callers are
            // expected to call IsEmptyExpiredOrDirty first.
            return _CachedApplicabilityCacheData;
        }

        /// <summary>
        /// Set applicability result as the applicability cached data.
        /// Resets expiration time to the current time plus the cache period.
        /// </summary>
        /// <param name="applicabilityCacheConfig">
        /// Configuration data for the applicability parsers mainly to check if the configuration
        /// used to calculate the applicability result has been updated comparing to the data cached in the cache.
        /// </param>
        /// <param name="applicabilityCacheData">Validated applicability result to be cached</param>
        public void SetData(ApplicabilityCacheConfig applicabilityCacheConfig, ApplicabilityCacheData applicabilityCacheData)
        {
            if (applicabilityCacheConfig == null)
            {
                throw new ArgumentNullException("applicabilityCacheConfig");
            }

            if (applicabilityCacheData == null)
            {
                throw new ArgumentNullException("applicabilityCacheData");
            }

            // Validation runs before any field is assigned. A rejected data object leaves the
            // previous config, data and expiration time in place.
            ValidateApplicabilityCacheDataObject(applicabilityCacheData);

            _ApplicabilityCacheConfig = applicabilityCacheConfig;
            _CachedApplicabilityCacheData = applicabilityCacheData;
            // The expiration time is refreshed on every SetData, whether or not the data changed.
            _ExpirationTime = DateTime.UtcNow.AddSeconds(GetTimeoutPeriod());
            _Logger.Debug(string.Format("Cache will expire at {0}", _ExpirationTime.ToLocalTime()));
        }

        /// <summary>
        /// Clear the cached applicability data by setting the applicability cached data with null object.
        /// </summary>
        public void ClearCache()
        {
            // The expiration time is left as is. It is not consulted while the cache is empty,
            // because IsEmpty is checked before the expiry.
            _ApplicabilityCacheConfig = null;
            _CachedApplicabilityCacheData = null;
        }

        /// <summary>
        /// Get the cached data's expiration time.
        /// </summary>
        /// <returns>
        ///  The timeout timespan converted to seconds
        /// </returns>
        private int GetTimeoutPeriod()
        {
            TimeSpan timeoutPeriodTimeSpan = ServiceCfg.Applicability.CacheTimeoutPeriod;
            // Zero is accepted and makes the cache expire as soon as it is set.
            if (timeoutPeriodTimeSpan.TotalSeconds < 0)
            {
                throw new ArgumentException(string.Format("The value (which is '{0}') of the timeout period in the registry is invalid. Value cannot be negative.", timeoutPeriodTimeSpan));
            }
            // The cast drops fractional seconds, so a timeout of 90.7 seconds gives 90. A timeout
            // of one hour gives 3600.
            return (int)timeoutPeriodTimeSpan.TotalSeconds;
        }

        /// <summary>
        ///  Validates the state of the object for population of cache.
        /// </summary>
        /// <param name="applicabilityCacheData">Validated applicability result to be cached.</param>
        private void ValidateApplicabilityCacheDataObject(ApplicabilityCacheData applicabilityCacheData)
        {
            // Only the list matching this cache's catalog type must be non-null; the other list
            // may be null. Catalog types other than Pdk and Isv pass without any check.
            switch (_CacheCatalogType)
            {
                case CacheCatalogType.Pdk:
                    {
                        if (applicabilityCacheData.TorritixUpdatePackageInfoList == null)
                        {
                            throw new ArgumentNullException("'TorritixUpdatePackageInfoList' member cannot be null "
                                + string.Format("when the catalog type of the cache is {0}", _CacheCatalogType));
                        }
                        break;
                    }

                case CacheCatalogType.Isv:
                    {
                        if (applicabilityCacheData.IsvDevicesList == null)
                        {
                            throw new ArgumentNullException("'IsvDevicesList' member cannot be null "
                                + string.Format("when the catalog type of the cache is {0}", _CacheCatalogType));
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Verify that the main flow applicability configuration is equal to cached applicability configuration
        /// </summary>
        /// <param name="applicabilityCacheConfig">Configuration to check against the configuration stored within the cache</param>
        /// <param name="cachedApplicabilityCacheConfig">Configuration to set</param>
        /// <returns>true if main flow applicability configuration is not equal to cached applicability configuration; false otherwise</returns>
        private bool IsConfigDirty(ApplicabilityCacheConfig applicabilityCacheConfig, ApplicabilityCacheConfig cachedApplicabilityCacheConfig)
        {
            // Legacy DCU configuration is available for both PDK and ISV.
            if (IsLegacyDcuConfigDirty(applicabilityCacheConfig.LegacyDcuConfig, cachedApplicabilityCacheConfig.LegacyDcuConfig))
            {
                return true;
            }

            return false;
        }

        private static bool IsLegacyDcuConfigDirty(LegacyDcuConfig legacyDcuConfig, LegacyDcuConfig cachedLegacyDcuConfig)
        {
            // Two null configs count as unchanged. A config that is null on one side only counts
            // as changed.
            if (legacyDcuConfig == null || cachedLegacyDcuConfig == null)
            {
                return !(legacyDcuConfig == null && cachedLegacyDcuConfig == null);
            }

            // Only these four fields are compared.
            if (legacyDcuConfig.CatalogType != cachedLegacyDcuConfig.CatalogType)
            {
                return true;
            }

            if (legacyDcuConfig.InstallDelayInDays != cachedLegacyDcuConfig.InstallDelayInDays)
            {
                return true;
            }

            if (legacyDcuConfig.PrecedenceFlags != cachedLegacyDcuConfig.PrecedenceFlags)
            {
                return true;
            }

            if (legacyDcuConfig.SingleUpdateId != cachedLegacyDcuConfig.SingleUpdateId)
            {
                return true;
            }

            return false;
        }

        private bool AreListSequencesEqual(string[] list1, string[] list2)
        {
            if (list1 == null || list2 == null)
            {
                return (list1 == null && list2 == null);
            }

            return list1.SequenceEqual(list2);
        }
    }

    /// <summary>
    /// Configuration of the applicability parsers stored along with the cached data
    /// </summary>
    public class ApplicabilityCacheConfig
    {
        public LegacyDcuConfig LegacyDcuConfig;
    }

    /// <summary>
    /// Data class for the cache to stores cachable objects that represent an applicability result
    /// </summary>
    internal class ApplicabilityCacheData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicabilityCacheData(
            List<TorritixUpdatePackageInfo> torritixUpdatePackageInfoList,
            PluginManager localPluginManager,
            Dictionary<Guid, ComponentRequestInfo> componentRequestInfoDictionary,
            List<TorritixUpdatePackageInfo> upToDatTorritixUpdatePackageInfoList,
            List<TorritixUpdatePackageInfo> failedTorritixUpdatePackageInfoList,
            List<IsvDevice> isvDevicesList,
            string catalogSource = null,
            byte[] catalogHash = null,
            bool isBKCCompliant = false,
            string delayDays = null,
            string ringVersion = null)
        {
            TorritixUpdatePackageInfoList = torritixUpdatePackageInfoList;
            LocalPluginManager = localPluginManager;
            ComponentRequestInfoDictionary = componentRequestInfoDictionary;
            UpToDateTorritixUpdatePackageInfoList = upToDatTorritixUpdatePackageInfoList;
            FailedTorritixUpdatePackageInfoList = failedTorritixUpdatePackageInfoList;
            IsvDevicesList = isvDevicesList;
            CatalogSource = catalogSource;
            CatalogHash = catalogHash;
            IsBKCCompliant = isBKCCompliant;
            DelayDays = delayDays;
            RingVersion = ringVersion;
        }

        /// <summary>
        /// List of Torritix Update package info derived by the applicability parsing process
        /// </summary>
        public List<TorritixUpdatePackageInfo> TorritixUpdatePackageInfoList { get; protected set; }

        /// <summary>
        /// Represents a collection of plugins that are available to the local machine.
        /// </summary>
        public PluginManager LocalPluginManager { get; protected set; }

        /// <summary>
        /// A Dictionary that maps a component ID to ComponentRequestInfo object.
        /// </summary>
        public Dictionary<Guid, ComponentRequestInfo> ComponentRequestInfoDictionary { get; protected set; }

        /// <summary>
        /// A list that contains up to date packages.
        /// </summary>
        public List<TorritixUpdatePackageInfo> UpToDateTorritixUpdatePackageInfoList { get; protected set; }

        /// <summary>
        /// A list of Torritix Update Package Info which corresponds to the curated list (Hiddenlist) of updates
        /// </summary>
        public List<TorritixUpdatePackageInfo> FailedTorritixUpdatePackageInfoList { get; protected set; }

        /// <summary>
        /// A list of Hardware components which have Isv software
        /// </summary>
        public List<IsvDevice> IsvDevicesList { get; protected set; }

        /// <summary>
        /// The point in the file system where the catalog had being obtained
        /// </summary>
        public string CatalogSource { get; protected set; }

        /// <summary>
        /// The Hashsum of the catalog file
        /// </summary>
        public byte[] CatalogHash { get; protected set; }

        /// <summary>
        /// The flag to indicate whether the machine is BKC compliant or not
        /// </summary>
        public bool IsBKCCompliant { get; protected set; }

        /// <summary>
        /// Delay days being setting within DU scripts but not de facto effective setting
        /// </summary>
        public string DelayDays { get; protected set; }

        /// <summary>
        /// The Ring Version setting at the time it retrieves the catalog
        /// </summary>
        public string RingVersion { get; protected set; }
    }
}
