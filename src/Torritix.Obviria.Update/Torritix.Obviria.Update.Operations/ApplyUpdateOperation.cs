/*
 * Installs a caller-supplied list of update packages as one weighted, staged operation: Scan
 * validates the requests, DownloadContent fetches the valid packages, PreExecute may create a
 * system restore point, and Execute applies them. Main passes the validated list and the scan
 * results through download and apply. It then reads the per-package result codes to update
 * persisted state (pending install list, last update time, BKC penetration data, reboot and
 * scheduler flags), clear the PDK applicability cache, and pick one follow-up: reschedule, record
 * an interruption, or notify and schedule a reboot. Shared static state is prepared for the run
 * and reset afterwards: the RemoteFile download location is restored in a finally block, and the
 * ListOfRequestedSWB list is cleared after Execute. ProcessInvalidatedInstalledUpdates runs during
 * Scan and sets a flag that Main reads later to force a notification.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.InterruptOperations;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Serialize.Linq.Nodes;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Newtonsoft.Json;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Provides an implementation of UpdateOperation that installs updates.
    /// </summary>
    internal class ApplyUpdateOperation : UpdateOperation
    {
        /// <summary>
        /// Never null after construction: a null argument is replaced by an empty list.
        /// ProcessInvalidatedInstalledUpdates never touches this list; it removes entries only from
        /// the invalid list it is given.
        /// </summary>
        public readonly List<TorritixUpdatePackageInfo> _UpdateComponents;
        private readonly PluginManager _GlobalPluginManager;
        private readonly bool _RebootConsent;
        /// <summary>
        /// May be null. Every read goes through the ExtendedParameters helpers, which Main calls
        /// only after CheckExtendedParamsExists, or through GetValidExtendedParameter.
        /// </summary>
        public Dictionary<string, object> _ExtendedParameters;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplyUpdateOperation));
        /// <summary>
        /// Set only by ProcessInvalidatedInstalledUpdates during Scan. Main reads it only in its
        /// final notification branch, so that invalidated self-update packages still produce a
        /// notification when nothing else was installed.
        /// </summary>
        private bool _NotifyInstalledSelfUpdatePackages = false;
        /// <summary>
        /// Chooses whether Main returns the extended result object or its ConvertToLegacyResults
        /// form.
        /// </summary>
        private readonly bool _ExtendedResults;

        /// <summary>
        /// The base request is built from the raw arguments, so it sees a null updateComponents as
        /// null. invocationName defaults to the calling member's name through CallerMemberName.
        /// </summary>
        public ApplyUpdateOperation(
            ApplicationInfo applicationInfo,
            List<TorritixUpdatePackageInfo> updateComponents,
            PluginManager globalPluginManager,
            bool rebootConsent = false,
            ProxyInfo proxyInfo = null,
            Uri catalogUri = null,
            Dictionary<string, object> extendedParameters = null,
            bool extendedResults = false,
            [CallerMemberName] string invocationName = null)
            : base(new UpdatesApplyRequest(applicationInfo, invocationName, updateComponents, rebootConsent, extendedParameters),
                proxyInfo)
        {
            // Swapping a null list for an empty one lets every later Count, foreach and LINQ call
            // on _UpdateComponents run without null checks.
            if (updateComponents == null)
            {
                _Logger.Debug("The list of updates to process was null");
                _UpdateComponents = new List<TorritixUpdatePackageInfo>();
            }
            else
            {
                _UpdateComponents = updateComponents;
            }
            _GlobalPluginManager = globalPluginManager;
            _RebootConsent      = rebootConsent;
            _CatalogUri         = catalogUri;
            _ExtendedParameters = extendedParameters;
            _ExtendedResults    = extendedResults;

            // Marks the shared service monitor as busy with an update-category operation for the
            // whole run.
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Update;
        }

        /// <summary>
        /// May be null. Wherever it is written into an interrupted-operation record, a null URI
        /// becomes an empty string.
        /// </summary>
        public readonly Uri _CatalogUri;

        /// <summary>
        /// Relative stage weights summing to 10. Execute carries 5 of them and downloading 3, so
        /// applying is half the total weight. A new array is built on each read.
        /// </summary>
        protected override StageWeight[] StagesToPerform => new[]
        {
            new StageWeight(ProgressStage.Scan, 1),
            new StageWeight(ProgressStage.DownloadContent, 3),
            new StageWeight(ProgressStage.PreExecute, 1),
            new StageWeight(ProgressStage.Execute, 5),
        };

        /// <summary>
        /// Runs the four stages in order and checks cancellation between them. If an exception or
        /// cancellation abort leaves the try block, nothing is returned; the finally block still
        /// runs cleanup.
        /// </summary>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            ExtendedUpdatesApplyResult operationResult;
            // Declared outside the try block because the finally block reads its count to decide
            // whether to drop the CLI scan interruption record.
            var interruptedUpdatesList = new List<TorritixUpdatePackageInfo>();
            var interruptedOperationsHasAccess = new InterruptedOperations();
            // While the CLI client process runs, a CliScan interruption entry with every requested
            // component is recorded up front. The finally block removes it if nothing was
            // interrupted; otherwise it is updated near the end of Main.
            if (Constants.Client.IsDCUCLIClientProcessRunning())
            {
                interruptedOperationsHasAccess.AddInterruptedOperation(InterruptedOperationsTypes.CliScan,
                                                                       InterruptionTypes.SignificantActivity,
                                                                       _UpdateComponents,
                                                                       _CatalogUri?.ToString() ?? string.Empty);
            }
            try
            {
                // Cancellation is checked before any work and again before download, before
                // pre-execute and before execute.
                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.Scan, "Scanning Updates");

                _Logger.Info("Application name: " + ApplicationName);
                _Logger.Info(string.Format("Updates [{0}] received to process", _UpdateComponents.Count));

                // A non-empty pending install list causes the inventory XML file to be archived
                // before the new scan.
                if (!PersistentPendingInstallUpdate.IsEmpty)
                {
                    ArchiveInventoryXmlFile();
                }

                bool suppressNotifications = false;
                // Settings provide the default; SUSPEND_BITLOCKER in the extended parameters
                // overrides it below.
                bool suspendBitlocker = (bool)Settings.General.SuspendBitLocker;
                // Starts every run from the online base location, because BASE_DOWNLOAD_LOCATION
                // below can redirect this static field. The finally block sets it back the same
                // way.
                RemoteFile.baseDownloadLocation = RemoteFile.OnlineBaseLocation("updates.vendor.example");
                bool isAutoResume = false;

                // All extended parameter handling is skipped when no parameters were supplied,
                // leaving the defaults set just above.
                if (ExtendedParameters.CheckExtendedParamsExists(_ExtendedParameters))
                {
                    LogExtendedParameters(_ExtendedParameters);

                    var suppressNotificationValue               = ExtendedParameters.GetValidExtendedParameter("SUPPRESS_NOTIFICATION", _ExtendedParameters);
                    // A missing SUPPRESS_NOTIFICATION key means notifications are not suppressed.
                    suppressNotifications                       = (suppressNotificationValue != null) && (bool)suppressNotificationValue;
                    var suspendBitlockerValue                   = ExtendedParameters.GetValidExtendedParameter("SUSPEND_BITLOCKER", _ExtendedParameters);
                    // A missing SUSPEND_BITLOCKER key falls back to the same setting used as the
                    // default.
                    suspendBitlocker                            = (suspendBitlockerValue != null) ? (bool)suspendBitlockerValue : (bool)Settings.General.SuspendBitLocker;
                    var baseDownloadLocation                    = ExtendedParameters.GetValidExtendedParameter("BASE_DOWNLOAD_LOCATION", _ExtendedParameters);
                    var proxyFallbackToDirectConnection         = ExtendedParameters.GetValidExtendedParameter("PROXY_FALLBACK_TO_DIRECT_CONNECTION", _ExtendedParameters);
                    if (baseDownloadLocation != null)
                    {
                        // The string is passed to RemoteFile.CheckBaseDownloadLocation, which is
                        // the only step here that can change the static download location set
                        // above.
                        RemoteFile.CheckBaseDownloadLocation((string)baseDownloadLocation);
                    }
                    if (proxyFallbackToDirectConnection != null)
                    {
                        // A static RemoteFile field, so the value applies to any RemoteFile
                        // download, not just this operation.
                        RemoteFile._ProxyFallbackToDirectConnection = (bool)proxyFallbackToDirectConnection;
                    }

                    // Casting to bool? and comparing with true makes a missing or null AUTO_RESUME
                    // false. A value of another type would throw InvalidCastException.
                    isAutoResume = (bool?)ExtendedParameters.GetValidExtendedParameter("AUTO_RESUME", _ExtendedParameters) == true; //used when scheduler resumes
                }

                List<TorritixUpdatePackageInfo> prescribedDupUpdatesList;
                // Only consumer clients fetch prescribed (mandatory) updates. Every other client
                // gets an empty set, which makes every later prescribed-update check a no-op.
                if (Constants.Client.IsConsumerClient(ApplicationName))
                {
                    _Logger.Debug("Consumer client getting prescribed updates list");
                    prescribedDupUpdatesList = GetPrescribedUpdates(ApplicationIdentifier, true, cancellationToken);
                }
                else
                {
                    _Logger.Debug("Non consumer client ignores prescribed updates list");
                    prescribedDupUpdatesList = new List<TorritixUpdatePackageInfo>();
                }
                // The set uses TorritixUpdatePackageInfo equality for de-duplication. Later
                // lookups against it match on ReleaseId with FirstOrDefault.
                var prescribedDupUpdatesSet = new HashSet<TorritixUpdatePackageInfo>(prescribedDupUpdatesList);
                // Resets the shared requested-release list and fills it with one entry per
                // requested package, each starting with code None. Main reads these entries back
                // by ReleaseId after Apply, then clears the list.
                ListOfRequestedSWB.SetEmptyReqSWBList();
                List<RequestedSWB> requestedSWBList = new List<RequestedSWB>();
                foreach (TorritixUpdatePackageInfo item in _UpdateComponents)
                {
                    requestedSWBList.Add(new RequestedSWB(item.ReleaseId, ExtendedNotApplicableReturnCode.None));
                }
                ListOfRequestedSWB.SetListOfRequestedSWBs(requestedSWBList);
                // Splits the requested packages into valid and invalid lists and returns the scan
                // results. These results drive catalog detection, the apply step, BKC bookkeeping
                // and the NotApplicable reporting.
                List<TorritixUpdatePackageInfo> validUpdateComponents       = ValidatePdkUpdates(
                                                                            ApplicationIdentifier, prescribedDupUpdatesSet, _UpdateComponents, _GlobalPluginManager, _CatalogUri, cancellationToken, out List<TorritixUpdatePackageInfo> invalidUpdateComponents, out ExtendedApplicableUpdatesData validationScanResults, _ExtendedParameters);
                var isCustomCatalogUsed                                 = validationScanResults.GetCustomCatalogInfo();
                // The N-1 index catalog counts as used if the scan reports it, or if the client is
                // IsDCUorDCDMClient and ring deployment is enabled in settings.
                var isNMinusOneIndexCatalogUsed                         = validationScanResults.GetNMinusOneIndexCatalogInfo() ||
                                                                                (Constants.Client.IsDCUorDCDMClient(ApplicationName) && (bool)Settings.General.EnableRingDeployment);

                _Logger.Info(string.Format("Valid Updates [{0}]", validUpdateComponents.Count));
                for (int i = 0; i < validUpdateComponents.Count; i++)
                {
                    _Logger.Info(string.Format("[{0}] {1}, {2}, {3}", i + 1, validUpdateComponents[i].ReleaseId, validUpdateComponents[i].Name, validUpdateComponents[i].VendorVersion));
                }
                // Invalid packages get self-update and pending-list bookkeeping only after a
                // successful scan. After a scan error they are left as they are and later reported
                // as ScanError.
                if (validationScanResults.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.Success)
                {
                    _Logger.Info(string.Format("Invalid Updates [{0}]", invalidUpdateComponents.Count));
                    if (invalidUpdateComponents.Count > 0)
                    {
                        for (int i = 0; i < invalidUpdateComponents.Count; i++)
                        {
                            _Logger.Info(string.Format("[{0}] {1}, {2}, {3}", i + 1, invalidUpdateComponents[i].ReleaseId, invalidUpdateComponents[i].Name, invalidUpdateComponents[i].VendorVersion));
                        }
                        // Removes the invalidated self-update packages from
                        // invalidUpdateComponents in place. The NotApplicable reporting after
                        // Apply therefore covers only the remaining invalid packages.
                        ProcessInvalidatedInstalledUpdates(invalidUpdateComponents, isCustomCatalogUsed, isNMinusOneIndexCatalogUsed);
                    }
                }
                else
                {
                    _Logger.Info("Requested updates could not be validated, due to scan errors.");
                }

                ExitStage(ProgressStage.Scan);

                AbortIfCanceled(cancellationToken);

                List<UpdateComponentDownloadResult> downloadResults = new List<UpdateComponentDownloadResult>();

                // With no valid packages, download and its stage are skipped and downloadResults
                // stays empty. Apply and all the reporting below still run.
                if (validUpdateComponents.Count > 0)
                {
                    EnterStage(ProgressStage.DownloadContent, "Downloading Updates");
                    downloadResults = Download(validUpdateComponents, _ExtendedParameters, cancellationToken);
                    ExitStage(ProgressStage.DownloadContent);
                }

                // A restore point needs at least one successful download.
                if (downloadResults.Any(result => result.Code == DownloadResultCode.Success))
                {
                    // Checks every download result, including failed ones, and skips the restore
                    // point only when each result is BIOS or Firmware. Example: results [Bios,
                    // Driver] create a restore point because the Driver entry matches; [Bios,
                    // Firmware] skip it.
                    if (downloadResults.Any(result => !result.UpdateComponent.ComponentType.Equals(ComponentType.Bios) && !result.UpdateComponent.ComponentType.Equals(ComponentType.Firmware)))
                    {
                        AbortIfCanceled(cancellationToken);
                        EnterStage(ProgressStage.PreExecute, "Creating system restore point");
                        CreateSystemRestore();
                        ExitStage(ProgressStage.PreExecute);
                    }
                    else
                    {
                        _Logger.Info("Skipping restore point creation, as the applicable updates contain BIOS or Firmware updates");
                    }
                }
                else
                {
                    _Logger.Info("Skipping restore point creation as no packages downloaded/found");
                }

                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.Execute, "Applying Updates");

                // Apply receives every download result, not only the successful ones, plus the
                // scan data and catalog flags used later for reporting.
                operationResult = Apply(
                    downloadResults, cancellationToken, validationScanResults, _GlobalPluginManager, suspendBitlocker, _CatalogUri, isCustomCatalogUsed, isNMinusOneIndexCatalogUsed);

                // Reads back the shared requested-release entries so the remaining invalid
                // packages can be reported with their ReleaseId details.
                var requestedSWBListInternal = ListOfRequestedSWB.GetListofRequestedSWB();
                List<RequestedSWB> requestedSWBListPdk = new List<RequestedSWB>();
                // Each remaining invalid package is appended to the apply results as
                // NotApplicable, so callers see every requested package in the result list.
                if (invalidUpdateComponents?.Count > 0)
                {
                    var scanReturnCode = validationScanResults?.GetReturnCode();
                    var message = string.Empty;
                    // When the scan did not succeed, each matched entry is tagged with ScanError
                    // and the actual scan return code. This separates scan failures from ordinary
                    // non-applicability.
                    if (scanReturnCode.HasValue && scanReturnCode != ExtendedApplicableUpdatesData.ScanReturnCodes.Success)
                    {
                        foreach (var update in invalidUpdateComponents)
                        {
                            var resultItem = requestedSWBListInternal.FirstOrDefault(x => x.ReleaseID == update.ReleaseId);
                            operationResult.UpdateComponentApplyResultList.Add(
                                                                                new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.NotApplicable, update));
                            resultItem.ExtendedNotApplicableReturnCode = ExtendedNotApplicableReturnCode.ScanError;
                            resultItem.ScanReturnCode = scanReturnCode;
                            requestedSWBListPdk.Add(resultItem);
                        }
                    }
                    else
                    {
                        foreach (var update in invalidUpdateComponents)
                        {
                            operationResult.UpdateComponentApplyResultList.Add(
                                                                                new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.NotApplicable, update));
                            var resultItem = requestedSWBListInternal.FirstOrDefault(x => x.ReleaseID == update.ReleaseId);
                            requestedSWBListPdk.Add(resultItem);
                        }
                    }
                    // The matched entries are serialized as a JSON list and attached to the result
                    // as its not-applicable information.
                    message = FrameworkCore.Serialization.Json.SerializeJSON<List<RequestedSWB>>(requestedSWBListPdk);
                    operationResult.SetNotApplicableInfoList(message);
                }
                // Clears the shared list so the next operation starts empty; SetEmptyReqSWBList at
                // the start does the same.
                ListOfRequestedSWB.ClearListOfRequestedSWBs();
                int totalNumberOfFwDupsToInstall = 0;
                int totalNumberOfFwDupsInstalled = 0;
                // Results without a PluginId are counted as DUP packages, and those with one as
                // plugin updates below, so each result lands in exactly one tally. Both loops
                // collect user-activity interruptions into interruptedUpdatesList.
                foreach (var result in operationResult.UpdateComponentApplyResultList.Where(result => !result.UpdateComponent.PluginId.HasValue))
                {
                    totalNumberOfFwDupsToInstall++;
                    if (new ApplyResultCodeUnit(result.Code).IsPackageInstalled)
                    {
                        totalNumberOfFwDupsInstalled++;
                    }
                    else if (new ApplyResultCodeUnit(result.Code).IsInterruptedByUserActivity)
                    {
                        interruptedUpdatesList.Add(result.UpdateComponent);
                    }
                }

                int totalNumberOfPluginUpdatesToInstall = 0;
                int totalNumberOfPluginUpdatesInstalled = 0;
                foreach (var result in operationResult.UpdateComponentApplyResultList.Where(result => result.UpdateComponent.PluginId.HasValue))
                {
                    totalNumberOfPluginUpdatesToInstall++;
                    if (new ApplyResultCodeUnit(result.Code).IsPackageInstalled)
                    {
                        totalNumberOfPluginUpdatesInstalled++;
                    }
                    else if (new ApplyResultCodeUnit(result.Code).IsInterruptedByUserActivity)
                    {
                        interruptedUpdatesList.Add(result.UpdateComponent);
                    }
                }

                _Logger.Info(string.Format("Successfully installed [{0}] of [{1}] DUP updates", totalNumberOfFwDupsInstalled, totalNumberOfFwDupsToInstall));
                _Logger.Info(string.Format("Successfully installed [{0}] of [{1}] plugin updates", totalNumberOfPluginUpdatesInstalled, totalNumberOfPluginUpdatesToInstall));
                _Logger.Info(string.Format("Updates interrupted by UserActivity [{0}]", interruptedUpdatesList.Count));

                // The last-update timestamp moves only when at least one package of either kind
                // actually installed.
                if (totalNumberOfFwDupsInstalled > 0 || totalNumberOfPluginUpdatesInstalled > 0)
                {
                    ServiceCfg.LastUpdateTimestamp = DateTime.Now;
                }

                //Update list of updates needed to be installed
                var installedDupUpdatesReleaseIdList = operationResult.UpdateComponentApplyResultList
                    .Where(result => new ApplyResultCodeUnit(result.Code).IsPackageInstalled && !result.UpdateComponent.PluginId.HasValue)
                    .Select(item => item.UpdateComponent)
                    .ToList();
                // Only installed non-plugin packages are removed from the persisted pending
                // install list, and only if that list has entries.
                if (!PersistentPendingInstallUpdate.IsEmpty)
                {
                    PersistentPendingInstallUpdate.Remove(installedDupUpdatesReleaseIdList);
                    foreach (var release in installedDupUpdatesReleaseIdList)
                    {
                        _Logger.Info("Installed successfully, removing from pending install list: " + release.ReleaseId + ", " + release.Name + ", " + release.VendorVersion);
                    }
                }

                // BKC bookkeeping runs when the device is BKC compliant or a custom catalog was
                // used; otherwise all BKC history and penetration history are removed.
                if ((bool)ServiceCfg.BestKnownCfg.BkcCompliant || validationScanResults.GetCustomCatalogInfo())
                {

                    var notInstalledUpdates = validationScanResults.GetUpToDateTorritixUpdatePackageInfoList();
                    // Hard scan failures, minus those IgnoreList reports as previously succeeded,
                    // still as serialized JSON strings.
                    var failedListToInstall = GetUpdatedFailedUpdatePackageList(validationScanResults);
                    var notInstalledBkcUpdatesList = new List<TorritixUpdatePackageInfo>();
                    failedListToInstall?.ForEach(failedItem =>
                    {
                        var failedPackage = JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(failedItem);
                        notInstalledBkcUpdatesList.Add(failedPackage);
                        // Each failed package is removed from PdkUpdates by ReleaseId, first match
                        // only, so it is not counted both as failed and as a PDK update in the
                        // penetration rate.
                        var temp = validationScanResults.PdkUpdates.Find(
                        (TorritixUpdatePackageInfo update) =>
                        update.ReleaseId.Equals(failedPackage.ReleaseId));
                        if (temp != null)
                        {
                            validationScanResults.PdkUpdates.Remove(temp);
                        }
                    });

                    var bkcPenetrationRate =
                        BkcOperations.CalculatePenetrationRate(validationScanResults.PdkUpdates, notInstalledUpdates, failedListToInstall, installedDupUpdatesReleaseIdList);
                    ServiceCfg.BestKnownCfg.PenetrationRate = bkcPenetrationRate;
                    // Not-installed BKC updates are the failed packages plus the remaining
                    // PdkUpdates except installed ones. Except uses the type's equality and also
                    // drops duplicates. Only BKC-supported packages are written out.
                    notInstalledBkcUpdatesList.AddRange(validationScanResults.PdkUpdates.Except(installedDupUpdatesReleaseIdList));
                    BkcOperations.WriteNotInstalledUpdatesToBkcReg(notInstalledBkcUpdatesList.Where(item => item.IsBkcSupportedPackage()).ToList());
                    _Logger.Info($"BKC Penetration rate after apply operation: {bkcPenetrationRate}.");
                }
                else
                {
                    BkcList.RemoveBkcPenerationRateHistory();
                    BkcList.RemoveAllBkcHistory();
                }

                // A plugin update in either the valid or the invalid list is enough to force the
                // cache clearing below, even when the result list is empty.
                bool isPluginTaskPresent = validUpdateComponents.Any(x => x.PluginId.HasValue) || invalidUpdateComponents.Where(x => x.PluginId.HasValue).Any();

                if (operationResult.UpdateComponentApplyResultList.Count > 0 || isPluginTaskPresent)
                {
                    // Clearing the PDK applicability cache makes the next scan recompute
                    // applicability after packages were applied or a plugin was involved.
                    var pdkCache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);

                    if (pdkCache != null)
                    {
                        _Logger.Info("Clearing the PDK applicability cache.");

                        // Asks the cached local plugin manager, if any, to unload with the
                        // Uninstall reason before the cache is cleared.
                        pdkCache.GetData()?.LocalPluginManager?.UnloadAsync(
                                                                            unloadReason: ModuleUnloadReason.Uninstall,
                                                                            cancellationToken: CancellationToken.None).ConfigureAwait(false);
                        pdkCache.ClearCache();

                        _Logger.ActivityNormal(ApplicationName, "Cleared the PDK applicability cache.");
                    }
                    // The inventory XML is archived whenever the cache-clearing branch runs,
                    // whether or not a PDK cache instance existed.
                    ArchiveInventoryXmlFile();
                }

                _Logger.Info(string.Format("Reboot required [{0}]", operationResult.IsRebootRequired));

                //From updates controller scheduler operations are serialized, so adding a second operation should be safe
                bool resumePendingUpdates = operationResult.UpdateComponentApplyResultList.Any(result => result.Code == ExtensibleApplyResultCode.SystemSuspended);

                // Exactly one follow-up runs, in this order of precedence: a SystemSuspended
                // result reschedules; otherwise a user-activity interruption is recorded;
                // otherwise the notification and reboot logic runs.
                Boolean interruptedByUserActivity = operationResult.UpdateComponentApplyResultList.Any(
                    result => new ApplyResultCodeUnit(result.Code).IsInterruptedByUserActivity);

                _Logger.Info(string.Format("Resume pending updates [{0}]", resumePendingUpdates));

                if (resumePendingUpdates)
                {
                    // Lazy projection of prescribed ReleaseIds, evaluated inside the Any below. It
                    // is empty for non-consumer clients.
                    var mandatoryUpdateSetIds = prescribedDupUpdatesSet.Select(item => item.ReleaseId);
                    var mandatoryUpdatesReboot =
                        operationResult.UpdateComponentApplyResultList.Any(
                        item =>
                        item.Code == ExtensibleApplyResultCode.Reboot &&
                        mandatoryUpdateSetIds.Contains(item.UpdateComponent.ReleaseId));
                    // For clients other than SupportAssist, a prescribed package that returned
                    // Reboot marks a mandatory reboot as pending and force-resets
                    // RequiredRebootPending to DateTime.MinValue.
                    if (!Constants.Client.IsSupportAssistClient(ApplicationName) && mandatoryUpdatesReboot)
                    {
                        ServiceCfg.UpdateScheduler.IsMandatoryUpdatesRebootPending = true;
                        ServiceCfg.RequiredRebootPending = new ConfigValue<DateTime>(DateTime.MinValue, true);
                        _Logger.Info("Self update going to start any time soon. Prescribed update reboot notification can be expected after selfupdate is completed");
                    }
                    // Set apply result code to Info for the updates Scheduler
                    operationResult = new ExtendedUpdatesApplyResult(
                        results: operationResult.UpdateComponentApplyResultList.Select(
                            item => (new ApplyResultCodeUnit(item.Code).IsRebootRequired)
                            ? new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.Info, item.UpdateComponent)
                            : item).ToList(),
                        scanResults: validationScanResults,
                        isRebootRequired: false);

                    // By this point the result has been rebuilt: every item whose code counts as
                    // reboot-required became Info, and the overall reboot flag is false, so no
                    // reboot is reported while pending updates are rescheduled.
                    _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SchedulingEventInProgress;
                    SchedulePendingUpdates();
                }
                else if (interruptedByUserActivity)
                {
                    if (isAutoResume) //From a suspended operation
                    {
                        // Records a fresh UpdateScan interruption with only the interrupted
                        // packages, plus the application info and request type needed to resume it
                        // later.
                        interruptedOperationsHasAccess.AddInterruptedOperation(
                            InterruptedOperationsTypes.UpdateScan,
                            InterruptionTypes.SignificantActivity,
                            interruptedUpdatesList,
                            _CatalogUri?.ToString() ?? string.Empty,
                            ApplicationInfo,
                            SuspendedRequestType.UpdateOperation);
                    }
                    else //From GUI, we need to update the values of the operation not create a new one
                    {
                        // Narrows the CliScan record to just the interrupted packages. Because
                        // interruptedUpdatesList is non-empty, the finally block keeps this
                        // record.
                        interruptedOperationsHasAccess.UpdateInterruptionType(
                                                                              InterruptedOperationsTypes.CliScan,
                                                                              InterruptionTypes.SignificantActivity,
                                                                              interruptedUpdatesList,
                                                                              _CatalogUri?.ToString() ?? string.Empty);
                    }
                }
                else
                {
                    // Notification and reboot decision for runs that were neither suspended nor
                    // interrupted.
                    bool rebootRequired = false;
                    bool notifyUser = false;
                    // A mandatory-reboot flag left pending by an earlier suspended run sends
                    // consumer clients down the second branch below.
                    bool mandatoryUpdatesRebootCurrentStatus = (bool)ServiceCfg.UpdateScheduler.IsMandatoryUpdatesRebootPending;
                    // Missing or null IS_SCHEDULED_ACTION means false. The value is passed as the
                    // last argument of the notification call.
                    bool isScheduledAction = (bool?)ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", _ExtendedParameters) == true;

                    // For SupportAssist with prescribed updates, only non-prescribed results set
                    // the reboot flag and trigger a notification. Example: [prescribed A Reboot, B
                    // Success] notifies, with rebootRequired taken from B alone.
                    if (Constants.Client.IsSupportAssistClient(ApplicationName) && prescribedDupUpdatesSet.Count > 0)
                    {
                        foreach (var item in operationResult.UpdateComponentApplyResultList)
                        {
                            if (prescribedDupUpdatesSet.FirstOrDefault(
                                mandatoryUpdate => mandatoryUpdate.ReleaseId == item.UpdateComponent.ReleaseId) == null)
                            {
                                rebootRequired |= new ApplyResultCodeUnit(item.Code).IsRebootRequired;
                                notifyUser = true;
                            }
                        }
                    }
                    else if (Constants.Client.IsConsumerClient(ApplicationName) && mandatoryUpdatesRebootCurrentStatus)
                    {
                        // Clears the pending mandatory-reboot flag, returns the monitor to Ready,
                        // and schedules the reboot notification with fixed arguments; no second
                        // notification follows.
                        ServiceCfg.UpdateScheduler.IsMandatoryUpdatesRebootPending = new ConfigValue<bool>(false, force: true);
                        _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Ready;
                        ScheduleARebootOrNotifyIfNeeded(true, true, false, true, false);
                        notifyUser = false;
                    }
                    else
                    {
                        // Consumer clients with prescribed updates: the first prescribed item that
                        // returned Reboot schedules the reboot with fixed arguments and ends the
                        // loop. Example: [B non-prescribed reboot-required, A prescribed Reboot]
                        // sets notifyUser from B, then A schedules and resets notifyUser to false.
                        if (Constants.Client.IsConsumerClient(ApplicationName) && prescribedDupUpdatesSet.Count > 0)
                        {
                            foreach (var item in operationResult.UpdateComponentApplyResultList)
                            {
                                if (prescribedDupUpdatesSet.FirstOrDefault(
                                    mandatoryUpdate => mandatoryUpdate.ReleaseId == item.UpdateComponent.ReleaseId) != null &&
                                    item.Code == ExtensibleApplyResultCode.Reboot)
                                {
                                    ScheduleARebootOrNotifyIfNeeded(true, true, false, true, false);
                                    notifyUser = false;
                                    break;
                                }
                                if (prescribedDupUpdatesSet.FirstOrDefault(
                                    mandatoryUpdate => mandatoryUpdate.ReleaseId == item.UpdateComponent.ReleaseId) == null)
                                {
                                    rebootRequired |= new ApplyResultCodeUnit(item.Code).IsRebootRequired;
                                    notifyUser = true;
                                }
                            }
                        }
                        else if (operationResult.UpdateComponentApplyResultList.Any() &&
                                 (totalNumberOfFwDupsInstalled > 0 || totalNumberOfPluginUpdatesInstalled > 0))
                        {
                            // Without prescribed updates, a notification is sent only if something
                            // installed, using the overall reboot flag of the result.
                            rebootRequired = operationResult.IsRebootRequired;
                            notifyUser = true;
                        }
                        else if (_NotifyInstalledSelfUpdatePackages)
                        {
                            // Nothing installed, but invalidated self-update packages were treated
                            // as installed during Scan, so the client is still notified.
                            notifyUser = true;
                        }
                    }

                    if (notifyUser)
                    {
                        // Reboot consent comes from the constructor. Notifications are suppressed
                        // through SUPPRESS_NOTIFICATION or for SupportAssist clients.
                        ScheduleARebootOrNotifyIfNeeded(
                            _RebootConsent,
                            rebootRequired,
                            suppressNotifications || Constants.Client.IsSupportAssistClient(ApplicationName),
                            false,
                            isScheduledAction);
                    }

                    // Reset the current state to Ready once a self update or a chained update has completed.
                    if (ServiceStateMonitor.IsSelfUpdate(_Monitor.CurrentServiceState))
                    {
                        _Logger.Debug("Reset to ready state because self update has completed");
                        _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Ready;
                    }

                    if (ServiceStateMonitor.IsChainedUpdate(_Monitor.CurrentServiceState))
                    {
                        _Logger.Debug("Reset to ready state because chained update has completed");
                        _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Ready;
                    }
                }

                // The scheduler's update state is reset on every normal completion path, after
                // whichever follow-up branch ran.
                ServiceCfg.UpdateScheduler.CurrentUpdateState = AutoUpdateState.None;

                ExitStage(ProgressStage.Execute);

                // Reached only when the try block finishes; an exception or cancellation abort
                // skips the completion report.
                ReportOperationComplete();
            }
            finally
            {
                // Runs on every exit, so a BASE_DOWNLOAD_LOCATION override never outlives this
                // operation.
                RemoteFile.baseDownloadLocation = RemoteFile.OnlineBaseLocation("updates.vendor.example");

                try
                {
                    // Deletes the whole directory containing SecureFilePath, recursively. Failures
                    // are logged, not rethrown, and the path is cleared in either case.
                    if (!string.IsNullOrWhiteSpace(SecureFilePath) && Directory.Exists(Path.GetDirectoryName(SecureFilePath)))
                    {
                        Directory.Delete(Path.GetDirectoryName(SecureFilePath), true);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Could not delete the file '{Path.GetDirectoryName(SecureFilePath)}'.", ex);
                }
                finally
                {
                    SecureFilePath = string.Empty;
                }

                // The CliScan record added at the start is dropped only when no package was
                // interrupted by user activity.
                if (Constants.Client.IsDCUCLIClientProcessRunning() && interruptedUpdatesList.Count == 0)
                {
                    interruptedOperationsHasAccess.RemoveInterruptedOperation(InterruptedOperationsTypes.CliScan);
                }
            }

            // operationResult is only read here after the try block completed normally, so it is
            // always assigned.
            if (_ExtendedResults)
            {
                return operationResult;
            }
            else
            {
                return operationResult.ConvertToLegacyResults();
            }
        }

        /// <summary>
        /// Removes invalidated self-update packages from the installed self-update list and the pending install list,
        /// remembers them as installed and flags that the client is to be notified.
        /// Remaining invalidated updates are removed from the pending install list.
        /// </summary>
        private void ProcessInvalidatedInstalledUpdates(List<TorritixUpdatePackageInfo> invalidComponents, bool isCustomCatalogUsed, bool isNMinusOneIndexCatalogUsed)
        {
            // The persisted installed self-update ReleaseIds are read as a string array and copied
            // into a set; a null array gives an empty set.
            var selfUpdateInstalledReleaseIdSet = ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray.Pipe(item => (string[])item).Pipe(item => item != null
                ? new HashSet<string>(item)
                : new HashSet<string>());
            // Invalid packages whose ReleaseId is in that set are handled as already installed
            // through self-update rather than merely not applicable.
            List<TorritixUpdatePackageInfo> invalidSelfUpdaterPdu =
                invalidComponents.Where(item => selfUpdateInstalledReleaseIdSet.Contains(item.ReleaseId)).ToList();

            // The Where/ToList result is never null, so this block runs only when at least one
            // invalidated self-update package matched.
            if (invalidSelfUpdaterPdu != null && invalidSelfUpdaterPdu.Count() > 0)
            {
                string itemIds = string.Join(",", invalidSelfUpdaterPdu.Select(item => item.ReleaseId).ToArray());
                invalidSelfUpdaterPdu.ForEach(item => selfUpdateInstalledReleaseIdSet.Remove(item.ReleaseId));
                _Logger.Info($"The update(s) [{itemIds}] will be removed from installed self-update list");
                // The reduced set is written back. An empty set is stored as null, matching the
                // null case handled when reading.
                ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = selfUpdateInstalledReleaseIdSet.ToArray();

                if (selfUpdateInstalledReleaseIdSet.ToArray().Any())
                {
                    ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = selfUpdateInstalledReleaseIdSet.ToArray();
                }
                else
                {
                    ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = null;
                }

                _Logger.Info($"The update(s) [{itemIds}] will be removed from pending updates list.");
                // Matched self-update packages are removed from the persisted pending install
                // list.
                PersistentPendingInstallUpdate.Remove(invalidSelfUpdaterPdu);

                if (invalidSelfUpdaterPdu.Count > 0)
                {
                    ServiceCfg.LastUpdateTimestamp = DateTime.Now;
                }

                // Send install completed event for itemIds
                _Logger.Debug($"Install completed event will be sent for self-update package(s): [{itemIds}].");
                // Install-completed telemetry is sent for these packages, together with the
                // catalog flags worked out during Scan.
                SendTelemetryEventsForInstalledSelfUpdates(invalidSelfUpdaterPdu, isCustomCatalogUsed, isNMinusOneIndexCatalogUsed);

                // Add Invalidated SU packages in IgnoreList
                foreach (TorritixUpdatePackageInfo package in invalidSelfUpdaterPdu)
                {
                    // Each package is recorded in IgnoreList as installed at the current time.
                    IgnoreList.RememberInstalledUpdate(package.ReleaseId, true, DateTime.Now);
                    _Logger.Info($"Remember installed updates: '{package.ReleaseId.ToString()}' for '{package.Name}'");
                    // Removes the package from the caller's list in place, so Main's later
                    // NotApplicable reporting skips it.
                    invalidComponents.Remove(package);
                }
                _Logger.Info($"Updates applied notification, will be sent to the client for installed  self-update package(s).");
                _NotifyInstalledSelfUpdatePackages = true;
            }

            // Whatever invalid packages remain, including every one when none matched the
            // self-update set, are removed from the pending install list.
            if (invalidComponents?.Count > 0)
            {
                string itemIds = string.Join(",", invalidComponents.Select(item => item.ReleaseId).ToArray());
                _Logger.Info($"The update(s) [{itemIds}] will be removed from pending updates list.");
                PersistentPendingInstallUpdate.Remove(invalidComponents);
            }
        }

        /// <summary>
        /// Writes only parameter keys to the debug log, never their values.
        /// </summary>
        public static void LogExtendedParameters(Dictionary<string, object> extendedParameters)
        {
            foreach (var keyValuePair in ExtendedParameters.EnumerateExtendedParameters(extendedParameters))
            {
                _Logger.Debug("Extended parameter [" + keyValuePair.Key + "]");
            }
        }

        /// <summary>
        ///Return all Torritix.Asimov.Update.Datalayer.TorritixUpdatePackageInfo objects which were hard failures in the previous scheduled update scan.
        /// </summary>
        /// <returns>List of serialized Torritix.Asimov.Update.Datalayer.TorritixUpdatePackageInfo objects.<code>null</code> if no objects matched the given input parameters.</returns>
        public static List<string> GetUpdatedFailedUpdatePackageList(ExtendedApplicableUpdatesData scannedData)
        {
            // Starts from a new list, so the method returns an empty list rather than null when
            // the scan has no failed list or every failure is filtered out.
            List<string> failedUpdatesList = new List<string>();
            scannedData.GetFailedTorritixUpdatePackageInfoList()?.ForEach(failedItem =>
                {
                    // Each failed entry is a JSON string. It is deserialized only to read its
                    // ReleaseId, and the original string is what gets kept.
                    var failedPackage = JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(failedItem);

                    if (!IgnoreList.CheckIfUpdatePreviouslySucceeded(failedPackage.ReleaseId))
                    {
                        failedUpdatesList.Add(failedItem);
                    }
                });
            return failedUpdatesList;
        }
    }
}
