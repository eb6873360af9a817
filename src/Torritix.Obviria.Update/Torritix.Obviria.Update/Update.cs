using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.Update.Operations;
using System.IO;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Serialize.Linq.Nodes;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.FrameworkCore.IO;

using Torritix.Obviria.ServiceShell;
using Torritix.Obviria.ServiceShell.Core.Channels;
using Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe;
using System.Threading.Tasks;
using System.Threading;

namespace Torritix.Obviria.Update
{
    #region Channel Service

    /// <summary>
    /// Provides upgrade services.
    /// </summary>

    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public sealed class Update : IUpdate, IDisposable
    {
        #region Logger

        static readonly ILog _Logger = LogManager.GetLogger(typeof(Update));

        #endregion

        #region Fields

        private readonly PluginManager _GlobalPluginManager;
        private readonly Task _GlobalPluginLoadTask;
        private readonly OperationContainer _OperationContainer;

        #endregion

        #region Constructors

        public Update()
        {
            // Configure the service configuration provider before the first item is requested.
            ConfigManager.Configure(typeof(ServiceCfg),
                new FirstReadLastWriteSelector(new RegistryStorage(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Service")));

            Version currentServiceVersion = typeof(Torritix.Obviria.UserSettings.Configuration.Settings).Assembly.GetName().Version;
            Version lastServiceStartVersion = null;
            try
            {
                lastServiceStartVersion = new Version(ServiceCfg.LastServiceStartVersion);
                _Logger.Info($"Current service version is {currentServiceVersion}  The last service start version was {lastServiceStartVersion}");
            }
            catch (Exception exc)
            {
                _Logger.Debug(exc.Message, exc);
                _Logger.Error($"Unable to determine the last service start version. The current version is {currentServiceVersion}");
            }

            ServiceCfg.LastServiceStartVersion = currentServiceVersion.ToString();

            SettingsConfiguration.ConfigureSettingsCacheProvider();

            ConfigManager.Configure(typeof(MiscSettings),
                new FirstReadLastWriteSelector(SettingsStorage.SettingsRegistryStorage));

            var serviceStateMonitor = StateMonitorFactory.CreateServiceInstance();
            serviceStateMonitor.ServiceVersion = typeof(Update).Assembly.GetName().Version;
            serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Idle;

            _GlobalPluginManager = new PluginManager(PluginGroup.Global);
            _GlobalPluginLoadTask = _GlobalPluginManager.LoadAsync(CancellationToken.None);
            _OperationContainer = new OperationContainer();
        }

        #endregion

        #region Methods

        #region IDisposable implementation

        public void Dispose()
        {
            _GlobalPluginLoadTask
                    .ContinueWith(
                        (task) => _GlobalPluginManager.UnloadAsync(
                                FrameworkCore.ApplicationModel.ModuleUnloadReason.ProcessExit, CancellationToken.None))
                    .Unwrap().Wait();
        }

        #endregion

        /// <summary>
        /// Gets the activity logs.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <param name="timeRange">The time range for the logs query.</param>
        /// <param name="language">The language code for which the log is to be retrieved. This is a language column value from the LS_TABLE_LANGUAGE lookup table.</param>
        /// <param name="logFormat">The log format.</param>
        /// <param name="packageType">The type of file that needs to be obtained.</param>
        /// <returns> The log data as a stream.</returns>
        public Stream GetActivityLog(ApplicationInfo applicationInfo, TimeRange timeRange, Language language, LogFormat logFormat = default(LogFormat), PackageType packageType = default(PackageType))
        {
            string debugString = "Getting activity log. ";
            debugString += String.Format("application name = '{0}', time range = '{1} - {2}', ", applicationInfo.Name, timeRange.From, timeRange.To);
            debugString += String.Format("language = '{0}', log format = '{1}', package type = '{2}'", language.Name, logFormat, packageType);
            _Logger.Debug(debugString);
            _Logger.ActivityNormal( applicationInfo.Name, "Getting activity log...");
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);

            string ActivityLogfile = FilePathUtility.ActivityLogPathName;
            ActivityLog log = new ActivityLog();
            return log.ActivityLogGetStream(ActivityLogfile, applicationInfo.Name, timeRange, language, logFormat, packageType);
        }

        /// <summary>
        /// Gets the inventory data.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <returns> The operation id.</returns>
        public Guid GetInventoryData(ApplicationInfo applicationInfo)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);
            _Logger.Debug("Getting inventory data...");
            _Logger.ActivityNormal(applicationInfo.Name, "Getting inventory data...");
            return _OperationContainer
                        .Start(new GetInventoryDataOperation(applicationInfo, null));
        }

        /// <summary>
        /// Gets the number of updates applied.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <returns> The update history.</returns>
        public Stream GetUpdateHistory(ApplicationInfo applicationInfo)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);
            _Logger.Debug($"Getting update history. application name = '{applicationInfo.Name}'" );
            _Logger.ActivityNormal(applicationInfo.Name, "Getting update history...");

