/*
 * Provides the shared steps that concrete update operations build on: filtering ISV devices
 * against cached applicability results, building applicability cache settings, downloading and
 * extracting packages, creating restore points and stopping on cancellation or error. Once updates
 * are applied, ScheduleARebootOrNotifyIfNeeded records any pending reboot in ServiceCfg, sets the
 * _Monitor service state, registers one-time events in the scheduler store (opened and disposed
 * per use) and queues a single user notification. Other helpers log update lists, test whether the
 * system ID appears in the catalog, and broadcast available application self-updates to
 * applications registered in the registry, optionally running their callback executable.
 */
namespace Torritix.Obviria.Update.Operations
{
    using Torritix.Obviria.ServiceShell.Configuration;
    using Torritix.Obviria.ServiceShell.Notifications;
    using Torritix.Obviria.FrameworkCore;
    using Torritix.Obviria.FrameworkCore.Storage;
    using Torritix.Obviria.FrameworkCore.Utility;
    using Torritix.Obviria.InstantRestore;
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.Configuration;
    using Torritix.Obviria.Scheduler;
    using Torritix.Obviria.User;
    using Torritix.Obviria.Update.Operations.Requests;
    using Torritix.Obviria.ServiceShell.Logger;
    using Torritix.Obviria.Transfer;
    using Torritix.Obviria.Update;
    using Torritix.Obviria.Update.Operations.Domain;
    using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
    using Torritix.Obviria.Update.Operations.Domain.Models;
    using Torritix.Obviria.UserSettings.Configuration;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;

    internal abstract partial class UpdateOperation : Operation
    {
        private int _CurrentPackage = 1;
        private List<int> BIOSReturnCodeIgnoreList = new List<int> { 1,4,5 };

        /// <summary>
        /// Stores the proxy for later catalog and download calls. The default-source-location flag
        /// is assigned on every construction: it takes the DEFAULT_SOURCELOCATION value when
        /// extended parameters exist, and otherwise null. A construction without parameters
        /// therefore clears any value set earlier.
        /// </summary>
        protected UpdateOperation(Requests.OperationRequest operationRequest, ProxyInfo proxyInfo, Dictionary<string, object> extendedParameters = null)
            : base(operationRequest)
        {
            ProxyInfo = proxyInfo;

            if (ExtendedParameters.CheckExtendedParamsExists(extendedParameters))
            { 
                InventoryDomain.IsDefaultSourceLocationFromApi =(bool?)ExtendedParameters.GetValidExtendedParameter("DEFAULT_SOURCELOCATION", extendedParameters);
            }
            else
            {
                InventoryDomain.IsDefaultSourceLocationFromApi = null;
            }
        }

        /// <summary>
        /// Keeps only the requested devices that also appear in the cached applicable ISV list,
        /// using IsvDevice equality. Both Intersect and Except return distinct items, so duplicate
        /// devices collapse to one. For example, devices [A, B, C] against applicable [B, C, D]
        /// return [B, C] as valid and put [A] in invalidDevices.
        /// </summary>
        protected List<IsvDevice> ValidateIsvUpdates(string applicationName, List<IsvDevice> devices, CancellationToken cancellationToken, out List<IsvDevice> invalidDevices)
        {
            var systemIsvApplicableUpdates = GetIsvUpdatesWithCaching(applicationName, true, cancellationToken);
            var validDevices = devices.Intersect(systemIsvApplicableUpdates).ToList();
            invalidDevices = devices.Except(validDevices).ToList();
            return validDevices;
        }

        /// <summary>
        /// Builds PDK cache settings from the inventory file alone; the other legacy parameters
        /// stay null, empty or false. GetIsvApplicabilityCacheConfig differs only in which
        /// ApplicabilityConfig method it calls.
        /// </summary>
        protected ApplicabilityCacheConfig GetPdkApplicabilityCacheConfig(ProxyInfo proxy, string inventoryFile = null)
        {
            var pdkUpdateConfigParams = new LegacyDcuConfigParameters(null, inventoryFile, null, null, "", false, null);
            var legacyDcuConfig = ApplicabilityConfig.GetCachingRelatedPdkUpdateConfig(ApplicationIdentifier, proxy, pdkUpdateConfigParams);

           return new ApplicabilityCacheConfig { LegacyDcuConfig = legacyDcuConfig };
        }

