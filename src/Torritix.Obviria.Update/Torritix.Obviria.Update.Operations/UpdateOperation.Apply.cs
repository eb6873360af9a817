/*
 * Turns per-package download results into one combined apply result. Failed downloads become
 * mapped failure results. Downloaded packages with a missing prerequisite are dropped. Agent
 * self-updates are either installed now or saved as pending. The rest are installed in a fixed
 * order: plugin updates, plain packages, dependency batches by install order, then BIOS. Anything
 * downloaded that still has no result is marked as needing a reboot and saved to the persistent
 * pending-install store. The code shares state through `_TotalPackage`,
 * `ServiceCfg.UpdateScheduler` and `PersistentPendingInstallUpdate`, and the returned reboot flag
 * is true when any single result reports a reboot.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using System.Runtime.Remoting.Messaging;
using System.IO.Packaging;
namespace Torritix.Obviria.Update.Operations
{
    internal abstract partial class UpdateOperation: Operation
    {
        #region Protected Methods

        /// <summary>
        /// Apply
        /// </summary>
        /// <param name="downloadResult"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="validationScanResults"></param>
        /// <param name="globalPluginManager"></param>
        /// <param name="isBitLockerSuspensionRequested"></param>
        /// <param name="catalogUri"></param>
        /// <param name="isCustomCatalogUsed"></param>
        /// <param name="isNMinusOneIndexCatalogUsed"></param>
        /// <returns>ApplyResult</returns>
        protected ExtendedUpdatesApplyResult Apply(List<UpdateComponentDownloadResult> downloadResult, CancellationToken cancellationToken, ExtendedApplicableUpdatesData validationScanResults = null, PluginManager globalPluginManager = null, bool isBitLockerSuspensionRequested = false, Uri catalogUri = null, bool isCustomCatalogUsed = false, bool isNMinusOneIndexCatalogUsed = false)
        {
            // Every outcome of this method is collected here, including failed downloads and
            // skipped or pending packages, so the returned result covers each package handled.
            var applyResults = new List<ExtensibleUpdateComponentApplyResult>();
            var downloadErrors = downloadResult.Where(results => results.Code != DownloadResultCode.Succeeded)
                .Select(result => result).ToList();

            if (downloadErrors?.Count > 0)
            {
                var downloadErrMessage = $"[{downloadErrors.Count}] package(s) could not be downloaded.";

                _Logger.Info(downloadErrMessage);

                _Logger.ActivityNormal(this.ApplicationName, downloadErrMessage);

                foreach (var updateResult in downloadErrors)
                {
                    _Logger.Info($"Package '{updateResult.UpdateComponent.Name}' not downloaded, skipping apply");

                    _Logger.ActivityNormal(this.ApplicationName, $"Package '{updateResult.UpdateComponent.Name}' not downloaded, skipping apply");

                    // Download codes map one-to-one onto apply codes where an equivalent exists,
                    // and any unlisted code falls back to Failed. A Canceled download, for
                    // example, is reported as Skipped rather than as an error.
                    var resultCode = ExtensibleApplyResultCode.Failed;
                    switch (updateResult.Code)
                    {
                        case DownloadResultCode.Canceled:
                            resultCode = ExtensibleApplyResultCode.Skipped;
                            break;
                        case DownloadResultCode.ErrorLocatingPayload:
                            resultCode = ExtensibleApplyResultCode.FileNotFoundError;
                            break;
                        case DownloadResultCode.HashValidationFailed:
                            resultCode = ExtensibleApplyResultCode.HashValidationFailedError;
                            break;
                        case DownloadResultCode.SignatureValidationFailed:
                            resultCode = ExtensibleApplyResultCode.SignatureValidationFailedError;
                            break;
                        case DownloadResultCode.ErrorCopyingFileFromCache:
                            resultCode = ExtensibleApplyResultCode.FileAccessDeniedError;
                            break;
                        case DownloadResultCode.DownloadError:
                            resultCode = ExtensibleApplyResultCode.DownloadError;
                            break;
                        case DownloadResultCode.NotOnLocalSystemOrCatalog:
                            resultCode = ExtensibleApplyResultCode.NotOnLocalSystemOrCatalog;
                            break;
                        case DownloadResultCode.NMinusIndexCatalogDowngradeNotAllowed:
                            resultCode = ExtensibleApplyResultCode.NMinusIndexCatalogDowngradeNotAllowed;
                            break;
                        default:
                            resultCode = ExtensibleApplyResultCode.Failed;
                            break;
                    }

                    applyResults.Add(new ExtensibleUpdateComponentApplyResult(resultCode, updateResult.UpdateComponent));
                }
            }

            // Only successfully downloaded packages go on to the dependency check and install
            // steps. Failed ones already have their result from the loop above.
            var packages = downloadResult.Where(results => results.Code == DownloadResultCode.Succeeded)
                .Select(package => package.UpdateComponent).ToList();

            // Check for updateDependency of each update and remove if pre-requisite isn't met
            packages.RemoveAll(
                currentPackage =>
                {
                    // Only `Dependencies.Requires` is checked, against the identifiers still in
                    // `packages`. Suppose B requires A's Identifier and A's download failed. Then
                    // A never entered `packages`, so B gets MissingDependencyError and is removed.
                    if (currentPackage.Dependencies != null)
                    {
                        foreach (Guid dependency in currentPackage.Dependencies.Requires)
                        {
                            if (!packages.Any(package => package.Identifier.Equals(dependency)))
                            {
                                // a dependency is missing, we can't apply this update
                                applyResults.Add(
                                    new ExtensibleUpdateComponentApplyResult(
                                        ExtensibleApplyResultCode.MissingDependencyError,
                                        currentPackage));

                                _Logger.Info($"Missing dependent package(s), skipping installation: " +
                                                  $"{currentPackage.ReleaseId}, {currentPackage.Name}, {currentPackage.VendorVersion}");

                                // Returning on the first missing prerequisite gives each removed
                                // package exactly one MissingDependencyError result, however many
                                // prerequisites are absent.
                                return true;
                            }
                        }
                    }

                    return false;
                });

            // separate agent self updates from general packages
            var selfUpdates = packages.MoveAll(package => package.SharedModules?.Contains(UpdateDomainConstants.TORRITIX_CORE_MODULE_ID) ?? false);

            // `_TotalPackage` is set from the package count at this point and may be raised
            // further down when self-updates are installed in this run.
            this._TotalPackage = packages.Count;

            var message = $"Found [{this._TotalPackage}] installable package(s)";

            _Logger.Info(message);

            _Logger.ActivityNormal(this.ApplicationName, message);

            if (selfUpdates.Count > 0)
            {
                var selfUpdateMessage = $"Found [{selfUpdates.Count}] self-update package(s)";

                _Logger.Info(selfUpdateMessage);

                _Logger.ActivityNormal(this.ApplicationName, selfUpdateMessage);

                var extendedParameters = ((UpdatesApplyRequest)this.OperationRequest).ExtendedParameters;

                // The scheduler flag is only ever set to true here, never cleared, so a value set
                // by an earlier run stays in effect.
                var isScheduledUpdate_bool = (bool?)ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extendedParameters);
                if (isScheduledUpdate_bool == true)
                {
                    ServiceCfg.UpdateScheduler.IsScheduledSelfUpdate = true;
                }

                _Logger.Info($"IsScheduledSelfUpdate = [{ServiceCfg.UpdateScheduler.IsScheduledSelfUpdate}] ");

                // The persistent pending store decides the self-update path. If it already holds a
                // core-module self-update, the self-updates are installed now; otherwise they are
                // only saved as pending for a later run.
                var pendingUpdates = PersistentPendingInstallUpdate.Get();

                var activeSelfUpdate = pendingUpdates?.PendingInstallUpdates.Where(item => item.SharedModules?.Contains(UpdateDomainConstants.TORRITIX_CORE_MODULE_ID) ?? false).ToList();
                // With no pending store the query yields null, which becomes an empty list so the
                // count check below takes the save-as-pending branch.
                if (activeSelfUpdate == null)
                {
                    activeSelfUpdate = new List<TorritixUpdatePackageInfo>();
                }

                // This branch runs on a later pass. If self-update X was saved as pending by an
                // earlier run and is offered again now, X is installed here.
                if (activeSelfUpdate.Count() > 0)
                {
                    // Save self update(s) only and return
                    PersistentPendingInstallUpdate.Update(selfUpdates, catalogUri);

                    // The configured array of release ids already attempted becomes a set. A null
                    // array gives an empty set.
                    var selfUpdateInstalledReleaseIdSet = ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray.Pipe(item => (string[])item).Pipe(item => item != null ? new HashSet<string>(item) : new HashSet<string>());
                    // Self-updates whose release id is already in the set are not installed again,
                    // and they produce no result from this branch.
                    var validSelfUpdatesList = selfUpdates.Where(item => !selfUpdateInstalledReleaseIdSet.Contains(item.ReleaseId)).ToList();

                    // The count now includes the self-updates about to be installed, and it is
                    // logged below.
                    this._TotalPackage += validSelfUpdatesList.Count;

                    message = $"Updated [{this._TotalPackage}] installable package(s) with self-update package(s) to install";

                    _Logger.Info(message);

                    _Logger.ActivityNormal(this.ApplicationName, message);

                    List<ExtensibleUpdateComponentApplyResult> applyResult = new List<ExtensibleUpdateComponentApplyResult> ();
                    foreach (var item in validSelfUpdatesList)
                    {
                        message = $"Installing '{item.Name}' self-update package'";

                        _Logger.Info(message);

                        _Logger.ActivityNormal(this.ApplicationName, message);

                        // The release id is written into the configuration before `Install` is
                        // called. Because of this order, the attempt is recorded even if `Install`
                        // does not return normally.
                        selfUpdateInstalledReleaseIdSet.Add(item.ReleaseId);
                        ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = selfUpdateInstalledReleaseIdSet.ToArray();
                        // Each self-update is installed on its own, in a one-item list, with both
                        // trailing flags false. The plain and dependency installs below pass true
                        // as the last flag.
                        applyResult.AddRange(Install(new List<TorritixUpdatePackageInfo>() { item }, cancellationToken, isCustomCatalogUsed, isNMinusOneIndexCatalogUsed, false, false));
                    }

                    // After the loop the set holds every release id attempted, both earlier and
                    // now. So this list covers each offered self-update whose id was recorded.
                    var installedSelfUpdates = selfUpdates.Where(item => selfUpdateInstalledReleaseIdSet.Contains(item.ReleaseId)).ToList();
                    if (installedSelfUpdates?.Count > 0)
                    {
                        var selfUpdateReleaseIds = string.Join(",", installedSelfUpdates.Select(item => item.ReleaseId).ToArray());
                        _Logger.Info($"The update(s) [{selfUpdateReleaseIds}] will be removed from installed self-update list");
                        installedSelfUpdates.ForEach(item =>
                        {
                            // Installed ids are taken back out of the set so the configuration
                            // keeps only ids that were not part of this batch.
                            selfUpdateInstalledReleaseIdSet.Remove(item.ReleaseId);
                        });
                        if (selfUpdateInstalledReleaseIdSet.ToArray().Any())
                        {
                            ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = selfUpdateInstalledReleaseIdSet.ToArray();
                        }
                        else
                        {
                            // When no ids remain, the configuration value is cleared to null
                            // rather than set to an empty array.
                            ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = null;
                        }

                        _Logger.Info($"The update(s) [{selfUpdateReleaseIds}] will be removed from pending updates list.");
                        // Installed self-updates are then dropped from the pending store and their
                        // stored self-update data is deleted by release id.
                        PersistentPendingInstallUpdate.Remove(installedSelfUpdates);

                        _Logger.Info($"The update(s) [{selfUpdateReleaseIds}] will be removed from selfUpdate Info list.");
                        installedSelfUpdates.ForEach(item =>
                        {
                            SelfUpdateDataOperations.Delete(item.ReleaseId);
                        });
                    }
                    

                    // The three success variants are collapsed to plain Success for self-updates.
                    // Their restart or reboot requirement is therefore not carried into the
                    // returned result codes.
                    var successResult = applyResult.Where(item => item.Code == ExtensibleApplyResultCode.Success || item.Code == ExtensibleApplyResultCode.SuccessRebootRequired || item.Code == ExtensibleApplyResultCode.SuccessAgentRestartRequired).ToList();
                    applyResults.AddRange(successResult.Select(item => (new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.Success, item.UpdateComponent))));

                    // Non-success results keep their original code and component. The results are
                    // rebuilt as new objects instead of the install results being added directly.
                    var otherResult = applyResult.Except(successResult);
                    applyResults.AddRange(otherResult.Select(item => (new ExtensibleUpdateComponentApplyResult(item.Code, item.UpdateComponent))));


                }
                else
                {
                    // With no pending self-update, the installed-id array is cleared. The
                    // self-updates are then stored either by resetting an empty store or by
                    // updating an existing one.
                    ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = null;
                    if (PersistentPendingInstallUpdate.IsEmpty)
                    {
                        PersistentPendingInstallUpdate.Reset(this.ApplicationInfo, selfUpdates, catalogUri);
                    }
                    else
                    {
                        // Save self update(s) only and return
                        PersistentPendingInstallUpdate.Update(selfUpdates, catalogUri);
                    }

                    foreach (var selfUpdate in selfUpdates)
                    {
                        message = $"Pending self-update installation '{selfUpdate.Name}', will get installed in sometime";

                        _Logger.Info(message);

                        _Logger.ActivityNormal(this.ApplicationName, message);

                        // Each saved self-update is reported as NeedsSelfUpdateToAgentInstall
                        // instead of being installed in this run.
                        applyResults.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.NeedsSelfUpdateToAgentInstall, selfUpdate));
                    }
                }
            }
            else
            {
                var selfUpdateMessage = $"Found [0] self-update packages";

                _Logger.Info(selfUpdateMessage);

                _Logger.ActivityNormal(this.ApplicationName, selfUpdateMessage);
            }

            // Plugin updates are installed only when a manager is supplied. The plain, BIOS and
            // pending filters below all exclude packages with a PluginId, so without a manager
            // these packages get no result from those steps.
            if (globalPluginManager != null)
            {
                // plugin based updates need to be separated from native torritix update
                var pluginUpdates = packages.Where(update => update.PluginId.HasValue).ToList();
                if (pluginUpdates.Count > 0)
                {
                    // v1 plugin technology will remain available only for updates under
                    // legacy plugin-based dup updates, all udpates that contain
                    // a plugin based updated will be installed here
                    var pluginApplyResults = InstallPluginUpdates(pluginUpdates, globalPluginManager, cancellationToken);
                    applyResults.AddRange(pluginApplyResults);
                }
            }

            // Plain packages are those with no dependency links, not BIOS and not plugin-based.
            // They are sorted by SortOrder, then by ReleaseId. For example, (1,"B"), (1,"A"),
            // (0,"C") install as C, A, B.
            var installablePackages = packages.Where(update => !update.HasDependency && !update.IsDependency && update.ComponentType != ComponentType.Bios && !update.PluginId.HasValue).ToList();
            if (installablePackages.Count > 0)
            {
                var applyResult = Install(installablePackages.OrderBy(pkg => pkg.SortOrder).ThenBy(pkg => pkg.ReleaseId).ToList(), cancellationToken, isCustomCatalogUsed, isNMinusOneIndexCatalogUsed, false, true);
                applyResults.AddRange(applyResult);
            }

            // Find dependency updates which need to be installed
            var installableDependencies = GetDependencyUpdatesToInstall(packages);

            // Sort dependency updates based on installOrder and install it again
            if (installableDependencies != null && installableDependencies.Count > 0)
            {
                // Dependency packages are grouped by their install-order value and installed one
                // batch per value, from 0 up to the maximum. For example, {X:0, Z:0, Y:2} installs
                // X and Z, skips the empty order 1, then installs Y. A negative order is never
                // reached.
                var maxInstallOrder = installableDependencies.Max(order => order.Value);

                for (int installOrder = 0; installOrder <= maxInstallOrder; installOrder++)
                {
                    var installablePackagesInBatch = installableDependencies.Where(installOrderValue => installOrderValue.Value == installOrder).Select(package => package.Key).ToList();

                    // Install the update with respect to order given by workflow engine
                    if (installablePackagesInBatch.Count > 0)
                    {
                        var applyResult = Install(installablePackagesInBatch.OrderBy(pkg => pkg.SortOrder).ThenBy(pkg => pkg.ReleaseId).ToList(), cancellationToken, isCustomCatalogUsed, isNMinusOneIndexCatalogUsed, false, true);
                        applyResults.AddRange(applyResult);
                    }
                }
            }

            // Find BIOS updates
            var biosPackages = packages.Where(update => update.ComponentType == ComponentType.Bios
            && !update.PluginId.HasValue).ToList();
            // Install BIOS updates
            if (biosPackages.Count > 0)
            {
                // BIOS packages are installed last and without sorting. This is the only install
                // call that passes the BitLocker suspension request through.
                var applyResult = Install(biosPackages, cancellationToken, isCustomCatalogUsed, isNMinusOneIndexCatalogUsed, isBitLockerSuspensionRequested, true);
                applyResults.AddRange(applyResult);
            }
            // This projection is lazy, and the `ToList` below evaluates it over all results so
            // far, including failures and missing-dependency entries.
            var appliedResult = applyResults.Select(result => result.UpdateComponent);

            // A non-plugin package that is still missing from every result is treated as deferred
            // until reboot. This covers dependency-linked packages that
            // `GetDependencyUpdatesToInstall` did not return.
            var pendingActionPackages = packages.Except(appliedResult).Where(update => !update.PluginId.HasValue).ToList();

            // Print pending update log
            foreach (var pendingAction in pendingActionPackages)
            {
                message = $"Pending installation '{pendingAction.Name}', will get installed after reboot'";

                _Logger.Info(message);

                _Logger.ActivityNormal(this.ApplicationName, message);

                applyResults.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.NeedsReboot, pendingAction));
            }

            // Save reboot needed package list -- if empty - do reset else do update)
            if (PersistentPendingInstallUpdate.IsEmpty)
            {
                // Save reboot required package -- Add dowloaded result to reboot needed
                PersistentPendingInstallUpdate.Reset(ApplicationInfo, pendingActionPackages, catalogUri);
            }
            else
            {
                // Save reboot required package -- Add dowloaded result to reboot needed
                PersistentPendingInstallUpdate.Update(pendingActionPackages.ToList(), catalogUri);
            }

            // Each result code is checked through `ApplyResultCodeUnit`, and a single
            // reboot-requiring entry sets the flag for the whole result.
            return new ExtendedUpdatesApplyResult(applyResults, validationScanResults, applyResults.Any(item => new ApplyResultCodeUnit(item.Code).IsRebootRequired));
        }
        #endregion
    }
}
