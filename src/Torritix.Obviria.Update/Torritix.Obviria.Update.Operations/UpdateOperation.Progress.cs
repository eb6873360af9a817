/*
 * Tracks weighted progress through an update operation's stages and runs the inventory and catalog
 * steps that lead into an update scan. EnterStage moves _CurrentStageIndex forward to the named
 * stage and stores the summed weight of earlier stages in _CompletedStageWeights. The UpdateStage
 * overloads turn bytes, item counts or a plain fraction into a stage fraction, and GetCompletion
 * turns that into an overall fraction. ExitStage then marks the stage done. All ProgressState
 * writes happen inside a ProgressState.Access() scope. GetPdkUpdatesWithCaching reads the scan
 * options, finds the system catalog, and then either runs a new scan or returns cached results.
 */
namespace Torritix.Obviria.Update.Operations
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using FrameworkCore.Utility;
    using Logger;
    using ServiceShell.Configuration;
    using ServiceShell.Core.Configuration;
    using ServiceShell.Logger;
    using Plugin;
    using Domain;
    using Domain.Models;
    using Domain.LegacyDCU.UpdatesAnalyzer;
    using Torritix.Obviria.UserSettings.Configuration;
    using static Torritix.Obviria.UserSettings.Configuration.Constants;
    using System.Security.Principal;
    using Newtonsoft.Json;
    using Torritix.Obviria.ServiceShell.Notifications;

    internal abstract partial class UpdateOperation : Operation
    {
        /// <summary>
        /// Returns true when a BIOS password has been supplied. For a non-commercial client only a
        /// non-empty SYSTEM_BIOSPASSWORD parameter counts. For a commercial client either a
        /// non-empty BIOS_PASSWORD_BLOB parameter or a non-empty configured BIOSCredential setting
        /// is enough. Missing parameters come back as null through the "as string" casts and count
        /// as not supplied.
        /// </summary>
        private bool IsBIOSPasswordPassed(Dictionary<string, Object> extendedParameters)
        {
            bool result = false;
            var biosCredential = (ExtendedParameters.GetValidExtendedParameter("BIOS_PASSWORD_BLOB", extendedParameters) as string);
            var systemBIOSPassword = (ExtendedParameters.GetValidExtendedParameter("SYSTEM_BIOSPASSWORD", extendedParameters) as string);
            var biosCredentialSetting = (string)Settings.General.BIOSCredential;

            if (!Client.IsCommercialClient(ApplicationName))
            {
                if (!string.IsNullOrEmpty(systemBIOSPassword))
                {
                    result = true;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(biosCredential) || !string.IsNullOrEmpty(biosCredentialSetting))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Starts a stage by searching StagesToPerform forward from the current index, so the index
        /// never moves back. It resets the per-stage fields of ProgressState and sets overall
        /// Completion to the summed weight of the stages before this one. When skipStageProcessing
        /// is true, nothing at all is recorded.
        /// </summary>
        protected void EnterStage(ProgressStage stage, string itemName = null, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
            {
                return;
            }

            // NaN marks the weight calculation as failed, and the Completion write below is then
            // skipped.
            float overallCompletedStageWeight = Single.NaN;

            try
            {
                // If the stage is not found at or after the current index, the loop stops at
                // Length. Take(Length) then sums every weight, so Completion is set to 1.0.
                while (_CurrentStageIndex < this.StagesToPerform.Length && this.StagesToPerform[_CurrentStageIndex].Stage != stage)
                {
                    _CurrentStageIndex++;
                }
                var totalStageWeights = this.StagesToPerform.Aggregate(0, (value, item) => value + item.Weight);
                // Example: with weights 10, 30 and 60, entering the third stage sums the first two
                // to 40. The overall completion is then 40 / 100 = 0.4.
                _CompletedStageWeights = this.StagesToPerform.Take(_CurrentStageIndex).Aggregate(0, (value, item) => value + item.Weight);
                // The cast makes this a float division. A total weight of zero gives NaN or
                // infinity instead of an exception, and the guard below rejects both.
                overallCompletedStageWeight = (float)_CompletedStageWeights / totalStageWeights;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
            }
            // Every per-stage counter is reset so that values from the previous stage are not
            // shown under the new one.
            using (ProgressState.Access())
            {
                ProgressState.Stage = stage;
                if (itemName != null)
                {
                    ProgressState.ItemName = itemName;
                }
                else
                {
                    ProgressState.ItemName = string.Empty;
                }
                ProgressState.CurrentItem = 0;
                ProgressState.TotalItem = 0;
                ProgressState.StageCompletion = 0;
                ProgressState.BytesDownloaded = 0;
                ProgressState.TotalBytesToDownload = 0;
                ProgressState.ItemId = string.Empty;
                if(!float.IsNaN(overallCompletedStageWeight) && overallCompletedStageWeight <= 1.0f)
                {
                    ProgressState.Completion = overallCompletedStageWeight;
                }
                _Logger.Debug(string.Format("Enter stage [{0}]", stage));
            }
        }

        /// <summary>
        /// Reports download progress for one item. The per-item byte counts go into ProgressState.
        /// The stage fraction comes from the overall byte counts, so 25 of 100 bytes gives a stage
        /// completion of 0.25.
        /// </summary>
        protected void UpdateStage(long itemBytesDownloaded, long itemTotalBytesToDownload, long bytesDownloaded, long totalBytesToDownload, string itemName = null, bool skipStageProcessing = false, string ItemReleaseId = null)
        {
            if (skipStageProcessing)
            {
                return;
            }

            // A zero totalBytesToDownload yields NaN or infinity here. UpdateStage(Completion,
            // ...) then leaves both completion values unchanged.
            var completion = GetCompletion(() => { return (float)bytesDownloaded / (float)totalBytesToDownload; });

            using (ProgressState.Access())
            {
                ProgressState.BytesDownloaded = itemBytesDownloaded;
                ProgressState.TotalBytesToDownload = itemTotalBytesToDownload;
                UpdateStage(completion, itemName, ItemReleaseId);
                _Logger.Debug(string.Format("Update stage [{0}] [{1}]/[{2}] Item Bytes [{3}/{4}]", ProgressState.Stage, ProgressState.StageCompletion, ProgressState.Completion, ProgressState.BytesDownloaded, ProgressState.TotalBytesToDownload));
            }
        }

        /// <summary>
        /// Works the same as the overload above, but after the final download event it blocks the
        /// calling thread for 500 ms, outside the Access scope.
        /// </summary>
        protected void UpdateStage(long itemBytesDownloaded, long itemTotalBytesToDownload, long bytesDownloaded, long totalBytesToDownload, bool isFinalDownloadEvent, string itemName = null, bool skipStageProcessing = false, string itemReleaseId = null)
        {
            if (skipStageProcessing)
            {
                return;
            }

            var completion = GetCompletion(() => { return (float)bytesDownloaded / (float)totalBytesToDownload; });

            using (ProgressState.Access())
            {
                ProgressState.BytesDownloaded = itemBytesDownloaded;
                ProgressState.TotalBytesToDownload = itemTotalBytesToDownload;
                UpdateStage(completion, itemName, itemReleaseId);
                _Logger.Debug(string.Format("Update stage [{0}] [{1}]/[{2}] Item Bytes [{3}/{4}]", ProgressState.Stage, ProgressState.StageCompletion, ProgressState.Completion, ProgressState.BytesDownloaded, ProgressState.TotalBytesToDownload));
            }
            if (isFinalDownloadEvent)
            {
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Reports bytes for a single download, where the item and overall totals are the same
        /// values. It sleeps for 102 ms only when isFinalDownloadEvent is true.
        /// </summary>
        protected void UpdateStage(long bytesDownloaded, long totalBytesToDownload, string itemName = null, bool skipStageProcessing = false, string itemReleaseId = null, bool isFinalDownloadEvent = false)
        {
            if (skipStageProcessing)
            {
                return;
            }

            var completion = GetCompletion(() => { return (float)bytesDownloaded / (float)totalBytesToDownload; });

            using (ProgressState.Access())
            {
                ProgressState.BytesDownloaded = bytesDownloaded;
                ProgressState.TotalBytesToDownload = totalBytesToDownload;
                UpdateStage(completion, itemName, itemReleaseId);
                _Logger.Debug(string.Format("Update stage [{0}] [{1}]/[{2}] Item Bytes [{3}/{4}]", ProgressState.Stage, ProgressState.StageCompletion, ProgressState.Completion, ProgressState.BytesDownloaded, ProgressState.TotalBytesToDownload));
            }
            if (isFinalDownloadEvent)
            {
                Thread.Sleep(102);
            }
        }

        /// <summary>
        /// Reports progress by item count. It clears BytesDownloaded and stores totalSize as the
        /// byte total. This overload always sleeps for 500 ms after each call.
        /// </summary>
        protected void UpdateStage(int currentItem, int totalItem, string itemName = null, long totalSize = 0, bool skipStageProcessing = false, string itemId = null)
        {
            if (skipStageProcessing)
            {
                return;
            }

            // Without a size, the fraction is the item ratio, so item 2 of 4 gives 0.5. With a
            // positive totalSize, item 1 (or 0) gives a stage fraction of 0 and any later item
            // gives NaN, which leaves the stored completion values unchanged.
            var completion = GetCompletion(() => { return totalSize > 0 ? (currentItem > 1 ? float.NaN : 0) : (float)currentItem / (float)totalItem; });

            using (ProgressState.Access())
            {
                ProgressState.CurrentItem = currentItem;
                ProgressState.TotalItem = totalItem;
                ProgressState.BytesDownloaded = 0;
                ProgressState.TotalBytesToDownload = totalSize;
                UpdateStage(completion, itemName, itemId);
                _Logger.Debug(string.Format("Update stage [{0}] [{1}]/[{2}] Item [{3}/{4}]", ProgressState.Stage, ProgressState.StageCompletion, ProgressState.Completion, ProgressState.CurrentItem, ProgressState.TotalItem));
            }
            Thread.Sleep(500);
        }

        /// <summary>
        /// Takes a stage fraction that the caller has already computed. GetSystemInventory feeds
        /// the inventory collector's progress in through this overload.
        /// </summary>
        protected void UpdateStage(float stageCompletion, string itemName = null, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
            {
                return;
            }
            var completion = GetCompletion(() => { return stageCompletion; });

            using (ProgressState.Access())
            {
                UpdateStage(completion, itemName);
                _Logger.Debug(string.Format("Update stage [{0}] [{1}]/[{2}]", ProgressState.Stage, ProgressState.StageCompletion, ProgressState.Completion));
            }
        }

        /// <summary>
        /// Closes a stage and sets StageCompletion to 1 and overall Completion to the summed weight
        /// of all stages up to and including the current index. It relies on _CurrentStageIndex
        /// having been set by EnterStage for the same stage.
        /// </summary>
        protected void ExitStage(ProgressStage stage, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
            {
                return;
            }

            var currentStage = GetProgress().Stage;

            // Exiting a stage other than the one GetProgress reports throws. Callers must
            // therefore pair each ExitStage with a matching EnterStage, unless both are skipped.
            if (stage != currentStage)
            {
                throw new Exception("Attempt to exit a stage that was not started.");
            }

            float overallCompletedStageWeight = Single.NaN;

            try
            {
                // Take(index + 1) includes the current stage. With weights 10, 30 and 60 at index
                // 1, this gives (10 + 30) / 100 = 0.4.
                _CompletedStageWeights = this.StagesToPerform.Take(_CurrentStageIndex + 1).Aggregate(0, (value, item) => value + item.Weight);
                var totalStageWeights = this.StagesToPerform.Aggregate(0, (value, item) => value + item.Weight);
                overallCompletedStageWeight = (float)_CompletedStageWeights / totalStageWeights;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
            }

            using (ProgressState.Access())
            {
                ProgressState.StageCompletion = 1.0f;
                if (!float.IsNaN(overallCompletedStageWeight) && overallCompletedStageWeight <= 1.0f)
                {
                    ProgressState.Completion = overallCompletedStageWeight;
                }
                _Logger.Debug(string.Format("Stage [{0}] complete", stage));
            }
        }

        protected void ReportOperationComplete()
        {
            using (ProgressState.Access())
            {
                ProgressState.Completion = 1.0f;
            }
        }

        /// <summary>
        /// Combines the caller's stage fraction with the stage weights. An exception from the
        /// delegate or from indexing leaves either value as NaN, so the caller keeps the previous
        /// progress.
        /// </summary>
        private Completion GetCompletion(Func<float> getStageCompletion)
        {
            float stageCompletion = Single.NaN;
            float totalCompletion = Single.NaN;

            try
            {
                stageCompletion = getStageCompletion();

                if (!float.IsNaN(stageCompletion))
                {
                    var totalStageWeights = this.StagesToPerform.Aggregate(0, (value, item) => value + item.Weight);
                    // Adds the weighted part of the current stage to the weight of the finished
                    // stages. Example: weights 10, 30 and 60, index 1, stage fraction 0.5 gives
                    // (10 + 30 * 0.5) / 100 = 0.25. An index at Length, which happens when
                    // EnterStage did not find its stage, throws here, and the exception is caught
                    // below.
                    totalCompletion = (_CompletedStageWeights + this.StagesToPerform[_CurrentStageIndex].Weight * stageCompletion) / totalStageWeights;
                }
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
            }

            return new Completion(stageCompletion, totalCompletion);
        }

        /// <summary>
        /// Writes a Completion into ProgressState. Callers must already be inside a
        /// ProgressState.Access() scope. A null item name or ID keeps the previous value.
        /// </summary>
        private void UpdateStage(Completion completion, string itemName, string itemId = null)
        {
            if (itemName != null)
            {
                ProgressState.ItemName = itemName;
            }
            if (itemId != null)
            {
                ProgressState.ItemId = itemId;
            }
            // Values that are NaN, infinite or above 1 are dropped rather than clamped, so a bad
            // ratio never moves the displayed progress past the end.
            if (!float.IsNaN(completion.Stage) && completion.Stage <= 1.0f)
            {
                ProgressState.StageCompletion = completion.Stage;
            }
            if (!float.IsNaN(completion.Total) && completion.Total <= 1.0f)
            {
                ProgressState.Completion = completion.Total;
            }
        }


        /// <summary>
        /// Get-only auto-property, so it is set only during construction. It supplies the proxy
        /// used by the inventory collector update, inventory file and applicability cache calls.
        /// </summary>
        protected ProxyInfo ProxyInfo { get; }

        /// <summary>
        /// Chooses how to refresh the inventory collector. The manifest-based optimized download is
        /// used only when the catalog protocol includes HTTPS, its base location host matches a
        /// configured online base location, and a manifest source URL is present. Every other case
        /// goes to the older workflow.
        /// </summary>
        protected void UpdateInventoryCollectorFromCatalog(CancellationToken cancellationToken, PdkCatalog catalog)
        {
            // The flag starts false on every call, so it is true only when the optimized path is
            // actually taken.
            InventoryDomainManifest.IsOptimizedICDownloadEnabled = false;
            if (catalog!=null && string.IsNullOrEmpty(catalog.BaseLocationProtocols))
            {
                catalog.BaseLocationProtocols = RemoteFile.GetDefaultProtocol();
            }
            // A null catalog turns this into a lifted comparison with null, which evaluates to
            // false.
            bool isHTTPSProtocol=catalog?.BaseLocationProtocols?.IndexOf("HTTPS", StringComparison.OrdinalIgnoreCase)>=0;
            // Keeps only the first path segment after leading slashes are trimmed, so "a/b/c" or
            // "\\a\b" both yield "a".
            string baseLocation = catalog?.BaseLocation?.TrimStart(new char[] { '\\', '/' })
                .Split(new char[] { '\\', '/' }).FirstOrDefault();
            bool isTorritixDomain = baseLocation!=null && GlobalCfg.OnlineBaseLocations.Any(domain => baseLocation?.IndexOf(domain, StringComparison.OrdinalIgnoreCase) >= 0);
            _Logger.Info("Catalog BaseLocationProtocol: " + catalog?.BaseLocationProtocols + ", Catalog BaseLocation: " + catalog?.BaseLocation + " ");
            _Logger.Info(string.Format("isHTTPSProtocol: {0}, isTorritixDomain: {1}", isHTTPSProtocol, isTorritixDomain));
            if (isHTTPSProtocol && isTorritixDomain)
            {
                if (!string.IsNullOrWhiteSpace(catalog?.ICManifestSourceURL))
                {
                    InventoryDomainManifest.IsOptimizedICDownloadEnabled = true;
                    _Logger.Info("Entering into optimized IC download");
                    var icOperationInfo = InventoryDomainManifest.UpdateInventoryCollectorFromCatalogManifest(ApplicationIdentifier, this.ProxyInfo, cancellationToken, catalog);
                    // On success the catalog version is stored as the last inventory collector
                    // version. The temporary inventory collector root and any empty folders left
                    // in the new inventory directory are then removed.
                    if (icOperationInfo.ReturnCode == ReturnCode.Succeeded)
                    {
                        _Logger.Info(string.Format("Updating the LastICVersion registry key to {0}", catalog.Version));
                        ServiceCfg.LastICVersion = catalog.Version.ToString();
                        var icRootDirectory = Path.Combine(FilePathUtility.TempPath, InventoryDomainManifest.SanitizeRelativePaths((string)ServiceCfg.ICRootDir));
                        if (Directory.Exists(icRootDirectory))
                        {
                            _Logger.Info("Deleting the temp directory " + icRootDirectory);
                            Directory.Delete(icRootDirectory, true);
                        }
                        FilePathUtility.DeleteEmptySubDirectories(InventoryCollector.GetNewInventoryDirectory(), path => _Logger.Info("Deleted the empty directory " + path));
                    }
                    else if (!InventoryDomainManifest.IsSuccessfulReturnCode(icOperationInfo.ReturnCode))
                    {
                        _Logger.Info(string.Format("Falling back to older IC workflow as the return code is {0}", icOperationInfo.ReturnCode));
                        InventoryDomain.FallbackToOlderICWorkflow(ApplicationIdentifier, this.ProxyInfo, cancellationToken, catalog);
                    }
                    var resultMessageForDownload = InventoryDomainManifest.IsSuccessfulReturnCode(icOperationInfo.ReturnCode) ? "IC download successfully completed. " : "IC download failed. ";
                    _Logger.Info("Exiting the optimised IC download");
                    var downloadSize = icOperationInfo.DownloadSize;
                    _Logger.Info(string.Format("{0} Total download size : {1} MB | {2} KB, Status : {3}, Message : {4}",
                        resultMessageForDownload, (downloadSize / _1MB).ToString("0.00"), (downloadSize / _1KB).ToString("0.00"), icOperationInfo.ReturnCode, icOperationInfo.Message));
                    // Returning here keeps the fallback below from running a second time after the
                    // optimized path.
                    return;
                }
            }
            InventoryDomain.FallbackToOlderICWorkflow(ApplicationIdentifier, this.ProxyInfo, cancellationToken, catalog);
        }

        /// <summary>
        /// Makes sure an inventory collector exists and returns the system inventory. A stored
        /// inventory is used when there is one. Otherwise the catalog is obtained and a fresh
        /// inventory is collected. The result is null when no stored inventory exists and no
        /// catalog could be resolved. The out parameter holds the data from the most recent catalog
        /// download attempt.
        /// </summary>
        protected Inventory GetSystemInventory(CancellationToken cancellationToken, out ExtendedApplicableUpdatesData results)
        {
            results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData(); ;
            string icPath = InventoryCollector.ExecutablePathName;
            PdkCatalog catalog = null;
            var inventoryDomain = new InventoryDomain();
            // When the collector executable is missing, the catalog is downloaded before the
            // GetSystemInventory stage starts so that the collector can be installed from it.
            if (!inventoryDomain.ICExist(icPath))
            {
                results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();
                string indexCatalogPath = CatalogDomain.Downloadcatalog(ApplicationIdentifier, results);
                string systemId = InventoryDomain.GetSystemId();
                if (string.IsNullOrEmpty(indexCatalogPath))
                {
                    _Logger.Info("Index catalog is not available");
                }
                else
                {
                    catalog = CatalogDomain.GetCatalogInformationFromIndexCatalog(results, indexCatalogPath, null, cancellationToken, systemId);

                    UpdateInventoryCollectorFromCatalog(cancellationToken, catalog);
                }
            }
            EnterStage(ProgressStage.GetSystemInventory);
            Inventory inventory = InventoryDomain.GetExistingInventory();
            if (inventory == null)
            {
                // The catalog is downloaded again only if the collector step above did not already
                // produce one.
                if (catalog == null)
                {
                    results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();
                    string indexCatalogPath = CatalogDomain.Downloadcatalog(ApplicationIdentifier, results);
                    string systemId = InventoryDomain.GetSystemId();
                    if (string.IsNullOrEmpty(indexCatalogPath))
                    {
                        _Logger.Info("Index catalog is not available");
                    }
                    else
                    {
                        catalog = CatalogDomain.GetCatalogInformationFromIndexCatalog(results, indexCatalogPath, null, cancellationToken, systemId);
                    }
                }

                if (catalog != null)
                {
                    // Inventory progress is routed through UpdateStage so that it fills
                    // StageCompletion of the GetSystemInventory stage.
                    inventory = InventoryDomain.GetInventory(ApplicationIdentifier, cancellationToken, progress => UpdateStage(progress), catalog);
                }
            }
            ExitStage(ProgressStage.GetSystemInventory);
            return inventory;
        }

        protected string GetInventoryFilePath(CancellationToken cancellationToken, Action<float> updateStage = null, PdkCatalog inventoryComponent = null)
        {
            return InventoryDomain.GetLatestInventoryXmlFile(ApplicationIdentifier, cancellationToken, updateStage, this.ProxyInfo, inventoryComponent);
        }

        /// <summary>
        /// Builds the applicability configuration for the primary catalog with custom lists
        /// honoured. The CAB location is always null and the predecessor system ID is always empty.
        /// </summary>
        protected LegacyDcuConfig GetPdkConfig(ExtendedApplicableUpdatesData results, ProxyInfo proxy, string inventoryFile, Uri baseLocationUri, CatalogInfo selectedCatalog)
        {
            Uri cabFileLocation = null;
            var predecessorSystemId = string.Empty;

            var legacyDcuConfigParameters = new LegacyDcuConfigParameters(results, inventoryFile, baseLocationUri, cabFileLocation, predecessorSystemId, isCustomListsIgnored: false, selectedCatalog);

            return ApplicabilityConfig.GetPdkUpdateConfig(ApplicationIdentifier, proxy, legacyDcuConfigParameters);
        }

        /// <summary>
        /// Identical to GetPdkConfig except that isCustomListsIgnored is true.
        /// </summary>
        protected LegacyDcuConfig GetPdkIgnoreCustomListsConfig(ExtendedApplicableUpdatesData results, ProxyInfo proxy, string inventoryFile, Uri baseLocationUri, CatalogInfo selectedCatalog)
        {
            Uri cabFileLocation = null;
            var predecessorSystemId = string.Empty;

            var legacyDcuConfigParameters = new LegacyDcuConfigParameters(results, inventoryFile, baseLocationUri, cabFileLocation, predecessorSystemId, isCustomListsIgnored: true, selectedCatalog);

            return ApplicabilityConfig.GetPdkUpdateConfig(ApplicationIdentifier, proxy, legacyDcuConfigParameters);
        }

        /// <summary>
        /// Builds the ISV applicability configuration. No scan results object is passed in, so
        /// nothing from this call is recorded in a results instance.
        /// </summary>
        protected LegacyDcuConfig GetIsvConfig(ProxyInfo proxy, string inventoryFile, Uri baseLocationUri, CatalogInfo isvCatalog)
        {
            Uri cabFileLocation = null;
            var predecessorSystemId = string.Empty;

            var legacyDcuConfigParameters = new LegacyDcuConfigParameters(results: null, inventoryFile, baseLocationUri, cabFileLocation, predecessorSystemId, isCustomListsIgnored: false, isvCatalog);

            return ApplicabilityConfig.GetIsvUpdateConfig(ApplicationIdentifier, proxy, legacyDcuConfigParameters);
        }

        /// <summary>
        /// Runs the update check. It reads the option flags, resolves the system catalog and
        /// records whether it is custom, then either scans again or serves the applicability cache.
        /// ApplicationException and XmlException are turned into an APPLICATION_RETURNED_AN_ERROR
        /// result, while any other exception propagates to the caller.
        /// </summary>
        protected ExtendedApplicableUpdatesData GetPdkUpdatesWithCaching(UpdateOperationType updateOperationType, string applicationName, PluginManager globalPluginManager, Uri catalogUri, bool skipStageProcessing, CancellationToken cancellationToken, Dictionary<string, Object> extendedParameters = null)
        {
            ExtendedApplicableUpdatesData results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();

            bool isScheduledAction = false;
            try
            {
                // Each option defaults to false when the parameter is absent or null.
                bool force = (bool?)ExtendedParameters.GetValidExtendedParameter("FORCE", extendedParameters) ?? false;
                bool retryFailed = (bool?)ExtendedParameters.GetValidExtendedParameter("RETRYFAILED", extendedParameters) ?? false;
                isScheduledAction = (bool?)ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extendedParameters) ?? false;
                bool ringEnabled = (bool?)ExtendedParameters.GetValidExtendedParameter("RING_ENABLED", extendedParameters) ?? false;
                LogExtension.ActivityNormal(_Logger, applicationName, "Checking for updates");
                _Logger.Debug("Checking for updates from " + applicationName);
                EnterStage(ProgressStage.CheckForUpdates, skipStageProcessing: skipStageProcessing);
                string catalogLocation = string.Empty;
                if (catalogUri != null)
                {
                    // File URIs are passed on as local paths and all other URIs as absolute URIs,
                    // so the ".xml" test below works on either form.
                    catalogLocation = catalogUri.IsFile ? catalogUri.LocalPath : catalogUri.AbsoluteUri;
                }

                // A catalog location ending in ".xml" is refused when XML catalogs are disabled.
                // The result then carries SCAN_CACHING_DISABLED and the FAILED_XML_BASED_OPERATION
                // flag.
                if (!String.IsNullOrEmpty(catalogLocation) && catalogLocation.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase) && !(bool)ServiceCfg.IsXMLEnabled)
                {
                    _Logger.Error(String.Format("API catalogLocation is an XML file and IsXMLEnabled is set to {0}", ServiceCfg.IsXMLEnabled));
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.FAILED_XML_BASED_OPERATION);
                    results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.SCAN_CACHING_DISABLED);
                    return results;
                }
                if(ringEnabled)
                    results.IsNMinusOneIndexCatalogUsed(true);
                else
                    results.IsNMinusOneIndexCatalogUsed(false);
                string systemId = InventoryDomain.GetSystemId();
                PdkCatalog catalog;
                CatalogInfo catalogInfo = CatalogDomain.GetSystemCatalogInfo(results, applicationName, this.ProxyInfo, cancellationToken, catalogLocation, InventoryDomain.IsDefaultSourceLocation, systemId, out catalog);

                if (catalogInfo != null)
                {
                    // The catalog counts as custom unless its source path contains one of the
                    // configured online base locations.
                    if (GlobalCfg.OnlineBaseLocations.Any(url => catalogInfo.SourceCatalogPath.Contains(url)))
                    {
                        results.IsCustomCatalogUsed(false);
                    }
                    else
                    {
                        results.IsCustomCatalogUsed(true);
                    }
                }

                AbortIfCanceled(cancellationToken);

                // With no catalog for a known system ID, both progress stages are still entered
                // and exited, so progress stays consistent before returning. An empty system ID
                // does not take this branch and goes on to the cache check below.
                if (catalogInfo == null && !String.IsNullOrEmpty(systemId))
                {
                    ExitStage(ProgressStage.CheckForUpdates, skipStageProcessing);
                    SetNoCatalogResult(results, systemId);
                    EnterStage(ProgressStage.DoneApplicationCheck, skipStageProcessing: skipStageProcessing);
                    ExitStage(ProgressStage.DoneApplicationCheck, skipStageProcessing);
                    return results;
                }
                RingVersion = (string)ExtendedParameters.GetValidExtendedParameter("RING_VERSION", extendedParameters) ?? DEFAULT_RING_VERSION;
                var applicabilityCacheConfig = GetPdkApplicabilityCacheConfig(ProxyInfo);
                var cache = ApplicabilityCachesManager.GetCacheInstance(Domain.CacheCatalogType.Pdk);
                // A new scan is run when the cache is empty, expired or dirty for this catalog,
                // exclusion window and ring version. It also runs when remediation or component ID
                // parameters are set, or when FORCE or RETRYFAILED was passed. Only clients
                // checked by IsDCUorDCDMClient use the configured exclusion window; all others
                // pass "0".
                if (cache.IsEmptyExpiredOrDirty(applicabilityCacheConfig, catalogInfo, Client.IsDCUorDCDMClient(ApplicationName) ? (string)(Settings.General.ExcludeUpdatesFromLastNDays) : "0", RingVersion) || InventoryCollector.IsRemediationParametersSet() || force || retryFailed || InventoryCollector.IsComponentIdParameterSet())
                {
                    GetNewScanResults(results, updateOperationType, applicationName, globalPluginManager, cancellationToken, skipStageProcessing, catalogLocation, catalogInfo, catalog, systemId, cache, applicabilityCacheConfig, extendedParameters);
                }
                else
                {
                    GetCachedScanResults(results, applicationName, skipStageProcessing, cache);
                }
            }
            catch (ApplicationException ex)
            {
                // log the exceptin message and is need to update results auxiliary flags to log the error
                _Logger.Error("Application Exception occurred: " + ex.Message);
                results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.APPLICATION_RETURNED_AN_ERROR);
                SetExtendedAuxiliaryErrorCode(results, ex.Message);
            }
            catch (XmlException ex)
            {
                // log the exceptin message and is need to update results auxiliary flags to log the error
                _Logger.Error("Application Exception occurred: " + ex.Message);
                results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.APPLICATION_RETURNED_AN_ERROR);
                SetExtendedAuxiliaryErrorCode(results, ex.Message);
            }
            // The early returns inside the try block skip this self-update notification check.
            if (isScheduledAction)
            {
                CheckSelfUpdateNotificationForClients(results);
            }
            return results;
        }

        /// <summary>
        /// Maps auxiliary catalog flags to a scan result code. An unsupported system gives
        /// SCAN_CACHING_DISABLED when failed catalogs exist and XML is disabled. It gives
        /// NO_CATALOGS_AVAILABLE when failed catalogs exist and XML is enabled, and
        /// NO_SUPPORTED_CATALOG_ERROR when there are none. A catalog mismatch, unknown location or
        /// data error gives CATALOG_RETRIEVAL_ERROR, and any other case gives
        /// SCAN_CACHING_DISABLED.
        /// </summary>
        private static void SetNoCatalogResult(ExtendedApplicableUpdatesData results, string systemId)
        {
            if (results.TestAnyAuxiliaryFlags(
                ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NOT_SUPPORTED_ON_CATALOG_XML_POSSIBLE |
                ExtendedApplicableUpdatesData.AuxiliaryScanCodes.MACHINE_NOT_SUPPORTED_BY_CATALOG_XML))
            {
                // A null failed-catalog list makes the lifted comparison false, so it is handled
                // like an empty list.
                if (results.GetFailedCatalogList()?.Count > 0)
                {
                    if (!(bool)ServiceCfg.IsXMLEnabled)
                    {
                        results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.SCAN_CACHING_DISABLED);
                        _Logger.Warn("Use of XML catalog is restricted.");
                    }
                    else
                    {
                        results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.NO_CATALOGS_AVAILABLE);
                        _Logger.Warn("System ID " + systemId + " is not supported by available catalog(s)");
                    }
                }
                else
                {
                    results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.NO_SUPPORTED_CATALOG_ERROR);
                    _Logger.Warn("System ID " + systemId + " is not supported by any catalog");
                }
            }
            else if (results.TestAnyAuxiliaryFlags(
                ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CATALOG_MISMATCH |
                ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CATALOG_LOCATION_UNKNOWN |
                ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CATALOG_DATA_ERROR))
            {
                results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.CATALOG_RETRIEVAL_ERROR);
            }
            else
            {
                results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.SCAN_CACHING_DISABLED);
            }
        }

        /// <summary>
        /// Serves results from the applicability cache. It closes CheckForUpdates and runs
        /// DoneApplicationCheck first, so progress finishes before the results are filled in.
        /// </summary>
        private void GetCachedScanResults(ExtendedApplicableUpdatesData results, String applicationName, bool skipStageProcessing, Domain.ApplicabilityCache cache)
        {
            ExitStage(ProgressStage.CheckForUpdates, skipStageProcessing);

            EnterStage(ProgressStage.DoneApplicationCheck, skipStageProcessing: skipStageProcessing);

            List<TorritixUpdatePackageInfo> applicableTorritixUpdates, failedTorritixUpdates;
            var applicabilityCacheData = cache.GetData();
            applicableTorritixUpdates = applicabilityCacheData.TorritixUpdatePackageInfoList;
            List<TorritixUpdatePackageInfo> updateToDateTorritixUpdates = applicabilityCacheData.UpToDateTorritixUpdatePackageInfoList;
            failedTorritixUpdates = applicabilityCacheData.FailedTorritixUpdatePackageInfoList;
            _Logger.Info(string.Format("{0} applicable updates were retrieved from the cache for catalog {1}", applicableTorritixUpdates?.Count, applicabilityCacheData.CatalogSource));
            LogExtension.ActivityNormal(_Logger, applicationName, "Applicable updates were retrieved from the cache.");
            ExitStage(ProgressStage.DoneApplicationCheck, skipStageProcessing);
            results.SetPdkUpdates(applicableTorritixUpdates);
            updateToDateTorritixUpdates.ForEach((update) =>
            {
                results.AddUpToDateTorritixUpdatePackageInfo(update);
            }
            );
            failedTorritixUpdates.ForEach((update) =>
            {
                results.AddFailedTorritixUpdatePackageInfo(update);
            }
            );
            // The success code and cache flag are set however many applicable updates the cache
            // holds, including none.
            results.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.SUCCESSFUL_WITH_UPDATES);
            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.USED_SCAN_CACHING);
            results.SetIsBKCCompliant(applicabilityCacheData.IsBKCCompliant);
        }
    }
}