        protected ApplicabilityCacheConfig GetIsvApplicabilityCacheConfig(ProxyInfo proxy, string inventoryFile = null)
        {
            var isvUpdateConfigParameters = new LegacyDcuConfigParameters(null, inventoryFile, null, null, "", false, null);
            var legacyDcuConfigForIsv = ApplicabilityConfig.GetCachingRelatedIsvUpdateConfig(ApplicationIdentifier, proxy, isvUpdateConfigParameters);

            return new ApplicabilityCacheConfig { LegacyDcuConfig = legacyDcuConfigForIsv };
        }

        /// <summary>
        /// Passes every argument through to RemoteFile.Download unchanged, so timeout, interrupt
        /// and catalog handling all come from that method.
        /// </summary>
        protected static bool DownloadFile(string appName, Uri remote, string local, ProxyInfo proxyInfo, CancellationToken cancellationToken,
            bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null, bool isCatalog = false)
        {
            return RemoteFile.Download(appName, remote, local, proxyInfo, cancellationToken, useLongTimeOut, interruptFunction, isCatalog);
        }

        /// <summary>
        /// In demo mode this returns true and skips the restore point, so callers carry on as if
        /// one had been created. CreateInstantRestorePoint returns false in the same case.
        /// </summary>
        protected static bool CreateSystemRestore()
        {
            return ServiceCfg.DemoMode.IsEnabled || LocalSystem.CreateSystemRestore("Torritix Client Management Service");
        }

        protected static bool ExtractCab(string file, string destination, Action<float> progress = null)
        {
            return RemoteFile.ExtractAllFilesFromCab(file, destination, progress);
        }

        protected static bool ExtractDup(string file, string destination, Action<float> progress = null)
        {
            return RemoteFile.ExtractAllFilesFromDup(file, destination, progress); ;
        }

