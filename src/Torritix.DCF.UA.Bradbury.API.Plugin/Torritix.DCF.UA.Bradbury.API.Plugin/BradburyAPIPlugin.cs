/*
 * Exposes the Bradbury update operations as a framework plugin by forwarding each public API call
 * to the static proxy in BradburyOperations. The applicable-updates, apply and download calls
 * first run a precheck that can skip the operation. Events raised on the proxy are caught by
 * private handlers and re-raised with this plugin as sender. The progress, catalog and self-update
 * handlers are attached in the constructor, but the telemetry handler is attached in OnStartPlugin
 * only after the Platinum client SDK plugin is found. Telemetry is then logged through that SDK
 * synchronously under a lock, and OnStopPlugin detaches handlers from the proxy and the SDK.
 */
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginLogging;
using Torritix.Client.Framework.Interfaces;
using Torritix.DCF.UA.Bradbury.API.Interfaces;
using Torritix.DCF.UA.Bradbury.API.Models;
using Torritix.DTM.Client.Platinum;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BradburyOperationAPI = Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations;


namespace Torritix.DCF.UA.Bradbury.API.Plugin
{
    [Plugin("{CCF985CD-2AAA-4048-94D9-BA515206DD0F}", "BradburyAPIPlugin", Description = "Bradbury Update Client APIs Plugin")]
    [PluginRequires(Id = "{42634013-56b7-49ee-a4d6-15f8b83185bb}")] // Added dependency on Platinum client sdk plugin.
    [Publisher(Name = "Torritix", Website = "https://www.torritix.example/", Support = "Torritix support")]
    [PublishedInterface(typeof(IBradburyAPIs))]
    public class BradburyAPIPlugin : IBradburyAPIs, IBase, IFrameworkPlugin, IAgentPlugin
    {
        private const string PLUGIN_NAME = "BradburyAPIPlugin";
        private const string PLUGIN_VERSION = "1.0.0";
        private const string PLUGIN_ID = "{CCF985CD-2AAA-4048-94D9-BA515206DD0F}";
        private const string PLUGIN_DESCRIPTION = "Bradbury Update Client APIs Plugin";
        private const string PUBLISHER_COMPANY = "Torritix";
        private const string PUBLISHER_WEBSITE = "https://www.torritix.example/";
        private const string PUBLISHER_SUPPORT = "Torritix support";

        /// <summary>
        /// Set in OnStartPlugin. It stays null before that call, and also when the plugin manager
        /// returns no IPlatinumClientSdk plugin.
        /// </summary>
        private IPlatinumClientSdk _platinumClientSdk;
        private readonly IAgent _agent;
        /// <summary>
        /// Client app id passed to the SDK's InitializeAsync on every telemetry event.
        /// </summary>
        private const string Bradbury_DTM_APP_ID = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Static logger shared by all instances, separate from the agent log the constructor
        /// writes to.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BradburyAPIPlugin));


        #region Constructor
        public BradburyAPIPlugin(IAgent agent)
        {
            _agent = agent;
            agent.CreateLog(PLUGIN_NAME, GetType()).Info("BradburyAPIPlugin - Constructed");


            // These are static proxy events, so the proxy keeps a reference to this instance until
            // the handlers are removed. OnStopPlugin removes the catalog and self-update handlers.
            BradburyOperationAPI.RaiseProgressChangedEventProxy += BradburyOperations_RaiseProgressChangedEvent;
            BradburyOperationAPI.CatalogChangedEventProxy += BradburyOperations_CatalogChangedEventHandler;
            BradburyOperationAPI.SelfUpdateNotificationEventProxy += BradburyOperation_SelfUpdateNotificationInfoEventHandler;

        }
        #endregion

        #region public event handlers

        /// <summary>
        /// EventHandler for sending catalog operation or update operation events
        /// </summary>
        private event System.EventHandler<OperationProgressChangedEventArgs> _RaiseProgressChangedEvent;
        /// <summary>
        /// EventHandler for sending DTM transmission operation or update operation events
        /// </summary>
        private event System.EventHandler<TelemetryEvent> _TelemetryEvent;

