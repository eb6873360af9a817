/*
 * Builds LegacyDcuConfig objects for PDK, ISV and mandatory-update runs from an application name,
 * a proxy and a parameter set. Each public getter first stores its arguments in static fields
 * through Initialize, and then a builder method reads those fields, so the builder must run after
 * Initialize within the same call. The full configs may fetch a precedence catalog through
 * CatalogDomain. The caching-related variants set only the four fields that ApplicabilityCache
 * compares when it decides whether cached results are dirty. Install delay and precedence flags
 * depend on whether the application name matches the Torritix Update identifier.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.Models;


namespace Torritix.Obviria.Update.Operations.Domain
{
    public class ApplicabilityConfig
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (ApplicabilityConfig));

        /// <summary>
        /// Static state shared by every getter; each public call overwrites it before building.
        /// </summary>
        private static string _appName;
        private static ProxyInfo _proxy;
        private static LegacyDcuConfigParameters _parameters;
        private static CancellationToken _cancellationToken;
        
        private const string DuApplicationIdentifier = "Torritix Update";
        private const string CyberelApplicationIdentifer = "Cyberel Update";
        private const string TorritixPrecisionOptimizerIdentifier = "DPO";
        
        public static LegacyDcuConfig GetPdkUpdateConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeUpdateConfig(ClientCatalogType.Pdk);
        }

        public static LegacyDcuConfig GetIsvUpdateConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeUpdateConfig(ClientCatalogType.Isv);
        }

        /// <summary>
        /// Sets only PrecedenceFlags, CatalogType, InstallDelayInDays and SingleUpdateId, the
        /// fields IsLegacyDcuConfigDirty compares, so no precedence catalog is fetched here.
        /// </summary>
        public static LegacyDcuConfig GetCachingRelatedPdkUpdateConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeCachingRelatedUpdateConfig(ClientCatalogType.Pdk);
        }

        public static LegacyDcuConfig GetCachingRelatedIsvUpdateConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeCachingRelatedUpdateConfig(ClientCatalogType.Isv);
        }

        public static LegacyDcuConfig GetMandatoryUpdatesConfig(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters)
        {
            Initialize(appName, proxy, parameters, _cancellationToken);
            return InitializeMandatoryUpdateConfig();
        }

        /// <summary>
        /// Determines whether or not this configuration is for Torritix Update.
        /// </summary>
        private static bool IsTorritixUpdate 
        {
            // Exact, case-sensitive comparison; any other name, including null, drops the
            // Hiddenlist flag and gives an install delay of 0.
            get { return _appName == DuApplicationIdentifier; }
        }

        private static void Initialize(string appName, ProxyInfo proxy, LegacyDcuConfigParameters parameters, CancellationToken cancellationToken)
        {
            _appName = appName;
            _proxy = proxy;
            _parameters = parameters;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// The precedence catalog is fetched only for a PDK catalog that is not custom; ISV and
        /// custom PDK configs get an empty path instead.
        /// </summary>
        private static LegacyDcuConfig InitializeUpdateConfig(ClientCatalogType catalogType)
        {
            return new LegacyDcuConfig
            {
                CatalogType = GetCatalogType(catalogType),
                InventoryFilePath = _parameters.InventoryFilePath,
                SingleUpdateId = _parameters.ForceUpdateReleaseId,
                IsCustomListsIgnored = _parameters.IsCustomListsIgnored,
                IgnoredComponentIds = GetIgnoredComponents(),
                InstallDelayInDays = GetInstallDelay(),
                PrecedenceFlags = SetPrecendenceCapabilities(catalogType),
                PrecedenceCatalogFilePath = (catalogType == ClientCatalogType.Pdk && !IsCustomPdkCatalog(catalogType))
                    ? CatalogDomain.GetPrecedenceCatalog(_parameters.Results, _appName, _proxy, _cancellationToken)
                    : string.Empty,
                BaseLocationUri = _parameters.BaseLocationUri,
                SelectedCatalog = _parameters.SelectedCatalog,
                Results = _parameters.Results
            };
        }

        private static LegacyDcuConfig InitializeCachingRelatedUpdateConfig(ClientCatalogType catalogType)
        {
            return new LegacyDcuConfig
            {
                PrecedenceFlags = SetPrecendenceCapabilities(catalogType),
                CatalogType = GetCatalogType(catalogType),
                InstallDelayInDays = GetInstallDelay(),
                SingleUpdateId = _parameters.ForceUpdateReleaseId,
            };
        }

        /// <summary>
        /// CatalogType, PrecedenceFlags and InstallDelayInDays keep their defaults here, and the
        /// precedence catalog is fetched every time, with no catalog-type check.
        /// </summary>
        private static LegacyDcuConfig InitializeMandatoryUpdateConfig()
        {
            return new LegacyDcuConfig
            {
                InventoryFilePath = _parameters.InventoryFilePath,
                PrecedenceCatalogFilePath = CatalogDomain.GetPrecedenceCatalog(_parameters.Results, _appName, _proxy, _cancellationToken),
                BaseLocationUri = _parameters.BaseLocationUri,
                Results = _parameters.Results
            };
        }

        /// <summary>
        /// ISV passes through unchanged; PDK becomes CustomPdk when the catalog registry setting is
        /// custom and otherwise stays Pdk.
        /// </summary>
        private static ClientCatalogType GetCatalogType(ClientCatalogType catalogType)
        {
            if (catalogType == ClientCatalogType.Isv)
            {
                return ClientCatalogType.Isv;
            }

            return IsCustomPdkCatalog(catalogType) ? ClientCatalogType.CustomPdk : catalogType;
        }

        public static bool IsCustomPdkCatalog(ClientCatalogType catalogType)
        {
            return (catalogType == ClientCatalogType.Pdk
                && CatalogDomain.IsCatalogRegistrySettingCustom);
        }

        /// <summary>
        /// ISV gets only Ignore. PDK gets Blocklist and Greenlist, plus Hiddenlist when the
        /// application is Torritix Update.
        /// </summary>
        private static PrecedenceFlags SetPrecendenceCapabilities(ClientCatalogType catalogType)
        {
            if (catalogType == ClientCatalogType.Isv)
            {
                return PrecedenceFlags.Ignore;
            }

            var precedenceFlags = PrecedenceFlags.Blocklist | PrecedenceFlags.Greenlist;

            if (IsTorritixUpdate)
            {
                precedenceFlags |= PrecedenceFlags.Hiddenlist;
            }

            return precedenceFlags;
        }

        /// <summary>
        /// Returns the Id of each ISV lock in IgnoreList, or a new empty list when there are none,
        /// so the config never holds null here.
        /// </summary>
        private static List<string> GetIgnoredComponents()
        {
            var ignoredComponents = IgnoreList.IsvLocks;

            if (ignoredComponents == null || !ignoredComponents.Any())
            {
                return new List<string>();
            }

            return ignoredComponents.Select(isvLock => isvLock.Id).ToList();
        }

        /// <summary>
        /// With the default cadence of 7, the default delay is 2 * 7 + 6 = 20 days. Other
        /// applications get 0. Torritix Update uses the stored setting unless it is -1, in which
        /// case AssignInstallDelay picks a value.
        /// </summary>
        private static int GetInstallDelay(int catalogCadence = 7)
        {
            int defaultDelay = (2 * catalogCadence) + 6;

            return (IsTorritixUpdate)
                ? (((int)ServiceCfg.Settings.InstallDelayInDays == -1) ? AssignInstallDelay(defaultDelay) : (int)ServiceCfg.Settings.InstallDelayInDays)
                : 0;
        }

        /// <summary>
        /// Millisecond runs from 0 to 999, so modulo 100 yields 0 to 99. For example, 347 gives 47,
        /// which falls in 40–54 and returns the default, while 360 gives 60 and returns 0. The
        /// choice is written back to ServiceCfg.Settings, so later calls read it instead of -1.
        /// </summary>
        private static int AssignInstallDelay(int defaultDelay)
        {
            int lastDigit = System.DateTime.Now.Millisecond % 100;
            int installDelay = lastDigit >= 40 && lastDigit <= 54 ? defaultDelay : 0;
            ServiceCfg.Settings.InstallDelayInDays = installDelay;

            return installDelay;
        }
    }
}