            string activityLogfile = FilePathUtility.ActivityLogPathName;
            ActivityLog log = new ActivityLog();
            return log.UpdateHistoryGetStream(activityLogfile, applicationInfo.Name);
        }

        /// <summary>
        /// Gets the last check timestamp.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <returns> The last check timestamp.</returns>
        public DateTime GetLastCheck(ApplicationInfo applicationInfo)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);
            _Logger.Debug("Checking last update...");
            _Logger.ActivityNormal(applicationInfo.Name, "Checking last update...");

            var lastCheck = ServiceCfg.LastCheckTimestamp;
            _Logger.Debug($"Last update check time: {lastCheck.ToString()}");
            _Logger.ActivityNormal(applicationInfo.Name, "Last update check time: " + lastCheck.ToString());

            return lastCheck;
        }

        /// <summary>
        /// Gets the last update timestamp.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <returns> The last update timestamp.</returns>
        public DateTime GetLastUpdate(ApplicationInfo applicationInfo)
        {
            _Logger.Debug("Checking last successful update operation...");
            _Logger.ActivityNormal(applicationInfo.Name, "Checking last successful update operation...");
           
            var lastUpdate = ServiceCfg.LastUpdateTimestamp;

            _Logger.Debug($"Last successful update perform time: {lastUpdate.ToString()}");
            _Logger.ActivityNormal(applicationInfo.Name, "Last update performed time: " + lastUpdate.ToString());

            return lastUpdate;
        }

        /// <summary>
        /// Gets the applicable updates.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param> 
        /// <returns> The operation id.</returns>
        public Guid GetApplicableUpdatesData(
                        ApplicationInfo applicationInfo,
                        ExpressionNode filter = null,
                        ProxyInfo proxyInfo = null, 
                        Uri catalogLocation = null,
                        Dictionary<string, object> extendedParameters = null,
                        bool extendedResults = false,
                        bool overrideState = false)
        {
            RaiseExceptionForNonAdminUser(catalogLocation, extendedParameters, proxyInfo);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

			bool isScheduledAction = ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extendedParameters) == true;

            return this._OperationContainer
                        .Start(new GetPdkUpdates(_GlobalPluginManager, applicationInfo,
                                                    catalogLocation, filter, proxyInfo,
                                                    extendedParameters, extendedResults), overrideState, isScheduledAction);
        }

        /// <summary>
        /// Gets the mandatory updates.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param> 
        /// <returns> The operation id.</returns>
        public Guid GetMandatoryUpdatesData(
                        ApplicationInfo applicationInfo,
                        ProxyInfo proxyInfo = null,
		                Dictionary<string, object> extendedParameters = null )
        {
            RaiseExceptionForNonAdminUser(null, extendedParameters, proxyInfo);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

			bool isScheduledAction = ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extendedParameters) == true;
			return this._OperationContainer
                        .Start(new GetPrescribedUpdates(
                            applicationInfo, proxyInfo), false, isScheduledAction);
        }

        /// <summary>
        /// Gets the applicable updates and does not filter any updates in the IgnoreList 
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param> 
        /// <returns> The operation id.</returns>
        public Guid GetApplicableUpdatesIncludeIsvIgnoreData(ApplicationInfo applicationInfo, 
                        ExpressionNode filter = null,
                        ProxyInfo proxyInfo = null,
                        Uri catalogLocation = null)
        {
            RaiseExceptionForNonAdminUser(catalogLocation, null, proxyInfo);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return this._OperationContainer
                        .Start(new GetUpdatesIncludingIsvIgnore(_GlobalPluginManager, applicationInfo, catalogLocation, filter, proxyInfo));
        }

        /// <summary>
        /// Gets the applicable ISV updates.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param> 
        /// <returns> The operation id.</returns>
        public Guid GetApplicableISVUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            RaiseExceptionForNonAdminUser(null, null, proxyInfo);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return this._OperationContainer
                        .Start(new GetIsvUpdates(
                            applicationInfo, proxyInfo));
        }

        /// <summary>
        /// Downloads the updates.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>  
        /// <param name="updateComponents"> The update components.</param>  
        /// <returns> The operation id.</returns>
        public Guid DownloadUpdates(
                        ApplicationInfo applicationInfo,
                        List<TorritixUpdatePackageInfo> updateComponents,
                        ProxyInfo proxyInfo = null,
                        Uri catalogLocation = null,
                        Dictionary<string, object> extendedParameters = null)
        {
            RaiseExceptionForNonAdminUser(catalogLocation, extendedParameters, proxyInfo);
            
            _Logger.ActivityNormal(applicationInfo.Name, "Downloading updates...");
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

			bool isScheduledAction = ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extendedParameters) == true;

            return this._OperationContainer
                        .Start(new DownloadOperation(applicationInfo, updateComponents, _GlobalPluginManager, proxyInfo, catalogLocation, extendedParameters ), false, isScheduledAction);
        }

        /// <summary>
        /// Starts the updating.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>  
        /// <param name="rebootConsent"> The reboot consent.</param>
        /// <param name="proxyInfo"> Proxy connection information.</param>
        /// <param name="updateComponents"> The components to be updated.</param> 
        /// <returns> The operation id.</returns>
        public Guid ApplyUpdates(
                        ApplicationInfo applicationInfo,
                        List<TorritixUpdatePackageInfo> updateComponents,
                        bool rebootConsent = false,
                        ProxyInfo proxyInfo = null,
                        Uri catalogLocation = null,
                        Dictionary<string, object> extendedParameters = null,
						bool overrideState = false,
                        bool extendedResults = false)
        {
            RaiseExceptionForNonAdminUser(catalogLocation, extendedParameters, proxyInfo);

            _Logger.ActivityNormal(applicationInfo.Name, $"Applying updates with reboot consent = {rebootConsent}...");
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

			bool isScheduledAction = ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extendedParameters) == true;

            return this._OperationContainer
                        .Start(new ApplyUpdateOperation(applicationInfo,                               
                                updateComponents, _GlobalPluginManager, rebootConsent, proxyInfo, catalogLocation, extendedParameters, extendedResults ), overrideState, isScheduledAction);
        }

        /// <summary>
        /// Starts the driver restore update.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>  
        /// <param name="rebootConsent"> The reboot consent.</param>
        /// <param name="proxyInfo"> Proxy connection information.</param>
        /// <param name="cabFilePath"> The cab file path.</param>
        /// <returns> The operation id.</returns>
        public Guid ApplyDriverRestore(
                        ApplicationInfo applicationInfo,
                        bool rebootConsent = false,
                        ProxyInfo proxyInfo = null,
                        Uri cabFilePath = null)
        {
            RaiseExceptionForNonAdminUser(cabFilePath, null, proxyInfo);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return this._OperationContainer
                        .Start(new AdrOperation(applicationInfo, 
                                rebootConsent, proxyInfo, cabFilePath));
        }
		public Guid ApplyDriverRestoreExtParams(
						ApplicationInfo applicationInfo,
						bool rebootConsent = false,
						ProxyInfo proxyInfo = null,
						Uri cabFilePath = null,
                        Dictionary<string, object> extendedParameters = null)
		{
			RaiseExceptionForNonAdminUser(cabFilePath, extendedParameters, proxyInfo);
			CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
			return this._OperationContainer
						.Start(new AdrOperation(applicationInfo,
								rebootConsent, extendedParameters, proxyInfo, cabFilePath));
		}
		public Guid ApplyAndLockISVUpdates(ApplicationInfo applicationInfo,
							List<IsvDevice> updateComponents, bool rebootConsent = false,
                            ProxyInfo proxyInfo = null)
        {
            _Logger.ActivityNormal(applicationInfo.Name, "Applying and locking ISV updates...");
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);

            return this._OperationContainer
                .Start(new ApplyIsvUpdateOperation(applicationInfo, updateComponents, proxyInfo));
        }

        /// <summary>
        /// Gets pending install updates.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <returns>An object that contains the list of pending updates.</returns>
        public PendingInstallUpdatesData GetPendingInstallUpdates(ApplicationInfo applicationInfo)
        {
            // pending updates = pending updates - (updates which succeeded + failed)

            PendingInstallUpdatesData pendingUpdateData = null;
            var logMessage = "Get pending install updates";
            _Logger.ActivityNormal( applicationInfo.Name, logMessage );
            _Logger.Info(logMessage);
            pendingUpdateData = PersistentPendingInstallUpdate.Get();
            var log2Message = $"found [{pendingUpdateData?.PendingInstallUpdates.Count ?? 0}] updates";
            _Logger.ActivityNormal( applicationInfo.Name, log2Message );
            _Logger.Info(log2Message);

            if (pendingUpdateData != null)
            {
                var listToPrune = new List<TorritixUpdatePackageInfo>();
                foreach (TorritixUpdatePackageInfo component in
                           pendingUpdateData?.PendingInstallUpdates.ToArray().Where(
                               component => IgnoreList.CheckIfUpdatePreviouslyFailed(component.ReleaseId) ||
                                            IgnoreList.CheckIfUpdatePreviouslySucceeded(component.ReleaseId)
                           ))
                {
                    listToPrune.Add(component);
                    pendingUpdateData?.PendingInstallUpdates.Remove(component);
                    _Logger.Info("Marking already attempted update for removal from pending install list: " +
                                 component.ReleaseId + ", " + component.Name + ", " + component.VendorVersion);
                }

                if (listToPrune.Count > 0)
                {
                    PersistentPendingInstallUpdate.Remove(listToPrune);

                    var selfUpdateInstalledReleaseIdSet = ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray
                                        .Pipe(item => (string[])item)
                                        .Pipe(item => item != null ? new HashSet<string>(item) : new HashSet<string>());
                    listToPrune.ForEach(item => selfUpdateInstalledReleaseIdSet.Remove(item.ReleaseId));

                    if (selfUpdateInstalledReleaseIdSet.ToArray().Any())
                    {
                        ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = selfUpdateInstalledReleaseIdSet.ToArray();
                    }
                    else
                    {
                        ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = (string[])null;
                    }

                    _Logger.Info("Removing marked updates from pending install list and SelfUpdateInstalledReleaseIdArray");
                    _Logger.Info($"Number of pending updates after removing unsuccessful updates: {pendingUpdateData?.PendingInstallUpdates.Count}");
                }
            }
            return pendingUpdateData;
        }
        
        /// <summary>
        /// Gets a List of ISV Locks
        /// </summary>
        /// <remarks>
        /// Generally ISV driver locks are temporary but there is a possibility over time that ISV driver locks will build up.
        /// This function calls IgnoreList.IsvLocks to the list.
        /// </remarks>
        /// <returns>A List of ISV Locks that can be used to unlock the componnents</returns>
        public List<ISVComponent> GetISVLocks()
        {
            _Logger.Info("Get ISV Locks [" + IgnoreList.IsvLocks.ToListString(", "));
            return IgnoreList.IsvLocks;
        }

        /// <summary>
        /// Removes a component from the ISV Lock List
        /// </summary>
        /// <param name="isvComponent">The component that is came from the function GetISVLocks</param>
        public void UnlockISVComponent(ISVComponent isvComponent)
        {
            if (isvComponent == null)
            {
                throw new ArgumentNullException(nameof(isvComponent));
            }
            _Logger.Info("Unlock ISV Component [" + isvComponent.Description + "-" + isvComponent.Id + "]");
            IgnoreList.RemoveIsvLock(isvComponent.Id);
        }

        /// <summary>
        /// Removes all components from the ISV Lock List
        /// </summary>
        public void UnlockAllISVComponents()
        {
            _Logger.Info("Unlock all ISV Locks");
            IgnoreList.RemoveAllIsvLocks();
        }

        /// <summary>
        /// Gets the supportability of the torritix catalog.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <param name="proxyInfo"> Proxy connection information.</param>
        /// <returns> The operation id.</returns>
        /// <remarks>
        /// This API is deprecated.
        /// We thought it could be useful for a UI to discover whether the catalog is supported prior to starting a scan.
        /// However we found that since the catalogues change whether they are supported or not, we cannot depend on
        /// the results from IsTorritixCatalogSupported operation. 
        /// Instead we should depend on the scan result and provide appropriate detail messages.
        /// </remarks>
        public Guid IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo)
        {
            _Logger.Warn("The IsTorritixCatalogSupported API has been deprecated in favor of simply doing a scan and checking for extended result codes");
            RaiseExceptionForNonAdminUser(null, null, proxyInfo);

            return this._OperationContainer.Start(new IsTorritixCatalogSupported( applicationInfo, proxyInfo ));
        }

        /// <summary>
        /// Gets the progress of the currently running operational task.
        /// </summary>
        /// <returns><see cref="OperationProgress"/>.</returns>
        public OperationProgress GetCurrentOperationProgress()
        {
            return this._OperationContainer.GetProgress();
        }

        /// <summary>
        /// Gets the progress of the operational task.
        /// </summary>
        /// <param name="operationId">The <see cref="Guid"/> of the operational task.</param>
        /// <returns><see cref="OperationProgress"/>.</returns>
        public OperationProgress GetOperationProgress(Guid operationId)
        {
            return this._OperationContainer.GetProgress(operationId);
        }

		/// <summary>
		/// Return the <see cref="OperationRequest"/> of the currently running operational task.
		/// </summary>
		/// <returns><see cref="OperationRequest"/>.</returns>
		public OperationRequest GetCurrentOperationRequest()
		{
			return this._OperationContainer.GetRequest();
		}

		/// <summary>
		/// Gets the result of an operational task.
		/// </summary>
		/// <param name="operationId">The <see cref="Guid"/> of the operational task.</param>
		/// <returns><see cref="OperationResult"/>.</returns>
		public OperationResult GetOperationResult(Guid operationId)
        {
            return this._OperationContainer.GetResult(operationId);
        }

        /// <summary>
        /// Cancels the operation.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        public void CancelCurrentOperation(ApplicationInfo applicationInfo)
        {
            _Logger.Info("Operation canceled by " + applicationInfo.Name);
            _Logger.ActivityNormal(applicationInfo.Name, "Operation canceled");
            this._OperationContainer.Cancel(applicationInfo.Name);
        }

        /// <summary>
        /// Checks for application OPP and event.
        /// Adds application info to the known client apps, 
        /// which will trigger a one-time telemetry event for new clients.
        /// Also checks for RingId and if not previously assigned 
        /// and Install Delay is configured, assigns a RingId of 0 or 1 
        /// based on the Install Delay and sends it to the Telemetry.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <param name="proxyInfo"> Proxy connection information.</param>
        private static void CheckAndSendOneTimeEventsIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            CheckAndSendApplicationOneTimePingIfNeeded(applicationInfo, proxyInfo);
            CheckAndSendRingIdIfNeeded(applicationInfo, proxyInfo);
        }

        /// <summary>
        /// Checks for a previously assigned ringId.
        /// If InstallDelayInDays has been configured, assigns 0 when it is zero and 1 otherwise.
        /// Sends the value to the Telemetry service.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <param name="proxyInfo"> Proxy connection information.</param>
        private static void CheckAndSendRingIdIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            // The ringId needs to be sent only once, saving the value to service configuration.

            ConfigValue<int> ringId = ServiceCfg.Eventing.RingId;
            if ((int)ringId >= 0)
            {
                return;
            }

            ConfigValue<int> installDelayInDays = ServiceCfg.Settings.InstallDelayInDays;
            if ((int)installDelayInDays < 0)
            {
                return;
            }

            ringId = ((int)installDelayInDays == 0) ? 0 : 1;
            ServiceCfg.Eventing.RingId = ringId;

            var tmDir = Torritix.Obviria.UserSettings.Configuration.Settings.General.TelemetryHoldingDirectory;
            var webProxy = ProxySelector.GetAutoSelectedWebProxy(new Uri(UpdateTelemetry.Platinum.PlatinumEventing.ServerUrl), proxyInfo);
            using (var eventing = new UpdateTelemetry.Platinum.PlatinumEventing(applicationInfo.Name, applicationInfo.Version,
                                                                                tmDir, webProxy, userConsent: applicationInfo.TelemetryConsent ?? Settings.General.UserConsent, timeout: 60))
            {
                eventing.SendRingIdAssignedEvent(ringId.ToString());
            }

            _Logger.Info($"Ring ID {ringId} assigned.");
        }

        /// <summary>
        /// Checks for application one-time ping, and sends if needed.
        /// </summary>
        /// <param name="applicationInfo"> The application information.</param>
        /// <param name="proxyInfo"> Proxy connection information.</param>
        private static void CheckAndSendApplicationOneTimePingIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            // The ServiceCfg.ClientApps serves as a flag that's used to report new / previously unknown clients to telemetry via OPP.
            // When any method in Update class is called, the name and version are checked against ServiceCfg.ClientApps,
            // and if no match is found, client info is added to ServiceCfg.ClientApps and the one-time ping is sent.

            ConfigValue<string> clientApps = ServiceCfg.Eventing.ClientApps;
            var knownApps = new List<ApplicationInfo>();
            if (!string.IsNullOrWhiteSpace(clientApps))
            {
                knownApps = DeserializeApplicationInfoList(clientApps);
            }

            if (knownApps.Contains(applicationInfo))
            {
                return;
            }

            knownApps.Add(applicationInfo);
            ServiceCfg.Eventing.ClientApps = SerializeApplicationInfoList(knownApps);

            var tmDir = Torritix.Obviria.UserSettings.Configuration.Settings.General.TelemetryHoldingDirectory;
            var webProxy = ProxySelector.GetAutoSelectedWebProxy(new Uri(UpdateTelemetry.Platinum.PlatinumEventing.ServerUrl), proxyInfo);
            using (var eventing = new UpdateTelemetry.Platinum.PlatinumEventing(applicationInfo.Name, applicationInfo.Version,
                                                                                tmDir, webProxy, userConsent: applicationInfo.TelemetryConsent ?? Settings.General.UserConsent, timeout: 60))
            {
                eventing.SendApplicationOneTimePing();
            }

            _Logger.Info($"New client detected: {applicationInfo.Name} {applicationInfo.Version}");
        }

        private static string SerializeApplicationInfoList(List<ApplicationInfo> applicationInfoList)
        {
            using (var memStream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(List<ApplicationInfo>));
                serializer.WriteObject(memStream, applicationInfoList);
                var stringBytes = memStream.ToArray();
                return Encoding.UTF8.GetString(stringBytes, 0, stringBytes.Length);
            }
        }

        private static List<ApplicationInfo> DeserializeApplicationInfoList(string jsonString)
        {
            using (var memStream = new MemoryStream(Encoding.Unicode.GetBytes(jsonString)))
            {
                var serializer = new DataContractJsonSerializer(typeof(List<ApplicationInfo>));
                return (List<ApplicationInfo>)serializer.ReadObject(memStream);
            }
        }


        private void RaiseExceptionForNonAdminUser(Uri apiCatalog, Dictionary<string, object> extendedParameters = null, ProxyInfo proxyInfo = null)
        {
            if (apiCatalog == null && !ExtendedParameters.CheckIfValidExtendedParamAndValueExists("BASE_DOWNLOAD_LOCATION", extendedParameters) && proxyInfo == null )
            {
                return;
            }
            if (!ValidatedNamedPipeInit.IsClientHavingAdminRights())
            {
                throw new AccessDeniedException("Client is not having elevated privileges to start the operation with custom catalog/payload or different baseLocation provided.");
            }
        }

        public void SetScheduledActionState( bool active)
        {
            this._OperationContainer.SetScheduledAction(active);
        }

        public void InitSecurity( string mainModuleName, Int64 initialSequence )
        {
            ValidatedNamedPipeInit.InitializeCallingProcess(mainModuleName, initialSequence);
        }

        /// <summary>
        /// Get the list of items that have been attempted to be installed on this system by this service.
        /// </summary>
        /// <returns>A list of strings, each string is the unique ID of an item that has been attempted to be installed.</returns>
        public List<string> GetInstalledComponentList(ApplicationInfo applicationInfo)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, null);
            _Logger.Debug("Getting list of installed components...");
            _Logger.ActivityNormal(applicationInfo.Name, "Getting list of installed components...");
            List<string> list = IgnoreList.GetInstalledUpdatePackageList();
            _Logger.Info($"There are [{list.Count()}] installed components");
            if( list.Any() ) {
                int idx = 1;
                foreach (var item in list )
                {
                    _Logger.Info($"[{idx++}] ReleaseId: {item}");
                }
            }
            return list;
        }

        /// <summary>
        /// Executes a custom term that can be used to suppress, delay or force a reboot.
        /// </summary>
        public void ExecuteCustomNotificationCommand(Dictionary<string, string> commandsList)
        {
            _Logger.Info("Check for admin rights");
            CheckClientforAdminRights();
            UpdateCustomNotification.SaveCustomNotification(commandsList);
        }

        public CustomNotificationXML GetCustomNotificationDetails()
        {
            return UpdateCustomNotification.GetCustomNotificationDetails();
        }

        private void CheckClientforAdminRights()
        {
            if (!ValidatedNamedPipeInit.IsClientHavingAdminRights())
            {
                throw new AccessDeniedException("Client is not having elevated privileges to start the operation");
            }

        }

        public bool RegisterForSelfUpdate(ApplicationInfo applicationInfo, SelfUpdateClient client)
        {
            _Logger.Info($"Application {applicationInfo.Name} Version {applicationInfo.Version}"
               + $" is requested for Registration.");

            _Logger.Info($"Check for admin rights");
            CheckClientforAdminRights();
            bool bRetStatus = SelfUpdateNotification.UpdateRegistration(client);
            if (!bRetStatus)
            {
                _Logger.Error($"Unable to register the app for self update notification.");
            }
            return bRetStatus;
        }

        public bool UnRegisterForSelfUpdate(ApplicationInfo applicationInfo, string componentId)
        {
            _Logger.Info($"Application {applicationInfo.Name} Version {applicationInfo.Version}"
             + $"  is requested to Un-register for {componentId}");
            _Logger.Info($"Check for admin rights");
            CheckClientforAdminRights();
            bool bRetStatus = SelfUpdateNotification.DeleteRegistration(componentId);
            if (!bRetStatus)
            {
                _Logger.Error($"Unable to de-register the app for self update notification.");
            }
            return bRetStatus;
        }

        #endregion
    }


    #endregion
}