        /// <summary>
        /// Does nothing unless cancellation was requested. Cleanup runs before
        /// ThrowIfCancellationRequested, because the OperationCanceledException it throws leaves
        /// this method at once. Callers place it between long steps so that partial work is undone
        /// before the exception propagates.
        /// </summary>
        protected void AbortIfCanceled(CancellationToken cancellationToken, Action CleanUp = null)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                _Logger.ActivityNormal(ApplicationName, $"Operation Canceled by user.");
                if (CleanUp != null)
                {
                    CleanUp();
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Always throws. The exception is logged to the activity log and the error log, and
        /// cleanup runs, before the same exception object is thrown again to the caller.
        /// </summary>
        protected void AbortWithException(Exception ex, Action CleanUp = null)
        {
            _Logger.ActivityNormal(ApplicationName, $"Operation ended with exception: {ex.Message}");
            _Logger.Error($"Operation ended with exception", ex);
            if (CleanUp != null)
            {
                CleanUp();
            }
            throw ex;
        }

        /// <summary>
        /// Picks one notification type and, depending on the case, records a pending reboot and
        /// registers scheduler events. The steps run in a fixed order: a reboot branch (first match
        /// wins), then the prescribed-update override, then the forced-restart override. Later
        /// steps can replace the type set by earlier ones. The type stays None when no branch sets
        /// it, and then no notification is sent.
        /// </summary>
        protected async void ScheduleARebootOrNotifyIfNeeded(bool consent, bool isRebootNeeded, bool suppressNotification = false,bool prescribedUpdateReboot = false, bool isScheduledOperation = false)
        {
            _Logger.Debug($"consent = {consent}, isRebootNeeded  = {isRebootNeeded}, suppressNotification = {suppressNotification}");
            var appName = string.Empty;
            var notificationType = FrameworkCore.NotificationType.None;

            // Events are registered under the client application name for support-assist clients.
            // Other clients use the app ID that occurs most often among the events already in the
            // scheduler store.
            if (Constants.Client.IsSupportAssistClient(ApplicationName))
            {
                appName = ClientApplicationInfo.GetAppInfo().Name;
            }
            else
            {
                appName = GetScheduledEventAppID();
            }

            if (isRebootNeeded)
            {
                // Restart deferral applies only to a scheduled commercial run without consent,
                // with deferral enabled and with deferral settings that pass the validity check.
                // No notification type is set here; the user is reached through the scheduled
                // reminder events.
                if (Constants.Client.IsCommercialClient(ApplicationName) && isScheduledOperation && !consent && (bool)Settings.Schedule.SystemRestartDeferral && Helper.IsValidDeferrals(Settings.Schedule.DeferRestartInterval, Settings.Schedule.DeferRestartCount,false))
                {
                    ServiceCfg.RequiredRebootPending = BootTime.GetUtcBootTime();
                    _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SvcNotifySchedulerReboot;

                    using (var scheduler = Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath))
                    {
                        // Registers an immediate reminder, so the deferral reminder flow starts
                        // right away, before the final deadline event below.
                        scheduler.RegisterOneTimeEvent(appName, (int)ServiceEvents.RestartDeferralReminder, DateTime.Now);

                        var defferalIntervalMins = Convert.ToInt16(Settings.Schedule.DeferRestartInterval);
                        var defferalCount = Convert.ToInt16(Settings.Schedule.DeferRestartCount);
                        // The product of count and interval is passed to TimeSpan.FromHours. With
                        // an interval value of 4 and a count of 3, the product 12 puts the
                        // deadline twelve hours from now. Values outside the Int16 range make
                        // Convert.ToInt16 throw.
                        var updateRestartDeferralIntervalHours = defferalCount * defferalIntervalMins;
                        var defferalDeadline = DateTime.Now + TimeSpan.FromHours(updateRestartDeferralIntervalHours);
                        var notificationInterval = Helper.CreateNotificationIntervals(defferalIntervalMins, defferalCount);

                        // Stores the reminder times as JSON when the helper produced a list.
                        // Otherwise the configured default is stored, so older timestamps do not
                        // remain.
                        ServiceCfg.UpdateScheduler.RestartDeferralTimestamps = notificationInterval != null
                            ? FrameworkCore.Serialization.Json.Serialize<List<DateTime>>(notificationInterval)
                            : ConfigValue<string>.Default;

                        // The deadline is saved as an invariant-culture month/day hour:minute
                        // string, so it reads the same under any user locale.
                        ServiceCfg.UpdateScheduler.MaximumDeferralRestartTime = defferalDeadline.ToString("MM/dd HH:mm", CultureInfo.InvariantCulture);
                        scheduler.RegisterOneTimeEvent(appName, (int)ServiceEvents.WarnBeforeReboot, defferalDeadline);
                    }
                }
                else if (!LogonUser.AnyActiveConsoleSession)
                {
                    // No one is logged on at the console, so no user can answer a prompt. The
                    // warning event is set 30 seconds out, and no notification type is chosen
                    // here.
                    ServiceCfg.RequiredRebootPending = BootTime.GetUtcBootTime();
                    _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SvcNotifySchedulerReboot;

                    using (var scheduler = Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath))
                    {
                        scheduler.RegisterOneTimeEvent(appName, (int)ServiceEvents.WarnBeforeReboot, DateTime.Now + TimeSpan.FromSeconds(30));
                    }
                }
                else if (consent)
                {
                    // With consent, the reboot warning fires in five minutes. The notification
                    // type is set only when the scheduler returns a registration, so a failed
                    // registration sends nothing from this branch.
                    ServiceCfg.RequiredRebootPending = BootTime.GetUtcBootTime();
                    _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SvcNotifySchedulerReboot;

                    using (var scheduler = Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath))
                    {
                        if (scheduler.RegisterOneTimeEvent(appName, (int)ServiceEvents.WarnBeforeReboot, DateTime.Now + TimeSpan.FromMinutes(5)) != null)
                        {
                            notificationType = prescribedUpdateReboot ? FrameworkCore.NotificationType.PrescribedUpdateReboot : FrameworkCore.NotificationType.WarnBeforeReboot;
                        }
                    }
                }
                else
                {
                    // Without consent the reboot is only recorded as pending and the user is asked
                    // to restart; no scheduler event is registered.
                    ServiceCfg.RequiredRebootPending = BootTime.GetUtcBootTime();
                    _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SvcNotifyToReboot;
                    notificationType = prescribedUpdateReboot? FrameworkCore.NotificationType.PrescribedUpdateReboot : FrameworkCore.NotificationType.RebootRequired;

                }
            }
            else
            {
                // No reboot is needed, so only completion is reported.
                notificationType = FrameworkCore.NotificationType.ApplyComplete;
            }

