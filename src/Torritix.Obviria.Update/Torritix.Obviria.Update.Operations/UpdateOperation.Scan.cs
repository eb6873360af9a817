/*
 * Scans for applicable updates of three kinds: catalog (PDK) updates plus local plugin updates,
 * ISV updates, and prescribed updates. A fourth routine checks a requested update list against a
 * fresh PDK scan. Each scan walks the same progress stages in order: start or preparation,
 * inventory collection, then processing. Every stage is entered and then exited, and cancellation
 * is checked between stages. PDK and ISV results are stored in an applicability cache keyed by
 * catalog and exclusion window. The BKC compliance and penetration state is written to the service
 * configuration as a side effect of scanning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Encapsulates all functionality common to the various update operations
    /// </summary>
    internal abstract partial class UpdateOperation : Operation
    {
        #region Private methods

        /// <summary>
        /// Identifies all applicable PDK and plugin updates and stores them in the scan results.
        /// </summary>
        /// <param name="results">ApplicableUpdatesData object in which the scan results will be stored</param>
        /// <param name="updateOperationType">Type of operation to be used in determining the list of updates (e.g. pre-boot)</param>
        /// <param name="applicationName">The application requesting the information</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <param name="skipStageProcessing">Flag indicating whether or not to skip staging</param>
        /// <param name="apiCatalogLocation">Catalog used by ABI provided by an
        /// outside source</param>
        private void GetNewScanResults(
            ExtendedApplicableUpdatesData results,
            UpdateOperationType updateOperationType,
            string applicationName,
            PluginManager globalPluginManager,
            CancellationToken cancellationToken,
            bool skipStageProcessing,
            string apiCatalogLocation,
            CatalogInfo catalogInfo,
            PdkCatalog inventoryComponent,
            string systemId,
            ApplicabilityCache cache,
            ApplicabilityCacheConfig cacheConfig,
            Dictionary<string, object> extendedParameters = null
            )
        {
            // Starts empty. It is filled from the catalog applicability scan, then extended with
            // plugin updates and, for retry scans, previously failed updates, before being handed
            // to the results.
            var pdkUpdates = new List<TorritixUpdatePackageInfo>();
            // A FORCE or RETRYFAILED entry that is absent comes back null after the cast, and
            // GetValueOrDefault turns that into false, so both options are off unless explicitly
            // set.
            bool forceScan = ((bool?)ExtendedParameters.GetValidExtendedParameter("FORCE", extendedParameters)).GetValueOrDefault();
            bool retryFailedScan = ((bool?)ExtendedParameters.GetValidExtendedParameter("RETRYFAILED", extendedParameters)).GetValueOrDefault();
            _Logger.Info($"Force Scan: {forceScan}");
            _Logger.Info($"Scanning for previously failed updates: {retryFailedScan}");
            // The inventory collector is refreshed from the catalog component passed in before
            // inventory collection starts, so the inventory stage below works against that
            // catalog.
            UpdateInventoryCollectorFromCatalog(cancellationToken, inventoryComponent);

            //Finish Stage 0 (completing preparation operations)
            ExitStage(ProgressStage.CheckForUpdates,skipStageProcessing);

            // Cancellation is checked at each stage boundary, so a cancel request takes effect
            // between stages rather than in the middle of one.
            AbortIfCanceled( cancellationToken, null);
            

            //Start Stage 1 (collecting inventory)
            EnterStage(ProgressStage.GetUpdateListInventory, null,skipStageProcessing);

            // Forwards inventory progress fractions into whichever stage is current, passing null
            // and false as the other two arguments.
            var updatedProgress = new Action<float>(progress => UpdateStage(progress, null, false));

            // An empty or null path is the only signal of inventory failure that this method
            // checks.
            string inventoryPath = GetInventoryFilePath( cancellationToken, updatedProgress, inventoryComponent);

            //Finish Stage 1 ( collecting inventory)
            ExitStage(ProgressStage.GetUpdateListInventory,skipStageProcessing);

            if (string.IsNullOrEmpty(inventoryPath))
            {
                // On inventory failure, stage 2 is entered and exited at once, so progress still
                // passes through every stage before the method returns with the failure code.
                results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.InventoryFailure);
                //Start and Finish Stage 2 (Preparing Update)
                EnterStage(ProgressStage.GetUpdateListProcessing, null, skipStageProcessing);
                ExitStage(ProgressStage.GetUpdateListProcessing,skipStageProcessing);
                return;
            }

            AbortIfCanceled( cancellationToken, null);

            //Start Stage 2 ( Preparing Update)
            EnterStage(ProgressStage.GetUpdateListProcessing, null,skipStageProcessing);

            #region Evaluate Local Plugins
            
            // The finally block exits stage 2 on every path out of this block, including the early
            // returns and the exception thrown for an unsupported operation type.
            try
            {
                // When the caller supplies no system id, both the id and the catalog info are
                // resolved here, and any catalogInfo the caller passed is replaced. A
                // caller-supplied catalogInfo is therefore used only together with a
                // caller-supplied system id.
                if (string.IsNullOrEmpty(systemId))
                {
                    systemId = InventoryDomain.GetSystemId();
                    if (string.IsNullOrEmpty(systemId))
                    {
                        _Logger.Error("Unable to determine system ID by any means possible.");
                        results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.GeneralFailure);
                        return;
                    }

                    catalogInfo = CatalogDomain.GetSystemCatalogInfo(
                        results,
                        applicationName,
                        ProxyInfo,
                        cancellationToken,
                        apiCatalogLocation,
                        InventoryDomain.IsDefaultSourceLocation,
                        systemId,
                        out inventoryComponent); 
                }
               
                // Covers both a null catalogInfo passed in by the caller and a failed catalog
                // lookup above.
                if (catalogInfo == null)
                {
                    SetNoCatalogResult(results, systemId);
                    return;
                }

                // A null base URI means downloads cannot be located. The result records a
                // diagnostic message, a cannot-find-update-file code and an unable-to-download
                // auxiliary flag.
                Uri catalogurl = CatalogDomain.ComputeBaseLocationURI(catalogInfo);
                if (catalogurl == null)
                {
                    String baseErrorMessage = "The base location for updates could not be determined.";
                    _Logger.Error(baseErrorMessage);
                    results.AddDiagnosticMessage(baseErrorMessage);
                    results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.ErrorCannotFindUpdateFile);
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.UnableToDownloadUpdates);
                    return;
                }

                LegacyDcuConfig pdkCfg;
                // Only the two PDK operation types are accepted. Any other value throws, and the
                // finally block still closes stage 2.
                switch (updateOperationType)
                {
                    case UpdateOperationType.GetPdkUpdates:
                        pdkCfg = GetPdkConfig(results, ProxyInfo, inventoryPath, catalogurl, catalogInfo);
                        break;

                    case UpdateOperationType.GetPdkUpdatesIgnoreCustomLists:
                        pdkCfg = GetPdkIgnoreCustomListsConfig(results, ProxyInfo, inventoryPath, catalogurl, catalogInfo);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("updateOperationType", updateOperationType, null);
                }

                // This is the catalog-based applicability scan. The plugin and retry lists below
                // are appended to its result.
                pdkUpdates = GetPdkUpdates(pdkCfg);

                PluginManager globalPlugins = null;
                Dictionary<Guid, ComponentRequestInfo> pluginRequestInfo = null;
                // Plugin updates are evaluated only for a PDK catalog. For any other catalog type,
                // an empty local manager is created so the cache entry still carries a plugin
                // manager.
                if (pdkCfg.CatalogType == ClientCatalogType.Pdk)
                {
                    // The manager may come from the cache unless forceScan is set, and it is null
                    // when loading did not complete in time, which skips plugin evaluation.
                    globalPlugins = GetLocalPluginManager(cache, forceScan);
                    if (globalPlugins != null)
                    {
                        var pkgInfos = GetPluginUpdates(
                                globalPluginManager, 
                                globalPlugins, 
                                cancellationToken, 
                                out pluginRequestInfo);

                        _Logger.Info(pkgInfos != null ? $"Found {pkgInfos.Count} plugin updates." : "No plugin updates found.");
                        pdkUpdates.AddRange( pkgInfos );
                    }
                    else
                    {
                        _Logger.Info("Skipped processing plugin updates.");
                    }
                }
                else
                {
                    _Logger.Info(
                        "No plugin updates evaluated, as this is not a PDK catalog.");

                    // empty PluginManager to track the InteractiveState
                    globalPlugins = new PluginManager(PluginGroup.Local);
                }

                // This single value feeds the cache entry, the service configuration and the scan
                // results, so all three agree for this scan.
                bool isBkcCompliant = CatalogDomain.isBkcCompliant;
                // The cache is written only for a full default scan with no remediation
                // parameters, no component-id filter and no retry. A scan with any of these set
                // leaves the existing cache entry in place.
                if (!InventoryCollector.IsRemediationParametersSet() && !retryFailedScan && !InventoryCollector.IsComponentIdParameterSet())
                {
                    List<TorritixUpdatePackageInfo> UpToDateItems = new List<TorritixUpdatePackageInfo>();
                    // Up-to-date and failed items arrive as JSON strings and are deserialized one
                    // by one. The failed list is null-checked with ?.Count, where null > 0
                    // evaluates to false; the up-to-date list is not null-checked.
                    List<string> upToDateItemsExtractedFromJson = pdkCfg.Results.GetUpToDateTorritixUpdatePackageInfoList();
                    if (upToDateItemsExtractedFromJson.Count > 0)
                    {
                        foreach (var upToDateItem in upToDateItemsExtractedFromJson)
                        {
                            UpToDateItems.Add(JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(upToDateItem));
                        }
                    }
                    List<TorritixUpdatePackageInfo> FailedItems = new List<TorritixUpdatePackageInfo>();
                    List<string> failedItems = pdkCfg.Results.GetFailedTorritixUpdatePackageInfoList();
                    if (failedItems?.Count > 0)
                    {
                        foreach (var failedDuPackage in failedItems)
                        {
                            FailedItems.Add(JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(failedDuPackage));
                        }
                    }
                    // The cache entry holds applicable updates, the plugin manager and its request
                    // info, up-to-date and failed items, no ISV list, the catalog path and hash,
                    // and the BKC flag. It also holds the exclusion window, which is the
                    // configured day count for DCU/DCDM clients and "0" otherwise, plus
                    // RingVersion.
                    var data = new ApplicabilityCacheData(pdkUpdates, globalPlugins, pluginRequestInfo, UpToDateItems, FailedItems, null, catalogInfo.SourceCatalogPath, catalogInfo.CatalogFileHash, isBkcCompliant, Constants.Client.IsDCUorDCDMClient(ApplicationName) ? Settings.General.ExcludeUpdatesFromLastNDays : "0", RingVersion);
                    cache.SetData(cacheConfig, data);
                }


                // Recorded in local time on every successful pass through processing, whether or
                // not the cache was written.
                ServiceCfg.LastCheckTimestamp = DateTime.Now;
                ServiceCfg.BestKnownCfg.BkcCompliant = isBkcCompliant;
                results.SetIsBKCCompliant(isBkcCompliant);
               // Penetration rate and the not-installed list are computed when the system is BKC
               // compliant or the custom catalog info check returns true. Otherwise, both BKC
               // histories are cleared.
               if(isBkcCompliant|| pdkCfg.Results.GetCustomCatalogInfo() ) 
                {
                    var upToDatItems  = pdkCfg.Results.GetUpToDateTorritixUpdatePackageInfoList();
                    var failedItems = pdkCfg.Results.GetFailedTorritixUpdatePackageInfoList();
                    // The rate is computed from the applicable list and the raw JSON up-to-date
                    // and failed lists. At this point, applicable updates do not yet include retry
                    // items.
                    var penetrationRate = BkcOperations.CalculatePenetrationRate(pdkUpdates, upToDatItems, failedItems);
                    ServiceCfg.BestKnownCfg.PenetrationRate = penetrationRate;
                    List<TorritixUpdatePackageInfo> NotInstalledBkcUpdatesList = new List<TorritixUpdatePackageInfo>();
                    if (failedItems != null)
                    {
                        failedItems.ForEach((failedItem) =>
                        {
                            TorritixUpdatePackageInfo updatePackageItem = JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(failedItem);
                            NotInstalledBkcUpdatesList.Add(updatePackageItem);
                        });
                    }
                    // Failed items come first, then applicable ones. Only entries whose
                    // IsBkcSupportedPackage returns true are written to the BKC store.
                    NotInstalledBkcUpdatesList.AddRange(pdkUpdates);
                    BkcOperations.WriteNotInstalledUpdatesToBkcReg(NotInstalledBkcUpdatesList.Where((TorritixUpdatePackageInfo item) => item.IsBkcSupportedPackage()).ToList());
                    _Logger.Info("BKC Penetration rate after scan operation: " + penetrationRate + ".");
                }
                else
                {
                    // Clears both the penetration-rate history and the full BKC update history, so
                    // no BKC state carries over from an earlier compliant scan.
                    BkcList.RemoveBkcPenerationRateHistory();
                    BkcList.RemoveAllBkcHistory();
                }

                // Failed items are deserialized, passed through the ignore list's retry rules with
                // false as the second argument, and appended. This happens after the cache and BKC
                // steps, so retry updates are neither cached nor counted in the penetration rate.
                if (retryFailedScan) // fetch failed updates and add it to applicable updates
                {
                    var failedItems = pdkCfg.Results.GetFailedTorritixUpdatePackageInfoList().Select(failedItemString => JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(failedItemString))?.ToList();
                    var retryUpdates = IgnoreList.GetUpdatesApplicableForRetry(failedItems, false);
                    _Logger.Info($"{retryUpdates?.Count} previously failed updates were obtained using catalog {catalogInfo.SourceCatalogPath}");
                    pdkUpdates.AddRange(retryUpdates);
                }

                _Logger.Info($"{pdkUpdates?.Count} applicable updates were obtained using catalog {catalogInfo.SourceCatalogPath}");
                // The success code is set only when this line is reached. Each earlier return has
                // already set its own failure code, except the ArgumentOutOfRangeException path.
                results.SetPdkUpdates(pdkUpdates);
                results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.Success);
            }
            finally
            {
                ExitStage(ProgressStage.GetUpdateListProcessing,skipStageProcessing);
            }

            #endregion
        }

        /// <summary>
        /// Returns the local plugin manager held in the cache unless forceScan is set or the cache
        /// is empty. Otherwise, it loads a fresh manager synchronously with a bounded wait and
        /// returns null if loading did not finish successfully.
        /// </summary>
        private static PluginManager GetLocalPluginManager(ApplicabilityCache cache, bool forceScan = false)
        {
            PluginManager localPluginMgr = null;
            if (!forceScan)
            {
                // A null cache or null cache data gives a null manager here, which leads to a
                // fresh load below.
                localPluginMgr = cache?.GetData()?.LocalPluginManager;
            }

            // A fresh load also happens when the cache reports itself empty, even if a manager
            // object was found.
            if (localPluginMgr == null || cache.IsEmpty)
            {
                _Logger.Debug("Initializing local plugin manager.");
                var manager = new PluginManager(PluginGroup.Local);

                _Logger.Info("Plugin manager initialization started and waiting for completion.");
                // Loading is not tied to the scan's cancellation token, so only the timeout below
                // limits how long the scan waits.
                var loadTask = manager.LoadAsync(CancellationToken.None);
                try
                {
                    // Wait with a timeout returns false rather than throwing when time runs out. A
                    // faulted or canceled task throws AggregateException, which is swallowed here.
                    loadTask.Wait(PLUGIN_INITIALIZATION_TIMEOUT);
                }
                catch (AggregateException)
                {
                    // Faulted or canceled load is handled by the status check below.
                }
                // Any status other than RanToCompletion discards the manager: still running after
                // the timeout, faulted or canceled. The caller then receives null and skips plugin
                // updates, though the message here always says timed out.
                if (loadTask.Status != TaskStatus.RanToCompletion)
                {
                    _Logger.Info("Plugin manager initialization timed out.");
                    manager = null;
                }

                // Task status, flags and exception are logged on every fresh load, including a
                // successful one.
                _Logger.Info(
                    "Plugin manager initialization returned with " +
                    $"Status Value: [{loadTask.Status}]; " +
                    $"IsCompleted Value: [{loadTask.IsCompleted}];  " +
                    $"IsFaulted Value: [{loadTask.IsFaulted}]; " +
                    $"IsCanceled Value: [{loadTask.IsCanceled}]; " +
                    $"Exception details: [{loadTask.Exception}];");
                return manager;
            }
            return localPluginMgr;
        }

        /// <summary>
        /// Identifies all ISV updates.
        /// </summary>
        /// <param name="skipStageProcessing">Flag indicating whether or not to skip staging</param>
        protected List<IsvDevice> GetIsvUpdatesWithCaching(string applicationName, bool skipStageProcessing, CancellationToken cancellationToken)
        {
            // Each failure path below returns this empty list rather than null.
            var isvUpdateList = new List<IsvDevice>();

            AbortIfCanceled( cancellationToken, null);

            EnterStage(ProgressStage.GetUpdateListStart, null,skipStageProcessing);

            _Logger.ActivityNormal(applicationName, "Checking for ISV updates");

            var isvApplicabilityCacheConfig = GetIsvApplicabilityCacheConfig(ProxyInfo);
            // One shared cache instance is used per catalog type, so this ISV entry is independent
            // of the PDK cache.
            var isvCache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Isv);

            // Get isv catalog
            string isvCabPath = CatalogDomain.GetIsvCatalog(applicationName, null, cancellationToken);
            if (string.IsNullOrEmpty(isvCabPath))
            {
                _Logger.Error("Unable to obtain the ISV catalog.");
                return isvUpdateList;
            }

            //Load the CabPathFile
            DupCatalogManifest isvCatalogManifest = CatalogInfo.LoadCatalogFile(string.Empty, isvCabPath, ClientCatalogType.Isv);
            if (isvCatalogManifest == null)
            {
                _Logger.Error("Unable to load the ISV catalog.");
                return isvUpdateList;
            }

            // The manifest is converted to a PDK catalog for inventory and base location. The
            // catalog info used as the cache key takes the ISV cab URI as its source path.
            var newIsvCatalog = CatalogDomain.ManifestToPdkCatalog(null, isvCatalogManifest, isvCabPath);
            var isvCatalogInfo = new CatalogInfo(CatalogDomain.IsvCatalogCabUri().ToString(), isvCabPath, isvCatalogManifest);

            // Cached data is reused unless the entry is empty, expired or dirty for this config,
            // catalog and exclusion window. The window uses the same DCU/DCDM rule as the PDK
            // cache.
            if (!isvCache.IsEmptyExpiredOrDirty(isvApplicabilityCacheConfig, isvCatalogInfo, Constants.Client.IsDCUorDCDMClient(ApplicationName) ? Settings.General.ExcludeUpdatesFromLastNDays : "0"))
            {
                isvUpdateList = isvCache.GetData().IsvDevicesList;
                _Logger.Info(@"Applicable ISV updates were retrieved from the cache.");
                _Logger.ActivityNormal(applicationName, "Applicable ISV updates were retrieved from the cache.");

                // On a cache hit, the processing stage is entered and exited immediately so
                // progress still reaches it.
                EnterStage(ProgressStage.GetUpdateListProcessing, null,skipStageProcessing);
                ExitStage(ProgressStage.GetUpdateListProcessing,skipStageProcessing);
            }
            else
            {
                AbortIfCanceled(cancellationToken, null);

                // The converted catalog's own base location is preferred. When it is empty, the
                // location is built from the manifest's base location and access protocols.
                var baseLocation = string.IsNullOrEmpty(newIsvCatalog?.BaseLocation) ? CatalogDomain.MakeBaseLocationUri(isvCatalogManifest.BaseLocation, isvCatalogManifest.BaseLocationAccessProtocols) : newIsvCatalog?.BaseLocationUri;
                if (baseLocation == null)
                {
                    _Logger.Error("The base location for ISV updates could not be determined.");
                    return isvUpdateList;
                }
                // The inventory collector is updated only after a usable base location is
                // confirmed.
                UpdateInventoryCollectorFromCatalog(cancellationToken, newIsvCatalog);
                ExitStage(ProgressStage.GetUpdateListStart,skipStageProcessing);

                AbortIfCanceled(cancellationToken, null);

                EnterStage(ProgressStage.GetUpdateListInventory, null,skipStageProcessing);

                string inventoryPath = GetInventoryFilePath( cancellationToken, progress => UpdateStage(progress, null, false), newIsvCatalog);

                ExitStage(ProgressStage.GetUpdateListInventory,skipStageProcessing);

                // An empty inventory path returns the empty list without entering the processing
                // stage or writing the cache.
                if (string.IsNullOrEmpty(inventoryPath))
                {
                    return isvUpdateList;
                }

                AbortIfCanceled(cancellationToken, null);

                EnterStage(ProgressStage.GetUpdateListProcessing, null,skipStageProcessing);

                var isvConfig = GetIsvConfig(ProxyInfo, inventoryPath, baseLocation, isvCatalogInfo);
                isvUpdateList = GetIsvUpdates(isvConfig, cancellationToken);

                ExitStage(ProgressStage.GetUpdateListProcessing,skipStageProcessing);
                // Only the ISV list is set in this cache entry. BKC is always false here, and no
                // RingVersion argument is passed.
                var data = new ApplicabilityCacheData(null, null, null, null, null, isvUpdateList, isvCatalogInfo.SourceCatalogPath, isvCatalogInfo.CatalogFileHash, false, Constants.Client.IsDCUorDCDMClient(ApplicationName) ? Settings.General.ExcludeUpdatesFromLastNDays : "0");
                isvCache.SetData(isvApplicabilityCacheConfig, data);
            }

            _Logger.Info($"Found {isvUpdateList?.Count} ISV updates");

            return isvUpdateList;
        }

        /// <summary>
        /// Collects the applicable PDK updates.
        /// </summary>
        protected List<TorritixUpdatePackageInfo> GetPdkUpdates(LegacyDcuConfig config, DateTime testDate = default(DateTime))
        {
            // A default testDate runs the normal applicability evaluation. Any other date is
            // passed through to the overload that takes it.
            var updates = testDate == default(DateTime) ? Applicability.GetPdkUpdates(config, ApplicationName) : Applicability.GetPdkUpdates(config, ApplicationName, testDate);
            // Raw applicability results are mapped to package infos resolved against the config's
            // base location URI.
            var results = Applicability.MapToTorritixUpdateComponentInfos(updates, config.BaseLocationUri, config);
            return results;
        }

        /// <summary>
        /// Collects the applicable ISV updates.
        /// </summary>
        protected List<IsvDevice> GetIsvUpdates(LegacyDcuConfig isvConfig, CancellationToken cancellationToken)
        {
            // Raw ISV applicability data is mapped to report devices, which uses the proxy and
            // cancellation token.
            var isvData = Applicability.GetIsvUpdates(isvConfig, ApplicationName);
            var devices = Applicability.MapToIsvReportDevice(isvData, isvConfig.BaseLocationUri, ApplicationName, ProxyInfo, cancellationToken);
            return devices;
        }

        /// <summary>
        /// Collects the applicable prescribed updates.
        /// </summary>
        protected List<TorritixUpdatePackageInfo> GetPrescribedUpdates(string appName, bool skipStageProcessing, CancellationToken cancellationToken)
        {
            // Every failure path below returns this empty list. Each such path logs a warning or
            // an error first, except the inventory failure.
            var mandatoryUpdateList = new List<TorritixUpdatePackageInfo>();

            AbortIfCanceled( cancellationToken, null);

            EnterStage(ProgressStage.GetUpdateListStart, null,skipStageProcessing);

            // Prescribed updates depend on the system id to pick a catalog from the index catalog,
            // so without one the scan stops before downloading anything.
            string systemId = InventoryDomain.GetSystemId();
            if (string.IsNullOrEmpty(systemId))
            {
                _Logger.Warn("Unable to obtain the system id. No prescribed updates will be returned");
                return mandatoryUpdateList;
            }

            // This empty result object gathers information from index catalog retrieval and is
            // later passed into the config parameters.
            var indexExtendedData = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();
            string indexCabPath = CatalogDomain.GetIndexCatalog(indexExtendedData, appName, null, cancellationToken);
            if (string.IsNullOrEmpty(indexCabPath))
            {
                _Logger.Warn("Unable to download the index catalog, No prescribed updates will be returned");
                return mandatoryUpdateList;
            }

            // The hidden catalog for this system is taken from the index catalog. A null catalog
            // or an empty path both mean no prescribed updates exist.
            PdkCatalog hiddenCatalog = CatalogDomain.GetCatalogInformationFromIndexCatalog(indexExtendedData, indexCabPath, appName, cancellationToken, systemId);
            if (string.IsNullOrEmpty(hiddenCatalog?.Path))
            {
                _Logger.Warn("Unable to find any updates for the current system in the index catalog. No prescribed updates will be returned");
                return mandatoryUpdateList;
            }

            // The BKC flag is stored in the service configuration here as well. Unlike the PDK
            // scan, no penetration rate is computed.
            bool isBkcCompliant = CatalogDomain.isBkcCompliant;
            _Logger.Info($"Setting the BkcCompliant value to {isBkcCompliant}");
            ServiceCfg.BestKnownCfg.BkcCompliant = isBkcCompliant;

            Uri baseLocation  =hiddenCatalog?.BaseLocationUri;
            if (baseLocation == null)
            {
                _Logger.Error("The base location for updates could not be determined.");
                return mandatoryUpdateList;
            }

            try
            {
                // Unlike the PDK and ISV paths, a failure to update the inventory collector is
                // logged and the scan continues.
                UpdateInventoryCollectorFromCatalog(cancellationToken, hiddenCatalog);
            }
            catch (System.Exception ex)
            {
                _Logger.Warn($"Could not update Inventory collector [{ex.Message}], continuing...");
            }

            ExitStage(ProgressStage.GetUpdateListStart, skipStageProcessing);

            AbortIfCanceled(cancellationToken, null);

            //Start Stage 1 (collecting inventory)
            EnterStage(ProgressStage.GetUpdateListInventory, null, skipStageProcessing);

            var updatedProgress = new Action<float>(progress => UpdateStage(progress, null, false));

            // Get the Xml Inventory file
            string inventoryPath = GetInventoryFilePath( cancellationToken, updatedProgress, hiddenCatalog);

            //Finish Stage 1 ( collecting inventory)
            ExitStage(ProgressStage.GetUpdateListInventory,skipStageProcessing);

            if (string.IsNullOrEmpty(inventoryPath))
            {
                return mandatoryUpdateList;
            }

            AbortIfCanceled( cancellationToken, null);

            //Start Stage 2 ( Preparing Update)
            EnterStage(ProgressStage.GetUpdateListProcessing, null,skipStageProcessing);
            // Carries the index data, the inventory file and the base location. The remaining
            // arguments are null, empty or false.
            var extendedConfigVariables = new LegacyDcuConfigParameters(indexExtendedData, inventoryPath, baseLocation, null, "", false, null);
            var preLoadMandatoryApplicabilityConfig = ApplicabilityConfig.GetMandatoryUpdatesConfig(ApplicationIdentifier, ProxyInfo, extendedConfigVariables);
            // Dispatches to the config-based overload below, which evaluates the hidden catalog's
            // updates.
            mandatoryUpdateList = GetPrescribedUpdates(preLoadMandatoryApplicabilityConfig);

            ExitStage(ProgressStage.GetUpdateListProcessing,skipStageProcessing);

            _Logger.Info($"Found {mandatoryUpdateList?.Count} prescribed updates");

            return mandatoryUpdateList;
        }

        /// <summary>
        /// Collects the applicable prescribed updates.
        /// </summary>
        protected List<TorritixUpdatePackageInfo> GetPrescribedUpdates(LegacyDcuConfig config)
        {
            // Prescribed updates are the hidden updates that the applicability engine evaluates
            // against this config.
            var mandatoryUpdateList = Applicability.GetHiddenUpdates(config);
            return mandatoryUpdateList;
        }

        protected List<TorritixUpdatePackageInfo> GetPluginUpdates(
            PluginManager globalPluginManager,
            PluginManager localPluginManager, 
            CancellationToken cancellationToken,
            out Dictionary<Guid, ComponentRequestInfo> pluginRequestInfo)
        {
            // Adds this operation's application identifier and proxy settings to the plugin
            // applicability check.
            return Applicability.GetPluginUpdates(
                globalPluginManager,
                localPluginManager, 
                ApplicationIdentifier,
                ProxyInfo, 
                cancellationToken,
                out pluginRequestInfo);
        }

        /// <summary>
        /// Validates the requested PDK updates against a fresh scan and the prescribed updates.
        /// </summary>
        protected List<TorritixUpdatePackageInfo> ValidatePdkUpdates(
            string applicationName,
            HashSet<TorritixUpdatePackageInfo> mandatoryUpdateSet,
            List<TorritixUpdatePackageInfo> requestedUpdatePackages,
            PluginManager globalPluginManager,
            Uri catalogUri,
            CancellationToken cancellationToken,
            out List<TorritixUpdatePackageInfo> invalidPackages,
            out ExtendedApplicableUpdatesData validationScanResults,
            Dictionary<string, object> extendedParameters = null)
        {
            // Formats one package for the log. The hash code prints as eight hex digits, so a hash
            // of 255 appears as 000000ff.
            string GetTorritixUpdatePackageInfoLogItem(TorritixUpdatePackageInfo packageInfo)
            {
                return string.Format(
                    "{{ HashCode: {0:x8}, ReleaseId: {1}, Name: \"{2}\", VendorVersion: {3} }}",
                    packageInfo.GetHashCode(),
                    packageInfo.ReleaseId,
                    packageInfo.Name,
                    packageInfo.VendorVersion);
            }

            // A fresh PDK scan supplies the reference set of valid updates. Its full results are
            // also returned to the caller through the out parameter.
            validationScanResults = GetPdkUpdatesWithCaching(UpdateOperationType.GetPdkUpdates, applicationName, globalPluginManager, catalogUri, true, cancellationToken, extendedParameters);
            List<TorritixUpdatePackageInfo> scannedUpdates = validationScanResults.PdkUpdates;

            _Logger.Info("Validating PDK updates...");

            // All three sets are logged in full: requested, prescribed and scanned.
            string requestedLog = string.Join(Environment.NewLine, requestedUpdatePackages.Select(GetTorritixUpdatePackageInfoLogItem));
            _Logger.Info($"Requested update set <{requestedUpdatePackages.Count}>: ");
            _Logger.Info("[" + requestedLog + "]");

            string prescribedLog = string.Join(Environment.NewLine, mandatoryUpdateSet.Select(GetTorritixUpdatePackageInfoLogItem));
            _Logger.Info($"Prescribed valid set <{mandatoryUpdateSet.Count}>: ");
            _Logger.Info("[" + prescribedLog + "]");

            string regularLog = string.Join(Environment.NewLine, scannedUpdates.Select(GetTorritixUpdatePackageInfoLogItem));
            _Logger.Info($"Regular valid set <{scannedUpdates.Count}>: ");
            _Logger.Info("[" + regularLog + "]");

            // Intersect yields distinct scanned instances that match a requested package under
            // PackageInfoComparer. The valid list therefore holds scan objects, not the caller's
            // objects.
            var validUpdates = scannedUpdates.Intersect(requestedUpdatePackages, new PackageInfoComparer()).ToList();
            // Requested packages with no valid match by release-id comparison are invalid. For
            // example, with requested releases A and B and a scan yielding only A, valid is [A]
            // and invalid is [B].
            var invalidatedUpdates = requestedUpdatePackages.Except(validUpdates, new PackageInfoRelIdComparer()).ToList();

            // removedSWBs is a static collection on PackageInfoComparer. Each entry's
            // not-applicable return code is copied onto the requested SWB with the same release
            // id, and the collection is then cleared so the next validation starts empty.
            if (PackageInfoComparer.removedSWBs.Count() > 0)
            {
                List<RequestedSWB> requestedSwbs = ListOfRequestedSWB.GetListofRequestedSWB();
                foreach (var swb in PackageInfoComparer.removedSWBs)
                {
                    var requestedSwb = requestedSwbs.FirstOrDefault(x => x.ReleaseID == swb.ReleaseID);
                    if (requestedSwb != null)
                    {
                        // Removing and re-adding the entry moves it to the end of the list after
                        // its return code is set.
                        requestedSwbs.Remove(requestedSwb);
                        requestedSwb.ExtendedNotApplicableReturnCode = swb.ExtendedNotApplicableReturnCode;
                        requestedSwbs.Add(requestedSwb);
                    }
                }
                PackageInfoComparer.removedSWBs.Clear();
            }

            // For consumer clients, invalidated updates whose release id appears in the prescribed
            // set are moved back into the valid list. Other clients get every invalidated update
            // as invalid, and when nothing is invalidated the out list is empty rather than null.
            if (invalidatedUpdates.Count > 0)
            {
                if (Constants.Client.IsConsumerClient(ApplicationName))
                {
                    _Logger.Info($"Conditional check for [{ApplicationName}], checking if prescribed updates are part of Invalid updates.");
                    invalidPackages = new List<TorritixUpdatePackageInfo>();
                    foreach (var invalidatedUpdate in invalidatedUpdates)
                    {
                        var prescribedUpdate = mandatoryUpdateSet.FirstOrDefault(mandatoryUpdate => mandatoryUpdate.ReleaseId == invalidatedUpdate.ReleaseId);
                        if (!(prescribedUpdate is null))
                        {
                            _Logger.Info($"Update {invalidatedUpdate.ReleaseId}, {invalidatedUpdate.Name}, {invalidatedUpdate.VendorVersion} is prescribed, adding it to Valid Updates");
                            validUpdates.Add(invalidatedUpdate);
                        }
                        else
                        {
                            _Logger.Info($"Update {invalidatedUpdate.ReleaseId}, {invalidatedUpdate.Name}, {invalidatedUpdate.VendorVersion} is not prescribed, adding it to Invalid Updates");
                            invalidPackages.Add(invalidatedUpdate);
                        }
                    }
                }
                else
                {
                    invalidPackages = invalidatedUpdates;
                }
            }
            else
            {
                invalidPackages = new List<TorritixUpdatePackageInfo>();
            }

            return validUpdates;
        }

        #endregion
    }
}
