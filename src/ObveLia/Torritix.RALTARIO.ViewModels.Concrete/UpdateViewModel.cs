/*
 * Runs three long service operations for the update screen: checking for applicable updates,
 * installing the updates the user selected, and advanced driver restore. Each Post* hook starts
 * one worker on the task factory. The worker creates a Progress<OperationProgress>, subscribes a
 * handler that turns status flags into progress, cancellation or failure handling, and runs the
 * client call through an InstanceHandler. For the check and the install, a base-class in-progress
 * flag makes the worker attach to an operation already running in the service instead of starting
 * a second one. Results are mapped into ComponentInfo objects and into shared base-class counters
 * and flags (install counts, restart, BitLocker and BIOS password flags), then reported through
 * CheckForUpdatesFinish, InstallUpdatesFinished or RestoreFinished. Exceptions are sorted into
 * cancellation, access denied, network and generic failure, and each gets its own finish status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using Torritix.Obviria.Update;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.UserSettings.Configuration;
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using Torritix.App.Core.Utilities;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.App.Core.UpdateFilters;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// UpdateViewModel
    /// </summary>
    public sealed class UpdateViewModel : UpdateViewModelBase
    {
        /// <summary>
        /// TorritixCorePackageId
        /// </summary>
        private const string TORRITIX_CORE_MODULE_ID = "107714";
        /// <summary>
        /// Bounds for the configured MaxRetryAttempts. Retries are counted only when the setting is
        /// above the minimum and at most the maximum, so 2 or 3 count retries, while 1 or 4 leave
        /// the retry count at zero.
        /// </summary>
        private const Int32 MIN_RETRY_ATTEMPT = 1;
        private const Int32 MAX_RETRY_ATTEMPT = 3;

        /// <summary>
        /// The override of repair ADR
        /// </summary>
        protected override async void PostDoAdvancedDriverRestore()
        {
            // Hands the restore to a pool task, so the hook returns to its caller at its first
            // await. The restore reports back through its progress handler and RestoreFinished.
            await Task.Factory.StartNew(() => AdvanceDriverRestore());

        }

        /// <summary>
        /// The override of repair IC update
        /// </summary>
        protected async override void PostRestoreCheckICUpdate()
        {
            // Queues RestoreScanSystem on a background task, so the hook does not block its
            // caller.
            await Task.Factory.StartNew(() => Task.Factory.StartNew(() => RestoreScanSystem()));
        }

        /// <summary>
        ///The override of repair restore scan system
        /// </summary>
        protected async override void PostRestoreScanSystem()
        {
            // Continues the restore flow after a scan and tells RestorePostScan that a scan was
            // performed.
            await Task.Factory.StartNew(() => RestorePostScan(scanPerformed: true));
        }

        /// <summary>
        /// The override of repair post action failures
        /// </summary>
        protected override async void PostActionFailures()
        {
            // Ends the restore flow with the FAILED status, off the caller's thread.
            await Task.Factory.StartNew(() => RestoreFinished(FinishStatus.FAILED));
        }

        /// <summary>
        /// The override of doretry of restore download
        /// </summary>
        protected override async void PostDoRetryRestoreDownload()
        {
            // Runs the driver cab download again, with isRetry set so the download step knows this
            // is a repeat attempt.
            await Task.Factory.StartNew(() => RestoreDownloadDriverCab(isRetry: true));
        }

        /// <summary>
        /// The override of repair OS not found
        /// </summary>
        protected override async void PostOsNotFound()
        {
            // Ends the restore flow with the OS_NOT_FOUND status.
            await Task.Factory.StartNew(() => RestoreFinished(FinishStatus.OS_NOT_FOUND));
        }

        /// <summary>
        /// The override of CheckForUpdates start
        /// </summary>
        protected override async void PostCheckForUpdatesStart()
        {
            // Starts the update check in the background. GetApplicableUpdates catches its own
            // errors and reports through CheckForUpdatesFinish.
            await Task.Factory.StartNew(()=>GetApplicableUpdates());
        }

        /// <summary>
        /// The implement of CheckForUpdates found complete
        /// </summary>
        protected override async void PostMainDetermineUpdates_Complete()
        {
            // Reports the check as successful once the base class signals that update
            // determination is complete.
            await Task.Factory.StartNew(() => CheckForUpdatesFinish(FinishStatus.SUCCESS));
        }

        /// <summary>
        /// The implement of download and install
        /// </summary>
        protected override async void PostDoDownloadAndInstall()
        {
            // Starts installing the updates the user selected. Errors are handled inside
            // ApplyApplicableUpdates.
            await Task.Factory.StartNew(() => ApplyApplicableUpdates());
        }

        /// <summary>
        /// Supplies the filter that is sent with each new scan request in GetApplicableUpdates. It
        /// is not used when the worker attaches to a scan that is already running.
        /// </summary>
        public override Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria()
        {
            return UpdateFilters.GetFilterExpression();
        }

        /// <summary>
        /// The implementation of GetApplicableUpdates
        /// </summary>
        private async Task GetApplicableUpdates()
        {
            // The progress handler closure shares this local. It is set once cancellation has
            // finished, so a non-success return code afterwards does not also produce a FAILED
            // finish.
            bool cancelOperationCompleted = false;
            // Cleared before the scan starts, so the determine-completed state from an earlier run
            // does not carry over.
            _isDetermineUpdateCompleted = false;
            // The token is passed only to a new scan. Attaching to a running scan uses
            // CancellationToken.None instead.
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                // Progress<T> captures the current synchronization context when it is constructed.
                // Here it is built inside a task-factory worker, where none is normally set, so
                // the handler runs on pool threads.
                Progress<OperationProgress> progress = new Progress<OperationProgress>();
                try
                {
                    // Branch order decides the outcome. Normal progress comes first, then
                    // cancellation requested but not yet done, then cancellation completed, then
                    // fault. For example, a status with only IsFaulted set skips the first three
                    // branches.
                    progress.ProgressChanged += (sender, status) =>
                    {
                        if (!status.IsCancellationRequested && !status.IsFaulted)
                        {
                            UpdateProgress(status, true);
                        }
                        else if (status.IsCancellationRequested && !status.IsCanceled)
                        {
                            // The user asked to cancel and the service has not confirmed it yet,
                            // so the view model's cancel flow is started.
                            DoCancelMaintenanceOperation();
                        }
                        else if (status.IsCanceled)
                        {
                            // Marks the cancellation as finished, so the failure branch after the
                            // scan call stays silent.
                            cancelOperationCompleted = true;
                            CancelMaintenanceOperation_Callback();
                        }
                        else if (status.IsFaulted)
                        {
                            // On a fault the list is cleared, so no stale updates stay on screen,
                            // and then FAILED is reported.
                            Activity = ActivityState.NONE;
                            AvailableUpdates = new List<UpdateComponentViewModel>();
                            CheckForUpdatesFinish(FinishStatus.FAILED);
                        }
                    };
                    // Assigned inside the client-task lambda once the service call returns.
                    ExtendedApplicableUpdatesData data = null;
                    InstanceHandler instanceHandler = new InstanceHandler(App.ApplicationInfo);
                    // The base-class flag shows a scan already running in the service, so the
                    // worker only monitors that scan's progress and result.
                    if (_isGetApplicableUpdatesOperationInProgress)
                    {
                        // Attach to the scan that is already running in the service
                        await instanceHandler.ExecuteClientTask(T => data = T.MonitorCurrentOperationProgressAsync<ExtendedApplicableUpdatesData>(progress, CancellationToken.None).Result, wrapException: false);
                    }
                    else
                    {
                        // A new scan gets the token, the progress sink and the filter. Blocking on
                        // .Result inside the lambda means faults can arrive wrapped in an
                        // AggregateException, which the catch blocks below unwrap.
                        await instanceHandler.ExecuteClientTask(T => data = T.GetApplicableUpdatesDataAsync(tokenSource.Token, progress, GetFilterCriteria()).Result, wrapException: true);
                    }
                    // The results are logged before the return code is checked, so failed scans
                    // are recorded too.
                    ScanUtil.LogExtendedScanResults(data);
                    // The scan counts as a success on COMPLETED, or on
                    // NO_APPLICABLE_UPDATES_FOR_ASSESSED_FILTER when the filter mode is ALL. The
                    // same no-updates code under any other mode takes the failure path.
                    if (data.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.COMPLETED ||
                        (data.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.NO_APPLICABLE_UPDATES_FOR_ASSESSED_FILTER &&
                            Settings.UpdateFilter.FilterApplicableMode == FilterApplicableModes.ALL))
                    {
                        // UpdatesFromService keeps the raw package list. GetSelectedUpdates later
                        // looks up the user's selection in it by identifier.
                        UpdatesFromService = ((ApplicableUpdatesData)data).PdkUpdates;
                        // The packages are mapped to ComponentInfo before the base class receives
                        // them as the determined updates.
                        DetermineUpdates_Complete(MapComponentInfoList(UpdatesFromService));
                        App.Current.ViewModelLocator.SideBarViewModel.Refresh();
                    }
                    else
                    {
                        // A non-success code is reported as FAILED together with the scan data,
                        // unless the progress handler already finished a cancellation.
                        if (!cancelOperationCompleted)
                        {
                            CheckForUpdatesFinish(FinishStatus.FAILED, data);
                        }
                    }
                }
                catch (UpdateOperationCancellationException)
                {
                    // A direct cancellation runs the cancel flow, clears _cancelInProgress and
                    // then calls the cancel callback, in that order.
                    _logger.Warn("Operation Canceled");
                    cancelOperationCompleted = true;
                    DoCancelMaintenanceOperation();
                    _cancelInProgress = false;
                    CancelMaintenanceOperation_Callback();
                }
                catch (AggregateException ex)
                {
                    // The same cancellation handling is applied when the exception arrives wrapped
                    // by the blocking .Result call.
                    if (ex.InnerException is UpdateOperationCancellationException)
                    {
                        _logger.Warn("Operation Canceled");
                        cancelOperationCompleted = true;
                        DoCancelMaintenanceOperation();
                        _cancelInProgress = false;
                        CancelMaintenanceOperation_Callback();
                    }
                    else if (ExceptionUtility.CheckExceptionType<Asimov.FrameworkCore.AccessDeniedException>(ex, out _))
                    {
                        // Access denied is first handled like a cancellation, and then also
                        // reported with the ACCESSOR_DENIED finish status.
                        _logger.Warn("Operation Canceled due to insufficient authorization");
                        cancelOperationCompleted = true;
                        DoCancelMaintenanceOperation();
                        _cancelInProgress = false;
                        CancelMaintenanceOperation_Callback();
                        CheckForUpdatesFinish(FinishStatus.ACCESSOR_DENIED);
                    }
                    else
                    {
                        // Any other wrapped error goes to the generic failure handler.
                        OnDeterminingUpdateFailed(ex);
                    }
                }
                catch (Exception ex)
                {
                    // Any unwrapped error that is not a cancellation also ends in the generic
                    // failure handler.
                    OnDeterminingUpdateFailed(ex);
                }
            }
        }

        /// <summary>
        /// Clears the in-progress flag and the update list, then chooses the finish status. A
        /// recognized remote download error gives NETWORK_NOT_AVAILABLE; anything else raises an
        /// application error alert and gives FAILED.
        /// </summary>
        private void OnDeterminingUpdateFailed(Exception exception)
        {
            _logger.Error("Error Occurred.", exception);
            _isUpdateOperationInProgress = false;
            AvailableUpdates = new List<UpdateComponentViewModel>();

            // Both conditions must hold: an exception with no inner exception always takes the
            // generic path, even if it comes from a download.
            if ((Exception)exception.InnerException != null && RemoteDownloadException.IsRemoteDownloadException(exception, out _))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");
                CheckForUpdatesFinish(FinishStatus.NETWORK_NOT_AVAILABLE);
            }
            else
            {
                // The generic path shows an app-wide error alert before the check is finished as
                // FAILED.
                App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.GENERIC, alert: true);
                CheckForUpdatesFinish(FinishStatus.FAILED);
            }
        }
        /// <summary>
        /// Implementation for ApplyApplicableUpdates
        /// </summary>
        private async Task ApplyApplicableUpdates()
        {
            // Receives the total size through the out parameter of GetSelectedUpdates.
            long totalSelectedUpdateFileSize = 0;
            // Set by the progress handler when a cancellation takes effect. After the results are
            // counted it sends the finish through the cancel callback instead of SUCCESS.
            bool cancelOperationCompleted = false;

            // Disable the option of 'Automatically restart at specific time at the end of update'
            LockAutoRestartOption = true;

            // Every failure below, including a null result from the service, ends in one of the
            // catch blocks.
            try
            {
                // Builds the install list from the user's selection by matching it against
                // UpdatesFromService.
                List<TorritixUpdatePackageInfo> updatesToInstall = GetSelectedUpdates(out totalSelectedUpdateFileSize);
                using (CancellationTokenSource tokenSource = new CancellationTokenSource())
                {
                    Progress<OperationProgress> progress = new Progress<OperationProgress>();
                    // Install progress uses a fixed 0 to 100 range, with the spinner text hidden.
                    ProgressMinimum = 0;
                    ProgressMaximum = 100;
                    ProgressTextSpinnerIsVisible = false;
                    // The counters are reset for each run. The result loop below increments them
                    // and the finish step reads them.
                    _numberOfInstallSuccessful = 0;
                    _numberOfInstallFailed = 0;
                    _numberOfInstallUpdates = updatesToInstall.Count;

                    // The same flag order as the scan handler, plus one extra branch for
                    // cancellation during the install or execute stage.
                    progress.ProgressChanged += (sender, status) =>
                    {
                        // Normal progress updates the screen.
                        if (!status.IsCancellationRequested && !status.IsFaulted)
                        {
                            UpdateProgress(status, true);
                        }
                        else if (status.IsCancellationRequested && !status.IsCanceled && (status.Stage == Asimov.Update.ProgressStage.Install || status.Stage == Asimov.Update.ProgressStage.Execute))
                        {
                            // A cancel request during install or execute cannot stop the item
                            // already running, so the item position is logged to work out what can
                            // still be canceled.
                            int totalItem = status.TotalItem;
                            int currentItem = status.CurrentItem;
                            _logger.Info($"Total Item is {totalItem}");
                            _logger.Info($"Current Item is {currentItem}");

                            // Once the warning is shown, later cancel requests return at once, so
                            // the message and the flag are set only once.
                            if (IsShowCancelWarning)
                            {
                                return;
                            }

                            _logger.Info("Applying canceled");
                            
                            // When the current item is the last one, for example item 3 of 3,
                            // nothing remains to cancel. Only the single-install warning is shown,
                            // and the cancellation is not marked.
                            if (currentItem >= totalItem)
                            {
                                WarningMessage = App.LoadResource<string>("localCancelSingleInstallWarningInfo");
                                _logger.Info("The current operation can no longer be canceled.");
                                return;
                            }

                            // Otherwise the cancellation is marked, so the finish after the
                            // results goes through the cancel callback.
                            cancelOperationCompleted = true;
                            IsShowCancelWarning = true;

                            // Example: with TotalItem 5 and CurrentItem 2, the warning says 3
                            // remaining updates.
                            int remainingItems = totalItem - currentItem;
                            WarningMessage = string.Format(App.LoadResource<string>("localCancelInstallWarningInfo"), remainingItems);

                            _logger.Info($"The current operation can no longer be canceled. Installation of the remaining {remainingItems} updates will be canceled");
                            
                        }
                        else if (status.IsCancellationRequested && !status.IsCanceled)
                        {
                            // A cancel request in any other stage starts the cancel flow right
                            // away.
                            DoCancelMaintenanceOperation();
                            cancelOperationCompleted = true;
                        }
                        else if (status.IsCanceled)
                        {
                            // The service confirmed the cancellation, so the cancel callback runs.
                            cancelOperationCompleted = true;
                            CancelMaintenanceOperation_Callback();
                        }
                        else if (status.IsFaulted)
                        {
                            // A fault ends the install with the FAILED status.
                            InstallUpdatesFinished(FinishStatus.FAILED);
                        }
                    };

                    // Stays null if the service returns no result. That case is turned into an
                    // exception further down.
                    ExtendedUpdatesApplyResult applyUpdates = null;
                    InstanceHandler instanceHandler = new InstanceHandler(App.ApplicationInfo);
                    // An apply operation is already running in the service, so the worker attaches
                    // to it instead of submitting the selection again.
                    if (_isApplyUpdatesOperationInProgress)
                    {
                        // Attach to the update operation that is already running in the service
                        await instanceHandler.ExecuteClientTask(T => applyUpdates = T.MonitorCurrentOperationProgressAsync<ExtendedUpdatesApplyResult>(progress, CancellationToken.None).Result, wrapException: false);
                    }
                    else
                    {
                        // A new apply sends the selected packages, the token, the AutoRestart
                        // choice and the progress sink.
                        await instanceHandler.ExecuteClientTask(T => applyUpdates = T.ApplyUpdatesAsync(updatesToInstall, tokenSource.Token, AutoRestart, progress).Result, wrapException: true);
                    }

                    if (applyUpdates != null)
                    {
                        List<TorritixUpdatePackageInfo> successfulUpdateComponent = new List<TorritixUpdatePackageInfo>();
                        List<TorritixUpdatePackageInfo> failedUpdateComponent = new List<TorritixUpdatePackageInfo>();
                        // Each failed component is recorded with a DOWNLOAD_QUEUED status, next to
                        // the list of failed components.
                        Dictionary<ComponentInfo, DownloadStatus> faildDict = new Dictionary<ComponentInfo, DownloadStatus>();
                        // Each result is sorted: SUCCESS, success that needs a restart, failure
                        // codes as judged by ApplyResultCodeUnit, or soft dependency failure. A
                        // code that matches none of these is not counted.
                        applyUpdates.UpdateComponentApplyResultList.ForEach(updateResult =>
                        {
                            if (updateResult.Code == ExtensibleApplyResultCode.SUCCESS)
                            {
                                _numberOfInstallSuccessful += 1;
                                // Add successfully updated component to list
                                successfulUpdateComponent.Add(updateResult.UpdateComponent);
                            }
                            else if (updateResult.Code == ExtensibleApplyResultCode.SUCCESS_IN_PRE_OS)
                            {
                                // The install finishes before the OS starts, so it counts as a
                                // success but needs a restart.
                                _isRestartRequired = true;
                                _numberOfInstallSuccessful += 1;
                                // Add successfully updated component to list
                                successfulUpdateComponent.Add(updateResult.UpdateComponent);

                                // Overwritten for each such item, so the last pre-OS success
                                // decides the flag.
                                _isBitLockerResumptionNeedRestart = updateResult.UpdateComponent.IsBitLockerSuspended;
                            }
                            else if (new ApplyResultCodeUnit(updateResult.Code).IsFailed)
                            {
                                // Counted as failed. The BIOS checks below then set at most one
                                // extra flag, taking the first check that matches.
                                _numberOfInstallFailed += 1;
                                // Add failed updated component to list
                                failedUpdateComponent.Add(updateResult.UpdateComponent);

                                // Add to failed dictionary
                                faildDict.Add(MapComponentInfo(updateResult.UpdateComponent), new DownloadStatus(DownloadStatusValue.DOWNLOAD_QUEUED, String.Empty));

                                // The reboot check comes first. Only when it does not apply are
                                // the incorrect password and missing password cases tested.
                                if (DoesFailedBiosUpdateRequireAReboot(updateResult))
                                {
                                    _isRestartRequired = true;
                                    _isBitLockerResumptionNeedRestart = updateResult.UpdateComponent.IsBitLockerSuspended;
                                }
                                else if (IsIncorrectPasswordFailedBiosUpdate(updateResult))
                                {
                                    _isIncorrectBIOSPassword = true;
                                }
                                else if (updateResult.Code == ExtensibleApplyResultCode.MISSING_REQUIRED_PASSWORD)
                                {
                                    _missingBIOSPassword = true;
                                }
                            }
                            else if (updateResult.Code == ExtensibleApplyResultCode.ERR_SOFT_DEPENDENCY_FAILURE)
                            {
                                // Reached only when ApplyResultCodeUnit does not class the code as
                                // failed. The item is not counted; it only flags a pending
                                // self-update.
                                _hasPendingSelfUpdate = true;
                            }
                        });
                        // The side bar is refreshed only when at least one update was installed.
                        if (_numberOfInstallSuccessful >= 1)
                        {
                            App.Current.ViewModelLocator.SideBarViewModel.Refresh();
                        }

                        // Binds the ServiceCfg configuration type to registry storage under HKLM,
                        // read through a FirstReadLastWriteSelector.
                        ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(new RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service")));

                        ConfigValue<int> maxRetry = Settings.General.MaxRetryAttempts;
                        // Reset first, so the count stays zero when the retry setting is out of
                        // range.
                        _numberOfReAttemptUpdates = 0;
                        List<TorritixUpdatePackageInfo> failedUpdatesOnly = new List<TorritixUpdatePackageInfo>();
                        // Only failed packages without dependencies are considered for a retry.
                        foreach (var updateItem in failedUpdateComponent)
                        {
                            if (!updateItem.HasDependency)
                            {
                                failedUpdatesOnly.Add(updateItem);
                            }
                        }

                        // Example: with MaxRetryAttempts 3, the test 3 > 1 and 3 <= 3 passes and
                        // retries are counted; with 1, the first test fails.
                        if (maxRetry > MIN_RETRY_ATTEMPT && maxRetry <= MAX_RETRY_ATTEMPT)
                        {
                            // The count of failed packages that IgnoreList still allows to be
                            // retried.
                            _numberOfReAttemptUpdates = IgnoreList.GetUpdatesApplicableForRetry(failedUpdatesOnly, true).Count();
                        }

                        // The results above are counted even when the run was canceled. The finish
                        // then goes through the cancel callback, and the success report is
                        // skipped.
                        if (cancelOperationCompleted)
                        {
                            CancelMaintenanceOperation_Callback();
                            return;
                        }

                        // Reported as SUCCESS even when some items failed. The counters and flags
                        // set above carry that detail, together with the validation scan result.
                        InstallUpdatesFinished(FinishStatus.SUCCESS, applyUpdates.ValidationScanResult);
                    }
                    else
                    {
                        // A null result without a cancellation is thrown. The general catch below
                        // sends it through OnApplyUpdatesFailed, which reports FAILED.
                        if (!cancelOperationCompleted)
                        {
                            throw new Exception("Updates Apply result is returning null from service");
                        }
                    }
                }
            }
            catch (UpdateOperationCancellationException)
            {
                // Besides the cancel steps, this path also unlocks the auto-restart option that
                // was locked at the start.
                _logger.Warn("Operation Canceled");
                cancelOperationCompleted = true;
                DoCancelMaintenanceOperation();
                _cancelInProgress = false;
                CancelMaintenanceOperation_Callback();
                LockAutoRestartOption = false;
            }
            catch (AggregateException ex)
            {
                // Handles a cancellation that was wrapped by the blocking .Result call.
                if (ex.InnerException is UpdateOperationCancellationException)
                {
                    _logger.Warn("Operation Canceled");
                    cancelOperationCompleted = true;
                    DoCancelMaintenanceOperation();
                    _cancelInProgress = false;
                    CancelMaintenanceOperation_Callback();
                    LockAutoRestartOption = false;
                }
                else if (ExceptionUtility.CheckExceptionType<Asimov.FrameworkCore.AccessDeniedException>(ex, out _))
                {
                    // Runs the cancel steps, then OnApplyUpdatesFailed. That method detects access
                    // denied again and finishes with ACCESSOR_DENIED.
                    _logger.Warn("Operation Canceled due to insufficient authorization");
                    cancelOperationCompleted = true;
                    DoCancelMaintenanceOperation();
                    _cancelInProgress = false;
                    CancelMaintenanceOperation_Callback();
                    LockAutoRestartOption = false;
                    OnApplyUpdatesFailed(ex);
                }
                else
                    OnApplyUpdatesFailed(ex);
            }
            catch (Exception ex)
            {
                // Also catches the exception thrown above for a null apply result.
                OnApplyUpdatesFailed(ex);
            }
        }

        /// <summary>
        /// Chooses the install finish status in this order: network error, then access denied, then
        /// FAILED.
        /// </summary>
        private void OnApplyUpdatesFailed(Exception exception)
        {
            _logger.Error("Error Occurred.", exception);

            // A download error counts as a network problem only when the exception has an inner
            // exception.
            if ((Exception)exception.InnerException != null && RemoteDownloadException.IsRemoteDownloadException(exception, out _))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");
                InstallUpdatesFinished(FinishStatus.NETWORK_NOT_AVAILABLE);
            }
            else if (ExceptionUtility.CheckExceptionType<Asimov.FrameworkCore.AccessDeniedException>(exception, out _))
            {
                _logger.Warn("Operation Canceled due to insufficient authorization");
                InstallUpdatesFinished(FinishStatus.ACCESSOR_DENIED);
            }
            else
            {
                InstallUpdatesFinished(FinishStatus.FAILED);
            }
        }

        /// <summary>
        /// Returns true if the update is BIOS and BitLocker was automatically suspended by the client,
        /// but not subsequently resumed. This is an indication that it needs to reboot system for such situations.
        /// </summary>
        /// <param name="updateResult">Result of applying each update</param>
        /// <returns>Return boolean indictating if this BIOS package needs to reboot the system</returns>
        private bool DoesFailedBiosUpdateRequireAReboot(ExtensibleUpdateComponentApplyResult updateResult)
        {
            // All four conditions must hold. The BitLocker resume state is queried at the moment
            // of the check.
            if (updateResult.UpdateComponent.ComponentType == ComponentType.Bios
                && updateResult.UpdateComponent.IsBitLockerSuspended
                && IsAutomaticallySuspendBitLockerEnabled
                && !BitLocker.IsBitLockerResumed())
            {
                _logger.Info($"Failed BIOS update '{updateResult.UpdateComponent.Name}' requires a reboot because BitLocker was automatically suspended prior to attempt to execute the BIOS update.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Helper method to check whether failed BIOS update has an incorrect BIOS password when this step is needed to perform the actual BIOS installation
        /// </summary>
        /// <param name="updateResult">Struct containing the update instance and respective apply result code</param>
        /// <returns> True if the failure was as a result of the passphrase not being set correctly. False otherwise. </returns>
        private bool IsIncorrectPasswordFailedBiosUpdate(ExtensibleUpdateComponentApplyResult updateResult)
        {
            // Both a BIOS component and the password-incorrect code are needed. A password error
            // on any other component type returns false.
            if (updateResult.UpdateComponent.ComponentType == ComponentType.Bios
                && updateResult.Code == ExtensibleApplyResultCode.ERR_BIOS_PASSWORD_INCORRECT)
            {
                _logger.Info($"BIOS Update '{updateResult.UpdateComponent.Name}' failed due to incorrect BIOS password.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the list of package files that selected by the end user to perform the maintenance operation
        /// </summary>
        /// <returns>Update list</returns>
        private List<TorritixUpdatePackageInfo> GetSelectedUpdates(out long totalFileSize)
        {
            // Each entry from AvailableUpdates is paired with its package from UpdatesFromService,
            // and the file sizes are summed along the way.
            List<TorritixUpdatePackageInfo> selectedUpdates = new List<TorritixUpdatePackageInfo>();
            long selectedFileSize = 0;
            // Converts AvailableUpdates to a ComponentInfo list, with the flag set to true.
            List<ComponentInfo> availableUpdateList = AvailableUpdates.ToComponentInfo(true);

            // Matching compares the component's identifier string with the package identifier's
            // ToString(). MapComponentInfo builds the identifier with the same conversion, so the
            // two sides line up.
            availableUpdateList.ForEach(update => { selectedUpdates.Add(UpdatesFromService.Find(serviceUpdate => update.SoftwareComponent.Identifier == serviceUpdate.Identifier.ToString())); });
            // Example: packages of 10 MB and 5 MB give a total of 15 MB.
            selectedUpdates.ForEach(update => { selectedFileSize += update.FileSize; });
            totalFileSize = selectedFileSize;
            return selectedUpdates;
        }

        /// <summary>
        /// Implementation for MapComponentInfoList
        /// </summary>
        /// <param name="listUpdateComponent">UpdateComponentInfo List </param>
        /// <returns>ComponentInfo List</returns>
        public override List<ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> listUpdateComponent)
        {
            // If mapping fails partway, the error is logged and the items mapped so far are
            // returned. For example, an exception on the third item returns a list of two.
            List<ComponentInfo> lstComponentInfo = new List<ComponentInfo>();
            try
            {
                foreach (TorritixUpdatePackageInfo updateComponent in listUpdateComponent)
                {
                    lstComponentInfo.Add(MapComponentInfo(updateComponent: updateComponent));
                }
                return lstComponentInfo;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                return lstComponentInfo;
            }
        }

        /// <summary>
        /// Implementation for MapComponentInfo
        /// </summary>
        /// <param name="updateComponent">UpdateComponentInfo Interface </param>
        /// <returns>ComponentInfo </returns>
        private ComponentInfo MapComponentInfo(TorritixUpdatePackageInfo updateComponent)
        {
            // The identifier becomes a string. Criticality is stored with its enum name as Display
            // and its integer, as a string, as Value. Type and category use their Name and Value.
            ComponentInfo info = new ComponentInfo(component: new SoftwareComponent
            {
                Identifier = updateComponent.Identifier.ToString(),
                ReleaseID = updateComponent.ReleaseId,
                Name = new DisplayString() { Display = updateComponent.Name },
                VendorVersion = updateComponent.VendorVersion,
                TorritixVersion = updateComponent.TorritixVersion,
                ReleaseDate = updateComponent.ReleaseDate,
                Criticality = new ComponentValue() { Display = updateComponent.Criticality.ToString(), Value = ((int)updateComponent.Criticality).ToString() },
                ComponentType = new ComponentValue() { Display = updateComponent.ComponentType.Name, Value = (string)updateComponent.ComponentType.Value },
                Category = new ComponentValue() { Display = updateComponent.Category.Name, Value = (string)updateComponent.Category.Value },
                FilePath = updateComponent.File,
                Size = Convert.ToInt64(updateComponent.FileSize),
                Description = new DisplayString() { Display = updateComponent.Description }
            });
            // When Dependencies is null, the ?. operator leaves both RequiredBy and Requires null.
            info.Dependency = new DependencyTreeNode { RequiredBy = updateComponent.Dependencies?.RequiredBy, Requires = updateComponent.Dependencies?.Requires };
            info.IsDockUpdate = updateComponent.IsDockUpdate;
            info.RequiresRebootToContinue = updateComponent.IsRebootRequiredToContinue;
            info.IsInventoryComponent = updateComponent.IsInventoryComponent;
            // A package is marked as a self-update when its SharedModules contain the core module
            // ID. A null SharedModules gives null, and null == true is false.
            info.IsSelfUpdatePackage = updateComponent.SharedModules?.Contains(TORRITIX_CORE_MODULE_ID) == true;
            return info;
        }


        /// <summary>
        /// Implementation for AdvanceDriverRestore
        /// </summary>
        private async Task AdvanceDriverRestore()
        {
            // The in-progress flag is set here and cleared in the finally block, whatever the
            // outcome.
            IsUpdateOperationInProgress = true;
            // Passed by ref into ChangeADRVisualState, which sets it when the service reports the
            // cancellation. It is then read once the restore call has returned.
            bool cancelOperationCompleted = false;
            // Cleared so that a determination state from an earlier run does not carry over into
            // the restore.
            _isDetermineUpdateCompleted = false;

            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                DriverRestoreApplyResult driverRestoreResult = null;
                Progress<OperationProgress> progress = new Progress<OperationProgress>();
                try
                {
                    // Disable the option of 'Automatically restart at specific time at the end of update'
                    LockAutoRestartOption = true;
                    IsUpdateOperationInProgress = true;
                    // Every progress report goes to ChangeADRVisualState, which owns the
                    // stage-to-screen mapping.
                    progress.ProgressChanged += (sender, status) =>
                    {
                        ChangeADRVisualState(status, ref cancelOperationCompleted);
                    };

                    // Sends the token, the progress sink and the AutoRestart choice. The blocking
                    // .Result can surface faults as AggregateException.
                    await new InstanceHandler(App.ApplicationInfo).ExecuteClientTask(T => driverRestoreResult = T.ApplyDriverRestoreAsync(tokenSource.Token, progress, AutoRestart).Result, wrapException: true);
                    // Reads the flag after the call has returned, so a cancellation reported
                    // during the run turns the outcome into USER_CANCELLED.
                    ProcessAdvanceDriverRestoreResult(driverRestoreResult, cancelOperationCompleted);
                }
                catch (UpdateOperationCancellationException)
                {
                    // A cancellation exception only runs the restore cancel flow and does not call
                    // RestoreFinished here.
                    _logger.Warn("Operation Canceled");
                    cancelOperationCompleted = true;
                    DoCancelRestoreOperation();
                }
                catch (AggregateException ex)
                {
                    if (ex.InnerException is UpdateOperationCancellationException)
                    {
                        _logger.Warn("Operation Canceled");
                        cancelOperationCompleted = true;
                        DoCancelRestoreOperation();
                    }
                    else if (ExceptionUtility.CheckExceptionType<Asimov.FrameworkCore.AccessDeniedException>(ex, out _))
                    {
                        // Access denied is logged as a warning and then passed to the failure
                        // handler, which reports ACCESSOR_DENIED.
                        _logger.Warn("Operation Canceled due to insufficient authorization");
                        OnAdvanceDriverRestoreFailed(ex);
                    }
                    else
                        OnAdvanceDriverRestoreFailed(ex);
                }
                catch (Exception ex)
                {
                    OnAdvanceDriverRestoreFailed(ex);
                }
                finally
                {
                     // Runs for every outcome, so the screen never stays marked as busy.
                     IsUpdateOperationInProgress =false;
                }
            }
        }

        /// <summary>
        /// Chooses the restore finish status with the same order as the install path: network
        /// error, then access denied, then FAILED.
        /// </summary>
        private void OnAdvanceDriverRestoreFailed(Exception exception)
        {
            _logger.Error("Error Occurred.", exception);

            if ((Exception)exception.InnerException != null && RemoteDownloadException.IsRemoteDownloadException(exception, out _))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");
                RestoreFinished(FinishStatus.NETWORK_NOT_AVAILABLE);
            }
            else if (ExceptionUtility.CheckExceptionType<Asimov.FrameworkCore.AccessDeniedException>(exception, out _))
            {
                _logger.Error("Not enough privileges for ADR operation with current config");
                RestoreFinished(FinishStatus.ACCESSOR_DENIED);
            }
            else
            {
                RestoreFinished(FinishStatus.FAILED);
            }
        }

        /// <summary>
        /// Overwrites the ref arguments only when the settings call for it, and otherwise leaves
        /// the caller's values as they were. Any exception is logged and swallowed, keeping
        /// whatever was assigned before it.
        /// </summary>
        private void GetProxyAndADRSettings(ref ProxyInfo proxyCredential, ref Uri catalogLocation)
        {
            try
            {
                // A custom proxy is built only when the default proxy is off and both the server
                // and the port are set.
                if (Settings.General.CustomProxySettings.UseDefaultProxy == false)
                {
                    string proxyServer = Settings.General.CustomProxySettings.Server;
                    int? proxyPort = Settings.General.CustomProxySettings.Port;
                    if (!string.IsNullOrEmpty(proxyServer) && proxyPort.HasValue)
                    {
                        proxyCredential = new ProxyInfo
                        {
                            Address = new Uri($"{proxyServer}:{proxyPort}/")
                        };
                        //application credential if proxy server is not null/empty and if authentication is enabled
                        string username = Settings.General.CustomProxySettings.ProxyAuthentication.UserName;
                        string encryptedCred = Settings.General.CustomProxySettings.ProxyAuthentication.Credential;
                        // Credentials are copied only when authentication is on and both the user
                        // name and the encrypted credential are non-empty.
                        if ((bool)Settings.General.CustomProxySettings.UseAuthentication &&
                            !string.IsNullOrEmpty(username) &&
                            !string.IsNullOrEmpty(encryptedCred))
                        {
                            proxyCredential.Credential.UserName = username;
                            proxyCredential.Credential.EncryptedCredential = encryptedCred;
                        }
                    }
                }
                // The catalog location changes only when the cab source is not the default and
                // CabPath is non-empty.
                if (!(bool)Settings.AdvancedDriverRestore.IsCabSourceTorritix)
                {
                    string customADRLocation = Settings.AdvancedDriverRestore.CabPath;
                    if (!string.IsNullOrEmpty(customADRLocation))
                    {
                        catalogLocation = new Uri(customADRLocation);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        /// <summary>
        /// StageCompletion is treated as a fraction and scaled to the 0 to 100 bar. For example,
        /// 0.42 shows as 42, and 0 shows an indeterminate bar.
        /// </summary>
        private void ChangeADRVisualState(OperationProgress status, ref bool cancelOperationCompleted)
        {
            float readyToProgress = status.StageCompletion;

            if (!status.IsCancellationRequested && !status.IsFaulted)
            {
                switch (status.Stage)
                {
                    // Image ingest has no measurable progress, so it is shown as an indeterminate
                    // live update phase.
                    case Asimov.Update.ProgressStage.IMAGE_INGEST:
                        ProgressText = App.LoadResource<string>("localLiveUpdate");
                        ProgressIsIndeterminate = true;
                        Activity = ActivityState.DETERMINING_UPDATES;
                        State = GUIUpdateProcessState.RESTORE_DRIVER;
                        break;
                    case Asimov.Update.ProgressStage.SCANNING:
                        // Scanning at 0 completion stays indeterminate until the first real
                        // fraction arrives.
                        if (readyToProgress == 0)
                        {
                            ProgressIsIndeterminate = true;
                            ProgressValue = 0;
                        }
                        else
                        {
                            ProgressIsIndeterminate = false;
                            ProgressValue = readyToProgress * 100;
                        }
                        ProgressMinimum = 0;
                        ProgressMaximum = 100;
                        ProgressText = App.LoadResource<string>("localScanningSystem");
                        Activity = ActivityState.DETECTING_SYSTEM_CONFIGURATION;
                        State = GUIUpdateProcessState.DETECT_CONFIG;
                        break;
                    case Asimov.Update.ProgressStage.DOWNLOADING:
                        ProgressMinimum = 0;
                        ProgressMaximum = 100;
                        // The install count is fixed at 1 during download. The real total is set
                        // later in the installing stage.
                        _numberOfInstallUpdates = 1;
                        if (readyToProgress == 0)
                        {
                            ProgressValue = 0;
                            ProgressIsIndeterminate = true;
                            _numberOfInstallProgress = 1;
                            ProgressText = App.LoadResource<string>("localStartingDownload");
                        }
                        else
                        {
                            ProgressIsIndeterminate = false;
                            ProgressValue = readyToProgress * 100;
                            _numberOfInstallProgress = status.CurrentItem;
                            // The item and byte counts are passed on to the base download progress
                            // handler, which updates the download details.
                            RestoreDownloadDriverCab_Progress(new DownloadProgress(status.CurrentItem, status.TotalItem, status.BytesDownloaded, status.TotalBytesToDownload));
                        }
                        Activity = ActivityState.DOWNLOADING;
                        State = GUIUpdateProcessState.DOWNLOAD;
                        break;
                    // The start of apply is shown as validation, with no progress text.
                    case Asimov.Update.ProgressStage.APPLY_UPDATES_START_UPDATE:
                        ProgressIsIndeterminate = true;
                        Activity = ActivityState.VALIDATING_UPDATES;
                        ProgressText = string.Empty;
                        State = GUIUpdateProcessState.INSTALL;
                        break;
                    case Asimov.Update.ProgressStage.APPLY_UPDATES_ANALYZING:
                        ProgressIsIndeterminate = true;
                        ProgressText = string.Empty;
                        ProgressText = string.Empty;
                        Activity = ActivityState.ANALYZING;
                        State = GUIUpdateProcessState.INSTALLER;
                        break;
                    // Installing at 0 completion shows the preparing text. After that, the item
                    // position and the item name are shown.
                    case Asimov.Update.ProgressStage.INSTALLING:
                        Activity = ActivityState.INSTALLING;
                        ProgressMinimum = 0;
                        State = GUIUpdateProcessState.INSTALLING;
                        ProgressMaximum = 100;
                        if (readyToProgress == 0)
                        {
                            ProgressIsIndeterminate = true;
                            InstallingStatus = App.LoadResource<string>("localPreparingForInstall");
                            ProgressValue = 0;
                        }
                        else
                        {
                            // Example: with CurrentItem 2 and TotalItem 7, the installing text is
                            // formatted with 2 and 7.
                            _numberOfInstallProgress = status.CurrentItem;
                            _numberOfInstallUpdates = status.TotalItem;
                            string installingStatus = App.LoadResource<string>("localInstallingDrivers");
                            InstallingStatus = string.Format(installingStatus, _numberOfInstallProgress, _numberOfInstallUpdates);
                            ProgressIsIndeterminate = false;
                            ProgressValue = readyToProgress * 100;
                            ProgressText = status.ItemName;
                        }
                        break;
                    // Creating a restore point only changes the text and the spinner; the activity
                    // and state stay as they were.
                    case Asimov.Update.ProgressStage.CREATING_RESTORE_POINT:
                        ProgressText = App.LoadResource<string>("localCreatingRestorePoint");
                        ProgressIsIndeterminate = true;
                        break;
                    default:
                        // Other stages are only logged, not shown in the progress UI.
                        _logger.Info(string.Format("Undo stage notification: {0}", status.Stage));
                        break;
                }
            }
            else if (status.IsCancellationRequested && !status.IsCanceled)
            {
                // A pending cancel shows the cancelling text and sets _cancelInProgress, until the
                // service confirms.
                ProgressText = App.LoadResource<string>("localCancelling");
                ProgressIsIndeterminate = true;
                _cancelInProgress = true;
            }
            else if (status.IsCanceled)
            {
                // While Activity is INSTALLING, only the flag is set. The restore call then
                // returns and the result path reports USER_CANCELLED.
                cancelOperationCompleted = true;
                if (this.Activity != ActivityState.INSTALLING)
                {
                    DoCancelRestoreOperation();
                }
            }
            else if (status.IsFaulted)
            {
                // A fault clears the activity and finishes the restore as FAILED.
                Activity = ActivityState.NONE;
                RestoreFinished(FinishStatus.FAILED);
            }
        }

        /// <summary>
        /// Resets the counters and the restart flag, then counts each driver result. A user
        /// cancellation gives USER_CANCELLED whatever the counts; a null result or driver list
        /// gives FAILED unless canceled; any exception gives FAILED.
        /// </summary>
        private void ProcessAdvanceDriverRestoreResult(DriverRestoreApplyResult driverRestoreResult, bool isUserCancelledOperation)
        {
            _numberOfInstallSuccessful = 0;
            _numberOfInstallFailed = 0;
            _isRestartRequired = false;

            try
            {
                if ((driverRestoreResult != null) && (driverRestoreResult.UpdatedDriverList != null))
                {
                    // The total is the number of drivers the service reported, so a successful run
                    // with an empty list gives zero of zero.
                    _numberOfInstallUpdates = driverRestoreResult.UpdatedDriverList.Count;
                    foreach (DriverInstallResult updateResult in driverRestoreResult.UpdatedDriverList)
                    {
                        // A driver counts as a success when it is either completed or installed.
                        // Example: 4 drivers with 3 installed give 3 successes and 1 failure.
                        if (updateResult.IsCompleted || updateResult.IsInstalled)
                        {
                            _numberOfInstallSuccessful += 1;
                        }
                        else
                        {
                            _numberOfInstallFailed += 1;
                        }
                        // One driver that needs a reboot is enough to require a restart for the
                        // whole restore.
                        if (updateResult.IsRebootRequired)
                        {
                            _isRestartRequired = true;
                        }
                    }

                    // Keeps the creation date of the driver library from the result for display.
                    DriverLibraryCreationDate = driverRestoreResult.CreateDate;
                    // Cancellation takes priority over a successful result, even when every driver
                    // installed.
                    if (isUserCancelledOperation == true)
                    {
                        _logger.Info("User canceled the restore operation");
                        RestoreFinished(FinishStatus.USER_CANCELLED);
                    }
                    else
                    {
                        _logger.Info("Restore is successfully completed");
                        RestoreFinished(FinishStatus.SUCCESS);
                    }
                }
                else
                {
                    // Without a usable result, the cancellation flag alone decides between
                    // USER_CANCELLED and FAILED.
                    if (isUserCancelledOperation == true)
                    {
                        _logger.Info("Driver restore result is null when user canceled the restore operation");
                        RestoreFinished(FinishStatus.USER_CANCELLED);
                    }
                    else
                    {
                        _logger.Error("Driver restore result is null and error occurred while performing ADR");
                        RestoreFinished(FinishStatus.FAILED);
                    }
                }

            }
            catch (Exception ex)
            {
                // An error while counting is logged and ends the restore as FAILED.
                _logger.Error("Error occurred.", ex);
                RestoreFinished(FinishStatus.FAILED);
            }
        }
    }
}