        /// <summary>
        /// lock object to be acquired when catalog operation event is fired.
        /// </summary>
        private readonly object _ProgressEventLock = new object();
        /// <summary>
        /// lock object to be acquired when telemetry event is fired.
        /// </summary>
        private readonly object _TelemetryEventLock = new object();

        #endregion

        #region Public Events

        /// <summary>
        /// A wrapper for catalog operation event. On receiving an event from Bradbury, this event is
        /// fired to interested consumers.
        /// </summary>
        public event System.EventHandler<OperationProgressChangedEventArgs> RaiseProgressChangedEvent
        {
            // Takes the same lock as BradburyOperations_RaiseProgressChangedEvent, so adding or
            // removing a subscriber waits while a progress event is being delivered.
            add { lock (this._ProgressEventLock) { _RaiseProgressChangedEvent += value; } }
            remove { lock (this._ProgressEventLock) { _RaiseProgressChangedEvent -= value; } }

        }

        /// <summary>
        /// A wrapper for update operation DTM event.
        /// </summary>
        public event System.EventHandler<TelemetryEvent> TelemetryEvent
        {
            // Shares its lock with BradburyOperations_TelemetryEvents, so subscription changes
            // wait while a telemetry event is being logged.
            add { lock (this._TelemetryEventLock) { _TelemetryEvent += value; } }
            remove { lock (this._TelemetryEventLock) { _TelemetryEvent -= value; } }

        }
        /// <summary>
        /// Catalog change event
        /// </summary>
        public event System.EventHandler CatalogChangedEvent;


        /// <summary>
        /// Self update notification event.
        /// </summary>
        public event System.EventHandler<SelfUpdateNotificationInfo> SelfUpdateNotification;

        #endregion

        #region Event fired from Bradbury

        /// <summary>
        /// Re-raises proxy progress events with this plugin as sender. Subscribers run while
        /// _ProgressEventLock is held, so a slow subscriber delays later progress events and any
        /// add or remove on RaiseProgressChangedEvent.
        /// </summary>
        private void BradburyOperations_RaiseProgressChangedEvent(object sender, OperationProgressChangedEventArgs e)
        {
          
            lock (this._ProgressEventLock)
            {
                /*Make a temporary copy of the event to avoid possibility of 
                * a race condition if the last subscriber unsubscribes  
                * immediately after the null check and before the event is raised.*/
                var handler = _RaiseProgressChangedEvent;
                if (handler != null)
                {
                    handler(this, e);
                }

            }
        }

        /// <summary>
        /// This method will listen to Catalog Change Event and raise event to Consumer Application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BradburyOperations_CatalogChangedEventHandler(object sender, EventArgs e)
        {
           

            // The null-conditional reads the delegate once, so a subscriber removed between the
            // check and the call cannot cause a null dereference. No lock is taken here, unlike
            // the progress path.
            CatalogChangedEvent?.Invoke(this, e);
        }

        private void BradburyOperation_SelfUpdateNotificationInfoEventHandler(object sender, SelfUpdateNotificationInfo e)
        {
           

            // Forwards the notification unchanged; only the sender is replaced.
            SelfUpdateNotification?.Invoke(this, e);
        }