            // A prescribed update needs both the 61-minute warning and the 55-minute reminder, so
            // the reminder fires before the reboot warning. The && stops after a failed first
            // registration. If either registration fails, the code falls back to asking the user
            // to reboot manually.
            if (prescribedUpdateReboot)
            {
                //Register Scheduler events for updates which require system reboot
                _Logger.Info("Applied prescribed update requires system reboot");

                using (var scheduler = Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath))
                {
                    if (scheduler.RegisterOneTimeEvent(appName, (int)ServiceEvents.WarnBeforeReboot, DateTime.Now + TimeSpan.FromMinutes(61)) != null && scheduler.RegisterOneTimeEvent(appName, (int)ServiceEvents.PrescribedUpdateRemindMeLater, DateTime.Now + TimeSpan.FromMinutes(55)) != null)
                    {
                        _Logger.Info("successfully scheduled prescribed update system reboot");
                        // On success the earlier notification type is kept, and the
                        // remind-me-later interval and pending timestamp are saved for the
                        // reminder handling.
                        ServiceCfg.UpdateScheduler.PrescribedRemindMeLaterIntervalMinutes = PrescribedRemindMeLaterInterval.FiftyFiveMinutes;
                        _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SvcNotifySchedulerReboot;
                        ServiceCfg.PrescribedUpdateRebootPending = DateTime.Now;
                    }
                    else
                    {
                        _Logger.Error("Failed to schedule prescribed update system reboot");
                        _Logger.Info("Notifying user that the applied prescribed update requires system reboot");

                        _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SvcNotifyToReboot;
                        notificationType = FrameworkCore.NotificationType.RebootRequired;

                    }
                }
            }
            // A forced restart happens only for scheduled runs or scheduled self-updates with
            // force mode on. It is skipped when a WarnBeforeReboot event already exists, so an
            // earlier branch's warning is not registered twice. When it does happen, it replaces
            // the notification type with WarnBeforeReboot.
            using (var scheduler = Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath))
            {
                if ((ServiceCfg.UpdateScheduler.IsScheduledSelfUpdate || isScheduledOperation) && IsForceRestartEnabled() && !scheduler.IsOneTimeEventAlreadyRegistered(appName, (int)ServiceEvents.WarnBeforeReboot))
                {
                    _Logger.Info("Triggering a force restart as ForceRestart is enabled ");

                    ServiceCfg.RequiredRebootPending = BootTime.GetUtcBootTime();
                    _Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SvcNotifySchedulerReboot;
                    scheduler.RegisterOneTimeEvent(appName, (int)ServiceEvents.WarnBeforeReboot, DateTime.Now + TimeSpan.FromMinutes(5));
                    notificationType = FrameworkCore.NotificationType.WarnBeforeReboot;
                }
            }
            // Cleared on every call, whatever branch ran, so the scheduled-self-update flag
            // affects only one completion pass.
            ServiceCfg.UpdateScheduler.IsScheduledSelfUpdate = false;

            // The caller resumes once this await yields. The deferred-result check below runs only
            // after the queued notification task completes.
            if (notificationType != FrameworkCore.NotificationType.None && !suppressNotification)
            {
                var sendNotification = AppNotifications.QueueEvent(ApplicationInfo, notificationType);
                await sendNotification;

                // A deferred notification is saved as pending, together with its type, so it can
                // be delivered later.
                if (sendNotification.Result == AppNotifications.NotificationResult.Deferred)
                {
                    ServiceCfg.UpdateScheduler.PendingNotification = new PendingNotification(ApplicationInfo, notificationType);
                }
            }
        }

        /// <summary>
        /// Both the Force automation mode and the separate force-restart setting must be on.
        /// </summary>
        private bool IsForceRestartEnabled()
        {
            return (Settings.Schedule.AutomationMode == Constants.AutomationModes.Force) && (bool)(Settings.Schedule.EnableForceRestart);
        }

        /// <summary>
        /// Registers an install-pending-updates event for the current time under the client
        /// application name, so the scheduler picks it up on its next pass.
        /// </summary>
        protected void SchedulePendingUpdates()
        {
            using (var scheduler = Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath))
            {
                scheduler.RegisterOneTimeEvent(ClientApplicationInfo.GetAppInfo().Name, (int)ServiceEvents.InstallPendingUpdates, DateTime.Now);
                _Logger.Info($"'Torritix Client Management Service' scheduled to install pending and self updates");
            }
        }

        /// <summary>
        /// Returns false only when catalog lookup finds no catalog info and reports failed
        /// catalogs. An unknown system ID, a caught exception or any other outcome returns true.
        /// Cancellation is checked before the try block, so that OperationCanceledException reaches
        /// the caller.
        /// </summary>
        protected bool IsSystemIdInIndexCatalog(string applicationName, CancellationToken cancellationToken)
        {
            AbortIfCanceled(cancellationToken);

            try
            {
                var systemId = InventoryDomain.GetSystemId();

                if (string.IsNullOrEmpty(systemId))
                {
                    _Logger.Warn("Unable to determine if this system is supported because the System ID is unknown");
                    return true;
                }

                ExtendedApplicableUpdatesData results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();

                PdkCatalog pdkCatalog;
                var catalogInfo = CatalogDomain.GetSystemCatalogInfo(results, applicationName, ProxyInfo, cancellationToken,
                                                                     string.Empty, InventoryDomain.IsDefaultSourceLocation, systemId, out pdkCatalog);

                if (catalogInfo == null)
                {
                    // The ?. yields null when the failed list is null, and null > 0 is false, so a
                    // missing list counts as supported.
                    if (((results.GetFailedCatalogList())?.Count > 0))
                    {
                        _Logger.Warn($"System ID {systemId} is not supported in the specified catalog");
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                _Logger.Warn("Unable to determine if this system is supported because there was an error");
            }

            return true;
        }

        protected void ArchiveInventoryXmlFile()
        {
            InventoryDomain.ArchiveInventoryXmlFile();
        }

        /// <summary>
        /// Logs a summary line with inventoried and not-inventoried counts, then one line per
        /// update, numbered from 1.
        /// </summary>
        protected void LogPdkUpdatesList(IReadOnlyList<TorritixUpdatePackageInfo> updates)
        {
            if (updates == null || !updates.Any())
            {
                _Logger.Info($"There are [0] updates");
                return;
            }

            int inventoriedCount = GetInventoriedStatusCount(updates, isInInventory: true);
            int notInventoriedCount = GetInventoriedStatusCount(updates, isInInventory: false);

            _Logger.Info($"There are [{updates.Count}] updates (Inventoried={inventoriedCount}, Not Inventoried={notInventoriedCount})");
            for (int index = 0; index < updates.Count; index++)
            {

                // When the inventory version compares equal to the vendor version, the line is
                // tagged InboxDriver = True. An empty inventory version never gets the tag.
                if (!string.IsNullOrEmpty(updates[index].InventoryVersion) && Versioning.VersionCompare(updates[index].VendorVersion, updates[index].InventoryVersion) == 0)
                {
                    _Logger.Info($"[{index + 1}] {updates[index].ReleaseId}, {updates[index].Name}, {updates[index].VendorVersion}, Inventoried = {updates[index].IsInventoryComponent}, Inventory Version = {(string.IsNullOrEmpty(updates[index].InventoryVersion) ? "empty" : updates[index].InventoryVersion)}, RequiresPowerAdapter = {updates[index].IsPowerAdapterRequired}, InboxDriver = True");
                }
                else
                {
                    _Logger.Info($"[{index + 1}] {updates[index].ReleaseId}, {updates[index].Name}, {updates[index].VendorVersion}, Inventoried = {updates[index].IsInventoryComponent}, Inventory Version = {(string.IsNullOrEmpty(updates[index].InventoryVersion) ? "empty" : updates[index].InventoryVersion)}, RequiresPowerAdapter = {updates[index].IsPowerAdapterRequired}");
                }
            }
        }

        /// <summary>
        /// Logs the device count and then each device's component ID and name, numbered from 1.
        /// </summary>
        protected void LogIsvUpdatesList(IReadOnlyList<IsvDevice> updates)
        {
            if (updates == null || !updates.Any())
            {
                _Logger.Info($"There are [0] updates");
                return;
            }

            _Logger.Info($"There are [{updates.Count}] updates:");
            for (int index = 0; index < updates.Count; index++)
            {
                _Logger.Info($"[{index + 1}] {updates[index].ComponentId}, {updates[index].Name}");
            }
        }

        /// <summary>
        /// Counts the updates whose inventoried flag equals isInInventory. With three updates of
        /// which two are inventoried, true gives 2 and false gives 1.
        /// </summary>
        private int GetInventoriedStatusCount(IReadOnlyList<TorritixUpdatePackageInfo> updateList, bool isInInventory)
        {
            if (updateList != null && updateList.Count <= 0)
            {
                return 0;
            }

            return updateList.Count(update => update.IsInventoryComponent == isInInventory);
        }

        /// <summary>
        /// Groups the app IDs of registered events and returns the one that occurs most often. For
        /// [A, B, A] the result is A. OrderByDescending is stable, so a tie goes to the ID seen
        /// first. An empty list makes First throw, and the catch then falls back to the client
        /// application name.
        /// </summary>
        public string GetScheduledEventAppID()
        {
            try
            {
                List<String> appIdList = new List<string>();

                using (var scheduler = Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath))
                {
                    appIdList = scheduler.GetEventsAppIdList();
                }
                return appIdList.GroupBy(s => s)
                .OrderByDescending(s => s.Count()).First().Key;
            }
            catch (Exception e)
            {
                _Logger.Error($"Error fetching AppId from UpdateScheduler.dat: {e.ToString()}");
                return ClientApplicationInfo.GetAppInfo().Name;
            }
        }

        /// <summary>
        /// In demo mode this returns false without creating a restore point; otherwise the result
        /// comes from the instant-restore interface.
        /// </summary>
        protected static bool CreateInstantRestorePoint(InstantRestoreInterface instantRestore)
        {
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Info("Skip as DemoMode is Enabled");
                return false;
            }
            return instantRestore.CreateInstantRestorePoint("Torritix Client Management Service");
        }

        /// <summary>
        /// Maps an exception message to an auxiliary scan code by exact, case-sensitive string
        /// match. Two different messages both map to UnsupportedSystemOsInfoNode. Any message that
        /// matches no case, including null, records InventoryMissing.
        /// </summary>
        private static void SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData results, string exceptionMessage)
        {
            switch (exceptionMessage)
            {
                case "Root element is missing.":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.MissingInventoryRootNode);
                    break;

                case "Inventory missing or incorrect root node":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.MissingInventorySystemNode);
                    break;

                case "Inventory XML data is invalid or corrupt":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.InventoryMissingSystemNode);
                    break;

                case "Missing System Node":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.MissingSystemInfoNode);
                    break;

                case "Inventory missing or corrupt system info data":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.MissingOsInfoNode);
                    break;

                case "Missing OperatingSystem node":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.UnsupportedSystemOsInfoNode);
                    break;

                case "Inventory missing or corrupt OS data":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.UnsupportedSystemOsInfoNode);
                    break;

                case "Missing Device nodes":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.MissingSystemDevicesNode);
                    break;

                case "Inventory missing or corrupt system device data":
                    results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.InventoryMissingSystemDevicesNode);
                    break;

                default:
                    if (exceptionMessage != null && exceptionMessage.StartsWith("Invalid inventory data found"))
                    {
                       results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.InventoryMissing);
                    }
                    else
                    {
                        results.SetExtendedAuxiliaryErrorCode(ExtendedApplicableUpdatesData.ExtendedAuxiliaryScanCodes.InventoryMissing);
                    }
                    break;
            }
        }

        /// <summary>
        /// Selects application-type updates that carry an inventory component ID, then walks each
        /// registered update package key in the registry. Each package whose ComponentID matches
        /// gets a broadcast, and a custom-updater callback when one is configured. An exception
        /// outside the inner send block ends the loop for the remaining apps and is logged.
        /// </summary>
        public static void CheckSelfUpdateNotificationForClients(ExtendedApplicableUpdatesData results)
        {
            // Broadcast notification to clients for available self updates
            try
            {
                List<TorritixUpdatePackageInfo> appUpdates = results?.PdkUpdates?.Where(update => update.ComponentType == ComponentType.Application &&
                                                     !string.IsNullOrWhiteSpace(update.ComponentIdMatchingInventory)).ToList();
                if (appUpdates != null && appUpdates.Count > 0)
                {
                    _Logger.Debug("Checking self update notification for registered applications");

                    var appList = Registry.EnumerateKeys(Registry.RegistryPath.RegisteredUpdatePackages);
                    foreach (var regKeyPath in appList)
                    {
                        // The app name is the last segment of the registry key path.
                        var appName = Path.GetFileName(regKeyPath);
                        _Logger.Info($"Checking self update notification for {appName}");

                        var componentID = Registry.GetValue(Path.Combine(regKeyPath, "ComponentID"), null) as string;
                        var updateAction = (UpdateAction)Registry.GetValue(Path.Combine(regKeyPath, "UpdateAction"), null);
                        var executableCallback = Registry.GetValue(Path.Combine(regKeyPath, "Callback"), null) as string;

                        // string.Equals here is ordinal and case-sensitive. A null ComponentID
                        // matches nothing, so the app goes to the no-match log branch.
                        var matchingAppUpdate = appUpdates.Where(update => !string.IsNullOrWhiteSpace(update.ComponentIdMatchingInventory) && update.ComponentIdMatchingInventory.Equals(componentID));
                        if (matchingAppUpdate != null && matchingAppUpdate.Any())
                        {
                            _Logger.Info($"There is an update available for {appName} with ComponentID = {componentID}");

                            // When several updates match, only the first is announced.
                            var update = matchingAppUpdate.First();

                            var messageBody = new SelfUpdateNotificationInfo(update.ComponentIdMatchingInventory, update.VendorVersion, update.ReleaseId);
                            if (!(messageBody is null))
                            {
                                try
                                {
                                    string content = ServiceStateMonitor.SSMNotificationTypes.SelfUpdateAvailable.ToString();
                                    // The message is the notification type name, a semicolon, then
                                    // the JSON body, all sent as one string.
                                    string messageToSend = content + ";" + FrameworkCore.Serialization.Json.SerializeJSON(messageBody);

                                    _monitor.SendNotification(messageToSend);
                                    // Blocks the thread for SELF_UPDATE_NOTIFICATION_DELAY after
                                    // each broadcast, so consecutive apps' notifications are
                                    // spaced apart.
                                    Thread.Sleep(SELF_UPDATE_NOTIFICATION_DELAY);

                                    _Logger.Info($"Broadcast Notification send to clients with Content = {content}");
                                }
                                catch (Exception ex)
                                {
                                    _Logger.Error(ex.Message, ex);
                                }
                            }

                            // The callback runs only for ExecuteCustomUpdater and only when the
                            // path passes the validity checks. Other actions get the broadcast
                            // alone.
                            if (updateAction == UpdateAction.ExecuteCustomUpdater)
                            {
                                _Logger.Info($"Update Action = {updateAction} for {appName}, so callback URI will be checked and if it is available and valid then will get executed.");

                                if (CheckIfValidSelfUpdateExecutable(executableCallback, appName))
                                {
                                    _Logger.Info($"Callback = {executableCallback} for {appName} is available and valid, so it is going to execute.");
                                    int returnCode = InvokeSelfUpdateExecutable(executableCallback);
                                    _Logger.Info($"{appName} exited with exit code: {returnCode}");
                                }
                            }
                        }
                        else
                        {
                            _Logger.Info($"No match available for {appName} with ComponentID = {componentID}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The callback is valid only if the path is non-blank, the file exists, its extension
        /// matches EXE_EXTENSION ignoring case, and the signature check passes. Each failure logs
        /// its own reason.
        /// </summary>
        private static bool CheckIfValidSelfUpdateExecutable(string executablePath, string appName)
        {
            var valid = true;

            if (string.IsNullOrWhiteSpace(executablePath))
            {
                _Logger.Info($"Callback URI registry for {appName} is empty.");
                valid = false;
            }
            else if (File.Exists(executablePath) && Path.GetExtension(executablePath).Equals(EXE_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!Verification.VerificationWrapper.SafeIsTorritixSigned(executablePath))
                {
                    _Logger.Info($"Callback URI of {appName} is not Torritix Signed.");
                    valid = false;
                }
            }
            else
            {
                _Logger.Debug($"Callback URI of {appName} does not exist or incorrect extension.");
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Starts the callback with no arguments and the EXECUTION_TIMEOUT limit, then returns its
        /// ExitCode, which the caller only logs.
        /// </summary>
        private static int InvokeSelfUpdateExecutable(string executablePath)
        {
            var executionOperation = Execution.ExecutionFactory.CreateExecution(executablePath, string.Empty, true, true, null, false, false, EXECUTION_TIMEOUT);
            executionOperation.Start();
            return executionOperation.ExitCode;
        }
    }
}
