/*
 * Decides the install order for dependency packages, installs updates delivered through plugins,
 * reports installed self-updates to telemetry and checks the hashes of plugin files. The install
 * order is built by starting at leaf dependencies with order 0 and walking upward through the
 * packages that require them, with a recursive helper that shares one counter by reference. Plugin
 * installation goes through each plugin host from the global manager and then from the cached
 * local catalog, and matches each host to its packages by plugin ID. Each package is then checked
 * for user activity, cancellation and demo mode before the plugin is asked to install it, and
 * every outcome is added to a result list. A plugin GUID recorded after a completed install makes
 * a later host with the same GUID skip. The telemetry step reads stored self-update data, sends
 * events that match it, and clears that data at the end.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Torritix.Obviria.UserActivityMonitor;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update.Operations
{
    abstract partial class UpdateOperation : Operation
    {
        /// <summary>
        /// Gets the dependency updates to install and their install order.
        /// </summary>
        /// <param name="updatePackages">Update package list.</param>
        /// <returns>Returns dependency update and their install orders in dictionary.</returns>
        private Dictionary<TorritixUpdatePackageInfo, int> GetDependencyUpdatesToInstall(List<TorritixUpdatePackageInfo> updatePackages)
        {
            // Returns a map from package to install order, where 0 marks a leaf dependency and
            // higher numbers mark packages further up the chain that requires it; a null list
            // throws and an empty list yields an empty map.
            if (updatePackages == null)
            {
                throw new ArgumentNullException("updatePackages", "Invalid update package list");
            }

            Dictionary<TorritixUpdatePackageInfo, int> updates = new Dictionary<TorritixUpdatePackageInfo, int>();

            if (updatePackages.Count == 0)
            {
                return updates;
            }

            // The four filters together keep packages that are dependencies, have no dependency of
            // their own and are not BIOS; these leaves are the starting points for the upward
            // walk.
            var dependencyUpdates = updatePackages.Where(update => update.HasDependency || update.IsDependency).ToList()
                                            .Where(update => update.ComponentType != ComponentType.Bios).ToList()
                                            .Where(update => update.IsDependency).ToList()
                                            .Where(update => update.HasDependency == false).ToList();

            if (dependencyUpdates != null && dependencyUpdates.Count > 0)
            {
                foreach (var dependency in dependencyUpdates)
                {
                    // The order counter restarts at 1 for each leaf, so packages reached from
                    // different leaves can share an order number.
                    int order = 1;
                    Dictionary<TorritixUpdatePackageInfo, int> dependencyUpdate = new Dictionary<TorritixUpdatePackageInfo, int>();
                    updates.Add(dependency, 0);

                    _Logger.Debug("The update " + dependency.ReleaseId + " is added for installation, and its install order is 0");

                    // A leaf that needs a reboot before the run can continue is still listed at
                    // order 0, but the packages that require it are not collected in this run.
                    if (!dependency.IsRebootRequiredToContinue)
                    {
                        this.GetDependencyUpdatesForCurrentRun(dependency, updatePackages, ref dependencyUpdate, ref order);

                        if (dependencyUpdate != null && dependencyUpdate.Count > 0)
                        {
                            // Merging keeps the order a package first received, because entries
                            // already in the map are filtered out of the walk's result before the
                            // map is rebuilt. For example, if leaf A is required by B and B by C,
                            // the walk yields B at 1 and C at 2, giving A 0, B 1, C 2.
                            updates = updates.Concat(dependencyUpdate.Where(updatePkg => !updates.ContainsKey(updatePkg.Key)))?.ToDictionary(updatePkg => updatePkg.Key, updateInstallOrder => updateInstallOrder.Value);
                        }
                    }
                }
            }

            return updates;
        }

        /// <summary>
        /// Gets the BIOS update to install and their install order.
        /// </summary>
        /// <param name="node">The dependent update.</param>
        /// <param name="updatePackages">The list of update packages.</param>
        /// <param name="updates">The dependent updates that needs to be installed.</param>
        /// <param name="counter">The counter used for order of installation.</param>
        private void GetDependencyUpdatesForCurrentRun(TorritixUpdatePackageInfo node, List<TorritixUpdatePackageInfo> updatePackages, ref Dictionary<TorritixUpdatePackageInfo, int> updates, ref int counter)
        {
            // Walks upward from node through Dependencies.RequiredBy and adds each parent at the
            // current counter value. The counter goes up only before the walk descends into a
            // parent that others require. Because counter is passed by reference, siblings share
            // it: if A is required by B and C and B is required by D, B gets 1, D gets 2, and C,
            // visited after that descent, also gets 2.
            if (node?.Dependencies?.RequiredBy?.Count > 0)
            {
                // Parents are matched by Identifier against the RequiredBy entries and are visited
                // in the order they appear in updatePackages.
                var parentPackageList = updatePackages.Where(updatePkg => node.Dependencies.RequiredBy.Any(parentDepComponent => parentDepComponent == updatePkg.Identifier)).ToList();

                if (parentPackageList.Count > 0)
                {
                    foreach (var parentDepPackage in parentPackageList)
                    {
                        // A parent that needs a reboot to continue is skipped, together with
                        // everything above it in the chain.
                        if (!parentDepPackage.IsRebootRequiredToContinue)
                        {
                            // The package stored in the map is the first one with the parent's
                            // ReleaseId. That is the parent itself unless another package with the
                            // same ReleaseId comes earlier in the list.
                            TorritixUpdatePackageInfo update = updatePackages.FirstOrDefault(update => update.ReleaseId == parentDepPackage.ReleaseId);

                            if (update != null)
                            {
                                // A package already in the map keeps its first order value, but
                                // the walk still continues through it.
                                if (updates.ContainsKey(update) == false)
                                {
                                    updates.Add(update, counter);
                                    _Logger.Debug(string.Format("The update {0} is added for installation, and its install order is {1}", update.ReleaseId, counter));
                                }

                                // The counter moves up only when there is a further level to
                                // visit, so a parent with no RequiredBy entries leaves it
                                // unchanged for the next sibling.
                                if (parentDepPackage.Dependencies?.RequiredBy?.Count > 0)
                                {
                                    counter++;
                                    GetDependencyUpdatesForCurrentRun(update, updatePackages, ref updates, ref counter);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Install method for Plugin updates.
        /// </summary>
        /// <param name="packages"></param>
        /// <param name="globalPluginManager"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private List<ExtensibleUpdateComponentApplyResult> InstallPluginUpdates(List<TorritixUpdatePackageInfo> packages, PluginManager globalPluginManager, CancellationToken cancellationToken)
        {
            // Installs packages plugin by plugin and returns the result entries it collects; with
            // no cached Pdk catalog data nothing is installed and the list comes back empty.
            List<ExtensibleUpdateComponentApplyResult> result = new List<ExtensibleUpdateComponentApplyResult>();
            // Holds the UniqueID of each plugin after one of its packages completed installing, so
            // a later host of the same plugin is skipped; demo-mode, paused, cancelled and failed
            // packages do not add to it.
            List<Guid> doneList = new List<Guid>();
            
            var cachedCatalogData = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk).GetData();
            // Tracks the package in progress so the outer catch can record Failure against it.
            // Until the first package of a plugin is reached, it holds the previous plugin's last
            // package or this empty instance.
            TorritixUpdatePackageInfo update = new TorritixUpdatePackageInfo();
            if (cachedCatalogData is not null)
            {
                IEnumerable<PluginHood> pluginMgrCollection;
                if (cachedCatalogData.LocalPluginManager is not null)
                {
                    // Global hosts come first, so when the same plugin appears in both catalogs
                    // the global host is tried before the local one.
                    pluginMgrCollection = globalPluginManager.PluginHoodList.Concat(cachedCatalogData.LocalPluginManager.PluginHoodList);
                }
                else
                {
                    pluginMgrCollection = globalPluginManager.PluginHoodList;
                }

                foreach (var pluginHood in pluginMgrCollection)
                {
                    // An exception anywhere in a plugin's handling ends that plugin's remaining
                    // packages and records a single Failure for the package in progress.
                    try
                    {
                        // The plugin in local catalog may be the same plugin as the one in global catalog.
                        // So, if the plugin from local catalog has been installed before, we will skip it.
                        if (doneList.Contains(pluginHood.Plugin.UniqueID))
                        {
                            _Logger.Debug($"Plugin with UniqueID {pluginHood.Plugin.UniqueID} is already installed");
                            continue;
                        }

                        // These three values are reset for each plugin host.
                        // IsUserActivityInProgress fills in status through its ref parameter, and
                        // the status is reused when a scheduled pause carries over to later
                        // packages.
                        bool isScheduleActionComplete = false;
                        UserActivity userActivity = new UserActivity();

                        ExtensibleApplyResultCode status = ExtensibleApplyResultCode.Unattempted;

                        // Packages with no PluginId never match, because Nullable<Guid>.Equals
                        // returns false against a boxed Guid when it has no value.
                        List<TorritixUpdatePackageInfo> extUpdates = packages.Where(item => item.PluginId.Equals(pluginHood.Plugin.UniqueID)).ToList();
                        foreach (var pfUpdate in extUpdates)
                        {
                            update = pfUpdate;

                            List<ResponseItemInfo> responseItemList = new List<ResponseItemInfo>();

                            // The indexer throws KeyNotFoundException if the catalog has no
                            // request info for this plugin, which ends in the outer catch.
                            var extGroup = cachedCatalogData.ComponentRequestInfoDictionary[(Guid)pfUpdate.PluginId!.Value].GetGroup(pfUpdate.Identifier);

                            foreach (var itemInfo in extGroup.RequestItemList)
                            {
                                ResponseState responseState = ResponseState.NotFound;
                                // An item is reported Found only when the plugin context accepts
                                // it and its file is on disk; otherwise it is still passed to the
                                // plugin as NotFound.
                                if (itemInfo.IsValid(pluginHood.PluginContext) && File.Exists(itemInfo.FilePathName))
                                {
                                    responseState = ResponseState.Found;
                                }

                                // Convert to PF format and add to plugin response list
                                responseItemList.Add(itemInfo.ToResponseItemInfoWithValidation(pluginHood.PluginContext, responseState));

                                // Send old ishare message to be compatible with installers compiled with the older Common.dll
                                try
                                {
                                    // A failure in this notification is logged and swallowed, so
                                    // it does not stop the package from being processed.
                                    pluginHood.PluginContext.OnStateChanged(new StateChangedEventArgs(HostStage.InstallerStart, responseItemList.Last()));
                                }
                                catch (Exception ex)
                                {
                                    _Logger.Info("Exception occurred while updating plugin state change event.");
                                    _Logger.Error(ex.Message, ex);
                                }
                            }
                            // The post-increment passes the current position and then advances the
                            // shared package counter used for stage reporting.
                            UpdateStage(_CurrentPackage++, _TotalPackage, extGroup.Name, 0, false, extGroup.ReleaseId);
                            // Each flag is true only when the parameter is present and holds true;
                            // a missing or null value counts as false.
                            bool isScheduledInstall = (bool?)ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", ((UpdatesApplyRequest)OperationRequest).ExtendedParameters) == true;
                            bool isOnDemandInstallation = (bool?)ExtendedParameters.GetValidExtendedParameter("FORCEUPDATE", ((UpdatesApplyRequest)OperationRequest).ExtendedParameters) == true;
                            bool isHonourUserActivity = (bool?)ExtendedParameters.GetValidExtendedParameter("HONOR_USER_ACTIVITY", ((UpdatesApplyRequest)OperationRequest).ExtendedParameters) == true;
                            // Once a scheduled install has been paused for user activity, each
                            // later package of the same plugin is recorded with the same status
                            // without checking again. For example, with three packages and the
                            // user active at the first, all three get that status and none is
                            // installed.
                            if (isScheduleActionComplete)
                            {
                                result.Add(new ExtensibleUpdateComponentApplyResult(status, pfUpdate));
                            }
                            else
                            {
                                // When the command-line client is running, user activity is
                                // checked for every package, with the on-demand flag passed
                                // through; otherwise the checks apply only to scheduled requests
                                // or to requests that honour user activity.
                                if (UserSettings.Configuration.Constants.Client.IsDCUCLIClientProcessRunning())
                                {
                                    if (userActivity.IsUserActivityInProgress(ref status, isOnDemandInstallation))
                                    {
                                        _Logger.Info($"{status}, operation will continue after the user activity is over");
                                        result.Add(new ExtensibleUpdateComponentApplyResult(status, pfUpdate));
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (isScheduledInstall && userActivity.IsUserActivityInProgress(ref status, false))
                                    {
                                        isScheduleActionComplete = true;
                                        _Logger.Info($"{status}, AutoUpdate will continue after the user activity is over.");
                                        result.Add(new ExtensibleUpdateComponentApplyResult(status, pfUpdate));
                                        continue;
                                    }

                                    // Unlike the scheduled case, this pause is checked again for
                                    // each package of the plugin.
                                    if (isHonourUserActivity && userActivity.IsUserActivityInProgress(ref status, false))
                                    {
                                        _Logger.Info($"{status}, Application = [{ApplicationName}] Installation is paused for the package {pfUpdate.ReleaseId}");
                                        result.Add(new ExtensibleUpdateComponentApplyResult(status, pfUpdate));
                                        continue;
                                    }
                                }
                                // Cancellation is checked for each package, so after a cancel each
                                // remaining package is recorded as CaughtUserCancellation rather
                                // than skipped silently.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    string message = $"Operation canceled by user. Plugin update '{extGroup.Name}' will not be installed";
                                    _Logger.ActivityNormal(ApplicationName, message, null, nameof(InstallPluginUpdates));
                                    _Logger.Info(message);
                                    result.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.CaughtUserCancellation, pfUpdate));
                                }
                                else
                                {
                                    _Logger.Info($"Installing {extGroup.RequestItemList.Count} files for Plugin update '{extGroup.Name}'");
                                    _Logger.ActivityNormal(ApplicationName, $"Installing {extGroup.RequestItemList.Count} files for Plugin update '{extGroup.Name}'", null, nameof(InstallPluginUpdates));

                                    // Demo and test modes report Success without calling the
                                    // plugin and without adding it to the done list.
                                    if (ServiceCfg.DemoMode.IsEnabled || MiscSettings.Test.TestMode)
                                    {
                                        _Logger.Debug($"Demo Mode: Skipping installation of the {extGroup.RequestItemList.Count} files for Plugin update '{extGroup.Name}' because we are in demo mode");
                                        result.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.Success, pfUpdate));
                                    }
                                    else
                                    {
                                        try
                                        {
                                            var progressMarshaller = new MarshalProgress<UpdateProgressInfo>();
                                            // Blocking on Result wraps any exception from the task
                                            // in an AggregateException, which the catch below
                                            // unwraps to tell cancellation apart from other
                                            // failures.
                                            var pluginInstallResult = pluginHood.Plugin.UpdateAsync(new ResponseInfo(responseItemList.AsReadOnly()), progressMarshaller, cancellationToken).Result;
                        
                                            if (pluginInstallResult.RebootSystem)
                                            {
                                                string variableMessage = $"Installed (requires reboot) {extGroup.RequestItemList.Count} files for Plugin - '{pfUpdate.Description}' Pluginid - '{pfUpdate.PluginId}' Group - '{extGroup.Description}' Groupid - '{extGroup.UniqueID}'";
                                                _Logger.Info(variableMessage);
                                                _Logger.ActivityNormal(ApplicationName, variableMessage, null, nameof(InstallPluginUpdates));
                                                result.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.SuccessRebootRequired, pfUpdate));
                                                // Only a completed install marks the plugin as done,
                                                // so a matching host later in the collection is
                                                // skipped.
                                                doneList.Add((Guid)pfUpdate.PluginId);
                                            }
                                            else
                                            {
                                                string variableMessage = $"Installed {extGroup.RequestItemList.Count} files for Plugin - '{pfUpdate.Description}' Pluginid - '{pfUpdate.PluginId}' Group - '{extGroup.Description}' Groupid - '{extGroup.UniqueID}'";  
                                                _Logger.Info(variableMessage);
                                                _Logger.ActivityNormal(ApplicationName, variableMessage, null, nameof(InstallPluginUpdates));
                                                result.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.Success, pfUpdate));
                                                doneList.Add((Guid)pfUpdate.PluginId);
                                            }
                                        }
                                        catch (AggregateException ae)
                                        {
                                            // This is the behavior we specifically need for operation cancellation
                                            if (ae.InnerException is TaskCanceledException)
                                            {
                                                string message = $"Operation canceled by user. Plugin update '{extGroup.Name}' will not be installed";
                                                _Logger.ActivityNormal(ApplicationName, message, null, nameof(InstallPluginUpdates));
                                                _Logger.Info(message);
                                                result.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.CaughtUserCancellation, pfUpdate));
                                            }
                                            else
                                            {
                                                // Any other inner exception is rethrown and becomes
                                                // a Failure entry in the outer catch.
                                                throw;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Info($"### Exception of type {e.GetType().FullName} was thrown ###\r\n{e}");
                        result.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.Failure, update));
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Sends update-completed telemetry events for self-updates in updatesList and updates the
        /// platform event record for every one of them. After that it clears the stored self-update
        /// data.
        /// </summary>
        public void SendTelemetryEventsForInstalledSelfUpdates(List<TorritixUpdatePackageInfo> updatesList, bool isCustomCatalogUsed, bool isNMinusOneIndexCatalogUsed)
        {
            // An explicit consent on ApplicationInfo takes precedence; the user setting is used
            // only when that value is null.
            bool enableProductTelemetryCollecteionAndTransfer = ApplicationInfo.TelemetryConsent ?? Settings.General.UserConsent;
            string customCatalogUsed = isCustomCatalogUsed ? "Yes" : "No";
            string nMinusOneIndexCatalogUsed = isNMinusOneIndexCatalogUsed ? "Yes" : "No";
            string systemId;

            _Logger.Info($"Torritix Improvement Program Participation: {enableProductTelemetryCollecteionAndTransfer}");
            _Logger.Info($"customCatalogUsed: {customCatalogUsed}");
            _Logger.Info($"nMinusOneIndexCatalogUsed : {nMinusOneIndexCatalogUsed}");

            ConfigValue<string> telemetryPath = Settings.General.TelemetryHoldingDirectory;
            // The proxy is selected for the telemetry endpoint address that the eventing object
            // sends to.
            var proxy = ProxySelector.GetAutoSelectedWebProxy(new Uri("https://tm-sdk.eventing.example"), null);
            systemId = InventoryDomain.GetSystemId();

            // The eventing object is disposed at the end of the using block, before the stored
            // data is cleared.
            using (var eventing = new PlatinumEventing(ApplicationName, ApplicationVersion, telemetryPath, proxy, enableProductTelemetryCollecteionAndTransfer))
            {
                var setSelfUpdateInfoList = SelfUpdateDataOperations.Get();

                foreach (var update in updatesList)
                {
                    // When stored self-update data exists, an event is sent only for updates with
                    // a matching ReleaseId record, carrying that record's arguments, cycle count
                    // and attempt number; updates without a record get no completed event. When no
                    // data is stored, every update gets an event with placeholder values.
                    if (setSelfUpdateInfoList is not null)
                    {
                        var setSelfUpdateInfo = setSelfUpdateInfoList.SelfUpdatePackages.Find(package => package.ReleaseId.Equals(update.ReleaseId));
                        if (setSelfUpdateInfo is not null)
                        {
                            eventing.SendUpdateCompletedEvent(TELEMETRY_INFORMATION_UNAVAILABLE, update.ComponentType.Name, update.ReleaseId, TELEMETRY_INFORMATION_UNAVAILABLE, "0", customCatalogUsed, systemId, nMinusOneIndexCatalogUsed, setSelfUpdateInfo.ExecutionArguments, setSelfUpdateInfo.CyclesTakenInCurrentInstallAttempt, setSelfUpdateInfo.CurrentInstallAttemptNumber, TELEMETRY_INFORMATION_UNAVAILABLE);
                        }
                    }
                    else
                    {
                        eventing.SendUpdateCompletedEvent(TELEMETRY_INFORMATION_UNAVAILABLE, update.ComponentType.Name, update.ReleaseId, TELEMETRY_INFORMATION_UNAVAILABLE, "0", customCatalogUsed, systemId, nMinusOneIndexCatalogUsed, TELEMETRY_INFORMATION_UNAVAILABLE, TELEMETRY_INFORMATION_UNAVAILABLE, TELEMETRY_INFORMATION_UNAVAILABLE, TELEMETRY_INFORMATION_UNAVAILABLE);
                    }

                    // This runs for every update whether or not an event was sent; Enum.Parse
                    // throws ArgumentException if the component type name is not a member of
                    // EventComponentType.
                    PlatformUpdateEventsProvider.Update_UpdateEventsWmiClass(update.ReleaseId, (int)Enum.Parse(typeof(EventComponentType), update.ComponentType.Name), Convert.ToInt32(EventType.Started), Convert.ToInt32("0"));
                }
            }
            // Clearing happens only after all updates are processed, so an exception in the loop
            // leaves the stored data in place.
            SelfUpdateDataOperations.Clear();
        }

        /// <summary>
        /// Verify if the NonCat plugin file has valid check sum.
        /// </summary>
        /// <param name="itemInfo">ComponentRequestItemInfo.</param>
        /// <returns>Returns true if valid, else false.</returns>
        protected bool VerifyPluginDownload(ComponentRequestItemInfo itemInfo)
        {
            // Starts as valid and turns false on a hash mismatch, a missing hash or any exception;
            // every false result also tries to delete the file.
            bool result = true;
            _Logger.Info("Verifying check sum: " + itemInfo.FilePathName);

            StringBuilder sbHash = new StringBuilder();
            try
            {
                if (itemInfo.Hash?.Data != null)
                {
                    foreach (byte b in itemInfo.Hash.Data)
                    {
                        // Bytes become upper-case two-digit hex, so bytes 0x0A and 0xFF give
                        // "0AFF", the form passed to VerifyHash.
                        sbHash.Append(b.ToString("X2"));
                    }
                }

                // Because of the short-circuit, a missing hash fails verification before
                // VerifyHash is called.
                if (itemInfo.Hash?.Data == null || !VerificationProvider.VerifyHash(itemInfo.FilePathName, sbHash.ToString(), Updates.MapHash(itemInfo.Hash.AlgorithmName)))
                {
                    _Logger.Warn(string.Format("Plugin file '{0}' has invalid check sum [{1}] [{2}]", itemInfo.FilePathName, itemInfo.Hash?.AlgorithmName.ToString(), sbHash));
                    _Logger.ActivityNormal(ApplicationName, "Plugin file '" + itemInfo.FilePathName + "' has invalid check sum.", null, nameof(VerifyPluginDownload));

                    result = false;
                    Updates.TryDeleteFile(itemInfo.FilePathName);
                }
                else
                {
                    _Logger.Info("Verified the check sum: " + itemInfo.FilePathName);
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here, not the exception message.
                _Logger.Error("Error verifying plugin file '" + itemInfo.FilePathName + "', [" + ex.StackTrace + "]");
                Updates.TryDeleteFile(itemInfo.FilePathName);
                result = false;
            }
            return result;
        }
    }
}