        /// <summary>
        /// Attached only in OnStartPlugin after the SDK was found, so _platinumClientSdk is
        /// non-null here. The steps run in order: initialize, log the event to get a transmission
        /// id, read that transmission's status, then subscribe to its updates. Each call is blocked
        /// on, so the thread that raised the event waits for the whole sequence while holding
        /// _TelemetryEventLock.
        /// </summary>
        private void BradburyOperations_TelemetryEvents(object sender, TelemetryEvent telemetryEvent)
        {
            lock (this._TelemetryEventLock)
            {
                try
                {
                    _Logger.Info("BradburyAPIPlugin: Received Telemetry Event.DTM Initializing.");
                    // InitializeAsync runs on every telemetry event, not once at start.
                    _platinumClientSdk.InitializeAsync(new ClientAppId(new Guid(Bradbury_DTM_APP_ID))).Wait();

                    _Logger.Info("DTM initialized successfully.");
                    var transissionId = _platinumClientSdk
                        .LogEventAsync(telemetryEvent.EventTag, telemetryEvent.EventInfo, DataClassificationId.UserKnown)
                        .Result;
                    _Logger.Info($"Transmission ID {transissionId}");
                    var status = _platinumClientSdk.GetTransmissionStatusAsync(transissionId).Result;
                    _platinumClientSdk.SubscribeToTransmissionUpdatesAsync(transissionId);
                    _Logger.Info($"Transmission Status {status.State}");

                }
                catch (Exception e)
                {
                    // Any failure, including an AggregateException from Wait or Result, is logged
                    // at Info level and swallowed, so the proxy never sees telemetry errors.
                    _Logger.Info($"Error in TriggerDTMPlatinumTelemetryEvent: {e}");
                }
            }

        }
        #endregion

        #region IAgentPlugin Members
        /// <summary>
        /// Builds the plugin identity from the constants; PLUGIN_VERSION fills both the plugin and
        /// the API version fields.
        /// </summary>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            var pluginInfo = new AgentPluginInfo
            {
                PluginName = PLUGIN_NAME,
                PluginGuid = new Guid(PLUGIN_ID),
                PluginVersion = PLUGIN_VERSION,
                PluginApiVersion = PLUGIN_VERSION,
                PluginDescription = PLUGIN_DESCRIPTION
            };

            return pluginInfo;
        }

        #endregion
        #region BradburyAPIs

        /// <summary>
        /// Passes straight through to the proxy with no precheck.
        /// </summary>
        public Task<CurrentProgressInfo> CheckServiceStateAsync()
        {
            return Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.CheckServiceStateAsync();
        }

        public async Task GetApplicableUpdatesDataAsync(
            string clientRequestID,
            ApplicationInfo appinfo,
            ProxyInfo proxyCredentials = null,
            Uri catalogLocation = null,
            Dictionary<string, object> extendedParameters = null)
        {
            // When the precheck returns false, the task completes without running the operation
            // and without an error. The returned task alone cannot tell a skipped call from a
            // finished one.
            var continueToilLaunchCheck = Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.GetApplicableUpdatesDataAsyncPrecheck(
            clientRequestID,
            appinfo,
            proxyCredentials,
            catalogLocation,
            extendedParameters);

            if (continueToilLaunchCheck)
            {
                await Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.GetApplicableUpdatesDataAsync(
                   clientRequestID,
                   appinfo,
                   proxyCredentials,
                   catalogLocation,
                   extendedParameters);
            }
        }

        public async Task ApplyUpdatesAsync(string clientRequestID,
            ApplicationInfo appinfo,
            List<TorritixUpdatePackageInfo> updateComponents,
            ProxyInfo proxyCredentials = null,
            Uri catalogLocation = null,
            Dictionary<string, object> extendedParameters = null)
        {
            // Same precheck-then-run pattern as GetApplicableUpdatesDataAsync, with the component
            // list passed to both steps.
            var continueToilLaunchCheck = Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.ApplyUpdatesAsyncPrecheck(
               clientRequestID,
               appinfo,
               updateComponents,
               proxyCredentials,
               catalogLocation,
               extendedParameters);

            if (continueToilLaunchCheck)
            {
                await Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.ApplyUpdatesAsync(
                    clientRequestID,
                    appinfo,
                    updateComponents,
                    proxyCredentials,
                    catalogLocation,
                    extendedParameters);
            }
        }

        public async Task DownloadUpdatesAsync(string clientRequestID,
            ApplicationInfo appinfo,
            List<TorritixUpdatePackageInfo> updateComponents,
            ProxyInfo proxyCredentials = null,
            Uri catalogLocation = null,
            Dictionary<string, object> extendedParameters = null)
        {
            // Same precheck-then-run pattern; the download runs only when the precheck returns
            // true.
            var continueToilLaunchCheck = Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.DownloadUpdatesAsyncPrecheck(
               clientRequestID,
               appinfo,
               updateComponents,
               proxyCredentials,
               catalogLocation,
               extendedParameters);

            if (continueToilLaunchCheck)
            {
                await Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.DownloadUpdatesAsync(
                    clientRequestID,
                     appinfo,
                     updateComponents,
                     proxyCredentials,
                     catalogLocation,
                     extendedParameters);
            }


        }

        /// <summary>
        /// The proxy's task is returned as is, so its faults and cancellation reach the caller
        /// directly.
        /// </summary>
        public Task<DateTime> GetLastCheckForUpdateAsync(string clientRequestID, ApplicationInfo appinfo)
        {
            return Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.GetLastCheckForUpdate(clientRequestID, appinfo);
        }

        public Task<List<string>> GetInstalledComponentListAsync(string clientRequestID, ApplicationInfo appinfo)
        {
            return Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.GetInstalledComponentList(clientRequestID, appinfo);
        }

        public Task CancelCurrentOperationAsync(string clientRequestID, ApplicationInfo appinfo)
        {
            return Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.CancelCurrentOperation(clientRequestID, appinfo);
        }

        public Task<bool> RegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, SelfUpdateClient client)
        {
            return Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.RegisterForSelfUpdate(clientRequestID, appinfo, client);
        }

        public Task<bool> UnRegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, string componentId)
        {
            return Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.UnRegisterForSelfUpdate(clientRequestID, appinfo, componentId);
        }

        #endregion
        #region IFrameworkPlugin Members
        /// <summary>
        /// Resolves the SDK before attaching the telemetry handler, so telemetry is never handled
        /// without an SDK to log through.
        /// </summary>
        public void OnStartPlugin()
        {
            try
            {
                _platinumClientSdk = _agent.PluginManager.FindPluginByType(typeof(IPlatinumClientSdk)) as IPlatinumClientSdk;
                if (_platinumClientSdk != null)
                {
                    // Removing before adding keeps a second OnStartPlugin call from attaching a
                    // handler twice, which would log each status update or telemetry event twice.
                    _platinumClientSdk.TransmissionStatusUpdated -= PlatinumClientSdk_TransmissionStatusUpdated;
                    _platinumClientSdk.TransmissionStatusUpdated += PlatinumClientSdk_TransmissionStatusUpdated;

                    Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.TelemetryEventProxy -= BradburyOperations_TelemetryEvents;
                    Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.TelemetryEventProxy += BradburyOperations_TelemetryEvents;
                }
                else
                {
                    if (_platinumClientSdk == null)
                        _Logger.Error("IPlatinumClientSdk Plugin not found.");
                    else
                        _Logger.Error("Plugin not found.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so OnStartPlugin does not throw from
                // this block.
                _Logger.Error($"Error starting the plugin: {ex}");
            }
        }

        private void PlatinumClientSdk_TransmissionStatusUpdated(object sender, TransmissionUpdatedEventArgs e)
        {
            // Only logs the update; status changes are not forwarded to consumers.
            _Logger.Info($"Transmission Status Updated.ID: {e.Status.Id}, Status: {e.Status.State}, Transmitter: {e.Status.Transmitter}");

        }

        /// <summary>
        /// Detaches handlers from the static proxy and from the SDK. The null check covers the case
        /// where OnStartPlugin found no SDK.
        /// </summary>
        public void OnStopPlugin()
        {
            Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.CatalogChangedEventProxy -= BradburyOperations_CatalogChangedEventHandler;
            Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.SelfUpdateNotificationEventProxy -= BradburyOperation_SelfUpdateNotificationInfoEventHandler;
            Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.BradburyOperations.TelemetryEventProxy -= BradburyOperations_TelemetryEvents;
            if (_platinumClientSdk != null)
                _platinumClientSdk.TransmissionStatusUpdated -= PlatinumClientSdk_TransmissionStatusUpdated;
        }
        #endregion
    }
}
