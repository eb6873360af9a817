/*
 * Forwards scan, download, apply, cancel and self-update requests to an update service, using a
 * new UpdateClient for each call and converting between the plugin's model types and the service
 * library's types. Each long operation has a matching Precheck method. The precheck walks the
 * shared ServiceStateMonitor's state in a fixed order and reports the first blocking reason as a
 * single progress event. During a scan, download or apply, a per-call handler copies monitor
 * progress into one reused args object and re-raises it, then raises it a last time with the
 * result or error. A static token source and the result properties are class-wide state, and
 * monitor notifications become catalog, self-update and telemetry events.
 */
using AsimovConfiguration = Torritix.Obviria.Configuration;
using AsimovExecution = Torritix.Obviria.Execution;
using AsimovFrameworkCore = Torritix.Obviria.FrameworkCore;
using AsimovLogger = Torritix.Obviria.Logger;
using AsimovUpdateClient = Torritix.Obviria.UpdateClient;
using AsimovUpdate = Torritix.Obviria.Update;
using AsimovUserSettings = Torritix.Obviria.UserSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using BradburyModel = Torritix.DCF.UA.Bradbury.API.Models;
using BradburyPluginProxyService = Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.Service;
using Torritix.DCF.UA.Bradbury.API.Models;
using System.Windows;
using System.Security;
using static Torritix.Obviria.Configuration.ServiceStateMonitor;
using Microsoft.Win32;

namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    /// <summary>
    /// Represents Bradbury Operations for UWP
    /// </summary>
    public class BradburyOperations
    {
        #region Constructor

        /// <summary>
        /// Initializer
        /// </summary>
        static BradburyOperations()
        {
            // Runs once, before the first use of any static member. Static field initializers such
            // as _monitor and _Logger have already run by this point, so the subscription below
            // has a monitor to attach to. The configuration manager is pointed at a cache provider
            // over the service storage before any operation can read configuration.
            BradburySubAgentLogger.Default();
            //This would configure asimov config provider.
            AsimovConfiguration.ConfigManager.Configure(typeof(BradburyPluginProxyService.ServiceProperties),
                new AsimovConfiguration.Provider.CacheProvider(BradburyPluginProxyService.ServiceStorage.ServiceRegistryStorage));
            // The notification handler stays attached for the lifetime of the process, because no
            // code here removes it. Catalog, self-update and telemetry notifications therefore
            // reach subscribers even when no operation is running.
            _monitor.NotificationEvent += SSMNotificationEventHandler;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Guards _RaiseProgressChangedEventProxy. It is taken by the add and remove accessors and
        /// around every raise, so a subscriber being added or removed on another thread waits until
        /// an invocation in progress returns.
        /// </summary>
        private static readonly object _ProgressEventLock = new object();

        /// <summary>
        /// Serializes changes to _TelemetryEventProxy made through the TelemetryEventProxy
        /// accessors.
        /// </summary>
        private static readonly object _TelemetryEventLock = new object();

        private static readonly AsimovLogger.ILog _Logger = AsimovLogger.LogManager.GetLogger(typeof(BradburyOperations));

        /// <summary>
        /// Single client-side monitor shared by every operation. Its CurrentServiceState,
        /// IsBlocked, IsBusy and IsAvailable drive the prechecks. Its StateChangedEvent and
        /// ProgressChangedEvent are subscribed only for the duration of each scan, download or
        /// apply.
        /// </summary>
        private static AsimovConfiguration.ServiceStateMonitor _monitor = AsimovConfiguration.StateMonitorFactory.CreateClientInstance();

        /// <summary>
        /// Holds the token source of the running operation so MonitorStateChangedEvent can cancel
        /// it. Each long operation assigns its own source and resets this to null in its finally
        /// block, so with overlapping calls it refers to whichever call assigned it last.
        /// </summary>
        private static CancellationTokenSource CancellationTokenSource = null;

        /// <summary>
        /// Backing delegate for RaiseProgressChangedEventProxy. It is raised with a null sender
        /// because the class is static, and always while holding _ProgressEventLock.
        /// </summary>
        private static event EventHandler<BradburyModel.OperationProgressChangedEventArgs> _RaiseProgressChangedEventProxy = null;

        /// <summary>
        /// Backing delegate for TelemetryEventProxy, raised from SSMNotificationEventHandler when a
        /// DTPTelemetryEvent notification arrives.
        /// </summary>
        private static event EventHandler<BradburyModel.TelemetryEvent> _TelemetryEventProxy = null;

        #endregion

        #region Public events

        /// <summary>
        /// Progress notification event.
        /// </summary>
        public static event EventHandler<BradburyModel.OperationProgressChangedEventArgs> RaiseProgressChangedEventProxy
        {
            // Explicit accessors replace the compiler-generated ones so that subscribing and
            // unsubscribing use the same lock as raising.
            add
            {
                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEventProxy += value;
                }
            }
            remove
            {
                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEventProxy -= value;
                }
            }
        }

        /// <summary>
        /// Raised with a deserialized TelemetryEvent for each DTPTelemetryEvent notification from
        /// the monitor; subscription changes go through _TelemetryEventLock.
        /// </summary>
        public static event EventHandler<BradburyModel.TelemetryEvent> TelemetryEventProxy
        {
            add
            {
                lock (_TelemetryEventLock)
                {
                    _TelemetryEventProxy += value;
                }
            }
            remove
            {
                lock (_TelemetryEventLock)
                {
                    _TelemetryEventProxy -= value;
                }
            }
        }

        /// <summary>
        /// Field-like event with compiler-generated accessors, raised with EventArgs.Empty when the
        /// monitor reports CatalogChanged.
        /// </summary>
        public static event EventHandler CatalogChangedEventProxy;

        /// <summary>
        /// Raised with the JSON payload of a self-update notification, deserialized into
        /// SelfUpdateNotificationInfo.
        /// </summary>
        public static event EventHandler<BradburyModel.SelfUpdateNotificationInfo> SelfUpdateNotificationEventProxy;

        #endregion
        #region Private properties
        /// <summary>
        /// These six properties hold the raw service-library result of the latest scan, apply and
        /// download, each next to its model-type conversion. They are static, so each new call of
        /// the same operation overwrites them. The public methods return only the model versions.
        /// </summary>
        private static AsimovUpdate.ExtendedApplicableUpdatesData ApplicableUpdatesExtendendScanData { get; set; }

        /// <summary>
        /// Reset to null at the start of GetApplicableUpdatesDataAsync, so it stays null when the
        /// scan fails before the conversion.
        /// </summary>
        private static BradburyModel.ExtendedApplicableUpdatesData ApplicableUpdatesExtendendScanDataModel { get; set; }

        private static AsimovUpdate.ExtendedUpdatesApplyResult UpdatesApplyResults { get; set; }

        /// <summary>
        /// Reset to null at the start of ApplyUpdatesAsync and returned from it, whether the apply
        /// succeeded or not.
        /// </summary>
        private static BradburyModel.ExtendedUpdatesApplyResult UpdatesApplyResultsModel { get; set; }

        private static AsimovUpdate.UpdatesDownloadResult UpdatesDownloadResult { get; set; }

        /// <summary>
        /// Reset to null at the start of DownloadUpdatesAsync and returned from it, whether the
        /// download succeeded or not.
        /// </summary>
        private static BradburyModel.UpdatesDownloadResult UpdatesDownloadResultModel { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Api to check GetApplicableUpdatesAsync service state blocking condition.
        /// </summary>
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>
        /// <param name="appInfo">Application info for registering with Bradbury Service</param>
        /// <param name="proxyCredentials">Optional proxy credentials. Provide proxy URL and credentials if applicable, or use defaults</param>
        /// <param name="catalogLocation">Optional location of catalog file, if different from default</param>
        /// <param name="extendedParameters">extended parameters as a key/value pair</param>
        /// <returns></returns>
        public static bool GetApplicableUpdatesDataAsyncPrecheck(string clientRequestID,
                                              BradburyModel.ApplicationInfo appInfo,
                                              BradburyModel.ProxyInfo proxyCredentials = null,
                                              Uri catalogLocation = null,
                                              System.Collections.Generic.Dictionary<string, object> extendedParameters = null)
        {
            _Logger.Info($"Started Operation Name = GetApplicableUpdatesDataAsyncPrecheck, Owner = {appInfo.Name}, Version = {appInfo.Version}");
            // _pc is the only args object this precheck raises. It gets the caller's request ID
            // and owner up front so an error report carries them. GetProgress later keeps this
            // owner instead of parsing one from the monitor's text.
            OperationProgressChangedEventArgs _pc = new OperationProgressChangedEventArgs();
            _pc.ClientRequestID = clientRequestID;
            _pc.OperationInfo = new BradburyModel.OperationInfo() { Owner = appInfo.Name };
            // Starts true and becomes false either when the service is merely unavailable or when
            // any check throws.
            bool isPrecheckSuccessful = true;
            try
            {

                // Whitespace-only request IDs are rejected here. ApplyUpdatesAsyncPrecheck and
                // DownloadUpdatesAsyncPrecheck reject only null or empty ones.
                if (string.IsNullOrWhiteSpace(clientRequestID) || appInfo == null || string.IsNullOrWhiteSpace(appInfo.Name))
                {
                    throw new System.ArgumentException("Incorrect input for app info or client request ID.");
                }
                // Runs before any state check, so a failure here goes to the catch below and is
                // reported like a blocked state.
                BradburyPluginProxyService.ServiceManager.CheckServiceAvailability();
                // The checks run in a fixed order and the first match wins: reboot pending, self
                // update, chained update, blocked, busy. For example, if IsSelfUpdate is true and
                // IsBusy is also true, SelfUpdateException is thrown. IsRebootNeeded, IsSelfUpdate
                // and IsChainedUpdate come from ServiceStateMonitor through the using static
                // directive.
                if (IsRebootNeeded(_monitor.CurrentServiceState))
                {
                    throw new Asimov.Update.RebootPendingException($"A reboot is pending to apply the previous update. CurrentServiceState: {_monitor.CurrentServiceState} Owner: {appInfo.Name} Version: {appInfo.Version}");
                }
                if (IsSelfUpdate(_monitor.CurrentServiceState))
                {
                    // GetProgress fills _pc with the monitor's current operation details and
                    // returns them as text. The text is embedded in the exception message, so the
                    // log shows what the service is doing.
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.FrameworkCore.SelfUpdateException("Service is blocked for applying self update." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }
                if (IsChainedUpdate(_monitor.CurrentServiceState))
                {
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.FrameworkCore.ChainedUpdateException("Service is blocked for applying chained update." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }
                // A blocked state puts no progress details in its message, unlike self update,
                // chained update and busy.
                if (_monitor.IsBlocked)
                {
                    throw new Asimov.FrameworkCore.ServiceBlockedException($"Service is blocked for OOBE or Starting or Stopping or ShuttingDown. CurrentServiceState: {_monitor.CurrentServiceState} Owner: {appInfo.Name} Version: {appInfo.Version}");
                }
                // Busy is tested after blocked, so a state that is both blocked and busy reports
                // ServiceBlockedException.
                if (_monitor.IsBusy)
                {
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.Update.ServiceBusyException("Service currently busy." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }

                // An unavailable service that is neither blocked nor busy yields false without
                // throwing, so no progress event is raised for this case.
                if (!_monitor.IsAvailable)
                {
                    isPrecheckSuccessful = false;
                }
                // Reached only when no check threw, and records whether the service was available.
                _Logger.Info($"Operation Name = GetApplicableUpdatesDataAsyncPrecheck, Owner = {appInfo.Name}, Version = {appInfo.Version}, isPrecheckSuccessful = {isPrecheckSuccessful}");
            }
            catch (Exception ex)
            {
                // Argument errors are marked recoverable because the caller can correct its input.
                // Every other failure uses setErrorInfo's default for isRecoverable.
                if (ex is ArgumentException)
                {
                    Helper.setErrorInfo("GetApplicableUpdatesDataAsyncPrecheck", _pc, appInfo, ex, ex.Message, isRecoverable: true);
                }
                else
                {
                    Helper.setErrorInfo("GetApplicableUpdatesDataAsyncPrecheck", _pc, appInfo, ex, ex.Message);
                }
                isPrecheckSuccessful = false;
                // Refreshes _pc from the monitor after the error info is set; the returned text is
                // not needed here. The owner set at the start survives, because GetProgress parses
                // an owner only when OperationInfo.Owner is null.
                GetProgress(clientRequestID, _pc);
                // The failed precheck is reported to subscribers once, with a null sender, before
                // false is returned.
                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEventProxy?.Invoke(null, _pc);
                }
                
            }
            // False either from an unavailable service or from any exception. True only when every
            // check passed and the monitor reports available.
            return isPrecheckSuccessful;
        }

        /// <summary>
        /// Api to get available updates for the current system
        /// </summary>
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>
        /// <param name="appInfo">Application info for registering with Bradbury Service</param>
        /// <param name="proxyCredentials">Optional proxy credentials. Provide proxy URL and credentials if applicable, or use defaults</param>
        /// <param name="catalogLocation">Optional location of catalog file, if different from default</param>
        /// <param name="extendedParameters">extended parameters as a key/value pair</param>
        /// <returns></returns>
        public static async Task<BradburyModel.ExtendedApplicableUpdatesData> GetApplicableUpdatesDataAsync(string clientRequestID,
                                              BradburyModel.ApplicationInfo appInfo,
                                              BradburyModel.ProxyInfo proxyCredentials = null,
                                              Uri catalogLocation = null,
                                              System.Collections.Generic.Dictionary<string, object> extendedParameters = null)
        {
            _Logger.Info($"Started operation Operation Name = GetApplicableUpdatesDataAsync, Owner = {appInfo.Name}, Version = {appInfo.Version}");
            // Logs null update components because a scan takes none. LogParameters masks the
            // password-related keys in extendedParameters.
            LogParameters(clientRequestID, null, proxyCredentials, catalogLocation, extendedParameters);
            // Cleared first, so a failure before the conversion returns null rather than the
            // previous scan's result.
            ApplicableUpdatesExtendendScanDataModel = null;

            // One args object lives for the whole call. Every progress notification mutates and
            // re-raises it, and the finally block raises it a last time with the result or the
            // error.
            var operationProgressChangedEventArgs = new OperationProgressChangedEventArgs();
            // The lambda is held in a variable so the same delegate can be removed in the finally
            // block. It captures the request ID, appInfo and the shared args object.
            EventHandler<AsimovConfiguration.OperationProgressChangedEventArgs> progressChangedHandler = (sender, args) =>
            {
                ProgressChangeDetails(clientRequestID, appInfo, args, operationProgressChangedEventArgs);
            };

            try
            {
                // The token is handed to the update client and published through the static
                // CancellationTokenSource, so a service stop can cancel the scan.
                using (var tokenSource = new System.Threading.CancellationTokenSource())
                {
                    // A new client for each call, built from appInfo converted to the service
                    // library's ApplicationInfo. The inner finally disposes it whether or not the
                    // scan succeeds.
                    var updateClient = new AsimovUpdateClient.UpdateClient(Extensions<BradburyModel.ApplicationInfo, AsimovUpdate.ApplicationInfo>.Cast(appInfo));

                    try
                    {
                        CancellationTokenSource = tokenSource;
                        // Handlers are attached only after the token source is published, because
                        // MonitorStateChangedEvent cancels through CancellationTokenSource.
                        _monitor.StateChangedEvent += MonitorStateChangedEvent;
                        _monitor.ProgressChangedEvent += progressChangedHandler;

                        //Progress notification
                        var progress = new Progress<AsimovUpdate.OperationProgress>();

                        // Passwords inside extendedParameters go through
                        // Encryption.EncryptPasswords before the dictionary is handed to the
                        // client.
                        Encryption.EncryptPasswords(extendedParameters, false);

                        // The client call is blocked on with .Result inside Task.Run, keeping the
                        // caller's thread free. A failure surfaces as an AggregateException, which
                        // the outer catch receives. ConfigureAwait(false) lets the rest of the
                        // method continue on a pool thread rather than a captured context.
                        await Task.Run(() =>
                        {
                            // The raw result is stored in the static property that the conversion
                            // below reads.
                            ApplicableUpdatesExtendendScanData = updateClient.GetApplicableUpdatesDataAsync(tokenSource.Token, progress, null,
                                                                            CastAndEncryptProxyInfo(proxyCredentials), catalogLocation, extendedParameters, false).Result;

                            return ApplicableUpdatesExtendendScanData;
                        }).ConfigureAwait(false);

                        ApplicableUpdatesExtendendScanDataModel = Extensions<AsimovUpdate.ExtendedApplicableUpdatesData, BradburyModel.ExtendedApplicableUpdatesData>.Cast(ApplicableUpdatesExtendendScanData);
                        // PdkUpdates gets its own list conversion, which is assigned over whatever
                        // the first conversion put in that property.
                        ApplicableUpdatesExtendendScanDataModel.PdkUpdates = Extensions<List<AsimovUpdate.TorritixUpdatePackageInfo>, List<BradburyModel.TorritixUpdatePackageInfo>>.Cast(ApplicableUpdatesExtendendScanData.PdkUpdates);
                        // Adds up-to-date components, diagnostic messages and failed catalogs to
                        // the model's ExtendedResults. It must run after the model exists because
                        // it writes into ApplicableUpdatesExtendendScanDataModel.
                        SetScanResultValues(ApplicableUpdatesExtendendScanData);

                        operationProgressChangedEventArgs.ExtendedApplicableUpdatesData = ApplicableUpdatesExtendendScanDataModel;
                        // Marks the shared args as the closing notification; the finally block
                        // raises it.
                        operationProgressChangedEventArgs.IsFinalResponse = true;
                        _Logger.Info($"Operation Completed Operation Name = GetApplicableUpdatesDataAsync, Owner = {appInfo.Name}, Version = {appInfo.Version}");

                    }
                    finally
                    {
                        // Disposed even if the scan or conversion throws. The token source is
                        // disposed when the using block ends, just after this.
                        updateClient?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is turned into error details on the shared args by
                // Helper.HandleException instead of being propagated. The method then returns
                // whatever the model property holds.
                Helper.HandleException(_monitor, "GetApplicableUpdatesDataAsync", operationProgressChangedEventArgs, clientRequestID, appInfo, e, "The request failed to complete.");
            }
            finally
            {
                // Raised in every outcome, so subscribers always get a closing notification. Here
                // it happens before the monitor handlers are removed.
                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEventProxy?.Invoke(null, operationProgressChangedEventArgs);
                }
                _monitor.StateChangedEvent -= MonitorStateChangedEvent;
                _monitor.ProgressChangedEvent -= progressChangedHandler;
                // Cleared so a later state change no longer reaches this call's token source,
                // which the using block has already disposed.
                CancellationTokenSource = null;
            }

            return ApplicableUpdatesExtendendScanDataModel;
        }

        /// <summary>
        /// Api to check ApplyUpdatesAsync service state blocking condition.
        /// </summary>
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>
        /// <param name="appInfo">Application info for registering with Bradbury Service</param>
        /// <param name="updateComponents">The update components to be applied to the system</param>
        /// <param name="proxyCredentials">Optional proxy credentials. Provide proxy URL and credentials if applicable, or use defaults</param>
        /// <param name="catalogLocation">Optional location of catalog file, if different from default</param>
        /// <param name="extendedParameters">extended parameters as a key/value pair</param>
        /// <returns></returns>
        public static bool ApplyUpdatesAsyncPrecheck(string clientRequestID,
                                        BradburyModel.ApplicationInfo appInfo,
                                        List<BradburyModel.TorritixUpdatePackageInfo> updateComponents,
                                        BradburyModel.ProxyInfo proxyCredentials = null,
                                        Uri catalogLocation = null,
                                        System.Collections.Generic.Dictionary<string, object> extendedParameters = null)
        {
            _Logger.Info($"Started operation Operation Name = ApplyUpdatesAsyncPrecheck, Owner = {appInfo.Name}, Version = {appInfo.Version}");
            // Same sequence as GetApplicableUpdatesDataAsyncPrecheck, plus a check that at least
            // one update component is supplied.
            OperationProgressChangedEventArgs _pc = new OperationProgressChangedEventArgs();
            _pc.ClientRequestID = clientRequestID;
            _pc.OperationInfo = new BradburyModel.OperationInfo() { Owner = appInfo.Name };

            bool isPrecheckSuccessfull = true;

            try
            {
                // Only null or empty request IDs are rejected here; a whitespace ID passes.
                if (string.IsNullOrEmpty(clientRequestID) || appInfo == null || string.IsNullOrWhiteSpace(appInfo.Name))
                {
                    throw new System.ArgumentException("Incorrect input for app info or client request ID.");
                }
                // A null or empty component list is an argument error. It is reported as
                // recoverable, and the service is never contacted.
                if (updateComponents == null || updateComponents.Count <= 0)
                {
                    throw new System.ArgumentException("There are no updates to be processed.");
                }

                BradburyPluginProxyService.ServiceManager.CheckServiceAvailability();

                // Same first-match order as the scan precheck: reboot pending, self update,
                // chained update, blocked, busy, then availability.
                if (IsRebootNeeded(_monitor.CurrentServiceState))
                {
                    throw new Asimov.Update.RebootPendingException($"A reboot is pending to apply the previous update. CurrentServiceState: {_monitor.CurrentServiceState} Owner: {appInfo.Name} Version: {appInfo.Version}");
                }
                if (IsSelfUpdate(_monitor.CurrentServiceState))
                {
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.FrameworkCore.SelfUpdateException("Service is blocked for applying self update." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }
                if (IsChainedUpdate(_monitor.CurrentServiceState))
                {
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.FrameworkCore.ChainedUpdateException("Service is blocked for applying chained update." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }
                if (_monitor.IsBlocked)
                {
                    throw new Asimov.FrameworkCore.ServiceBlockedException($"Service is blocked for OOBE or Starting or Stopping or ShuttingDown. CurrentServiceState: {_monitor.CurrentServiceState} Owner: {appInfo.Name} Version: {appInfo.Version}");
                }
                if (_monitor.IsBusy)
                {
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.Update.ServiceBusyException("Service currently busy." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }
                // Unavailable without being blocked or busy: false is returned and no event is
                // raised.
                if (!_monitor.IsAvailable)
                {
                    isPrecheckSuccessfull = false;
                }
                _Logger.Info($"Operation Name = ApplyUpdatesAsyncPrecheck, Owner = {appInfo.Name}, Version = {appInfo.Version}, isPrecheckSuccessful = {isPrecheckSuccessfull}");

            }
            catch (Exception ex)
            {
                // Marked recoverable only for the two argument errors above.
                if (ex is ArgumentException)
                {
                    Helper.setErrorInfo("ApplyUpdatesAsyncPrecheck", _pc, appInfo, ex, ex.Message, isRecoverable: true);
                }
                else
                {
                    Helper.setErrorInfo("ApplyUpdatesAsyncPrecheck", _pc, appInfo, ex, ex.Message);
                }
                isPrecheckSuccessfull = false;
                // Refreshes _pc from the monitor, keeping the owner taken from appInfo, before the
                // single raise below.
                GetProgress(clientRequestID, _pc);
                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEventProxy?.Invoke(null, _pc);
                }
            }

            return isPrecheckSuccessfull;

        }

        /// <summary>
        /// Api to Apply given updates to the system
        /// </summary>
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>
        /// <param name="appInfo">Application info for registering with Bradbury Service</param>
        /// <param name="updateComponents">The update components to be applied to the system</param>
        /// <param name="proxyCredentials">Optional proxy credentials. Provide proxy URL and credentials if applicable, or use defaults</param>
        /// <param name="catalogLocation">Optional location of catalog file, if different from default</param>
        /// <param name="extendedParameters">extended parameters as a key/value pair</param>
        /// <returns></returns>
        public static async Task<BradburyModel.ExtendedUpdatesApplyResult> ApplyUpdatesAsync(string clientRequestID,
                                        BradburyModel.ApplicationInfo appInfo,
                                        List<BradburyModel.TorritixUpdatePackageInfo> updateComponents,
                                        BradburyModel.ProxyInfo proxyCredentials = null,
                                        Uri catalogLocation = null,
                                        System.Collections.Generic.Dictionary<string, object> extendedParameters = null)
        {
            _Logger.Info($"Started operation Operation Name = ApplyUpdatesAsync, Owner = {appInfo.Name}, Version = {appInfo.Version}");
            // Logs the components as ReleaseId : Name pairs along with the other inputs.
            LogParameters(clientRequestID, updateComponents, proxyCredentials, catalogLocation, extendedParameters);
            // Cleared so a failure before the conversion returns null.
            UpdatesApplyResultsModel = null;
            var operationProgressChangedEventArgs = new OperationProgressChangedEventArgs();
            // Captures the request ID, appInfo and the shared args, so each monitor progress
            // update mutates and re-raises that same object.
            EventHandler<AsimovConfiguration.OperationProgressChangedEventArgs> progressChangedHandler = (sender, args) =>
            {
                ProgressChangeDetails(clientRequestID, appInfo, args, operationProgressChangedEventArgs);
            };
            try
            {
                using (var tokenSource = new System.Threading.CancellationTokenSource())
                {
                    var updateClient = new AsimovUpdateClient.UpdateClient(Extensions<BradburyModel.ApplicationInfo, AsimovUpdate.ApplicationInfo>.Cast(appInfo));

                    try
                    {
                        // Published so MonitorStateChangedEvent can cancel this apply when the
                        // service stops.
                        CancellationTokenSource = tokenSource;

                        _monitor.StateChangedEvent += MonitorStateChangedEvent;
                        _monitor.ProgressChangedEvent += progressChangedHandler;

                        //Progress notification
                        var progress = new Progress<AsimovUpdate.OperationProgress>();
                        // Components are converted to the service library's package type before
                        // the passwords are encrypted and the client is called.
                        var torritixPackageInfoList = Extensions<List<BradburyModel.TorritixUpdatePackageInfo>, List<AsimovUpdate.TorritixUpdatePackageInfo>>.Cast(updateComponents);

                        Encryption.EncryptPasswords(extendedParameters, false);

                        await Task.Run(() =>
                        {
                            // Blocks on the client's task inside Task.Run. An exception reaches
                            // the outer catch wrapped in AggregateException, and the raw result
                            // lands in the static property converted below.
                            UpdatesApplyResults = updateClient.ApplyUpdatesAsync(torritixPackageInfoList, tokenSource.Token, false, progress
                                                                            , CastAndEncryptProxyInfo(proxyCredentials), catalogLocation, extendedParameters, false).Result;
                            return UpdatesApplyResults;
                        }).ConfigureAwait(false);

                        UpdatesApplyResultsModel = Extensions<AsimovUpdate.ExtendedUpdatesApplyResult, BradburyModel.ExtendedUpdatesApplyResult>.Cast(UpdatesApplyResults);

                        // IsCancellationRequested was last set by ProgressChangeDetails from the
                        // monitor's progress. If a cancel was requested during the apply, the
                        // final notification reports it as cancelled even though a result is
                        // attached.
                        if (operationProgressChangedEventArgs.IsCancellationRequested)
                        {
                            operationProgressChangedEventArgs.IsCancelled = true;
                        }
                        operationProgressChangedEventArgs.ExtendedUpdatesApplyResult = UpdatesApplyResultsModel;
                        operationProgressChangedEventArgs.IsFinalResponse = true;
                        _Logger.Info($"Operation Completed Operation Name = ApplyUpdatesAsync, Owner = {appInfo.Name}, Version = {appInfo.Version}");

                        // Logs each component's ReturnCode; nothing is written when the result is
                        // null.
                        LogApplyReturnCodes(UpdatesApplyResultsModel);
                    }
                    finally
                    {
                        updateClient?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures become error details on the shared args instead of propagating. The
                // returned model is null when the failure came before the conversion.
                Helper.HandleException(_monitor, "ApplyUpdatesAsync", operationProgressChangedEventArgs, clientRequestID, appInfo, e, "The request failed to complete.");
            }
            finally
            {
                // Handlers are removed before the final raise, so no late progress update can
                // overwrite or re-raise the args after subscribers have seen the closing
                // notification.
                _monitor.StateChangedEvent -= MonitorStateChangedEvent;
                _monitor.ProgressChangedEvent -= progressChangedHandler;

                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEventProxy?.Invoke(null, operationProgressChangedEventArgs);
                }
                CancellationTokenSource = null;
            }

            return UpdatesApplyResultsModel;
        }

        /// <summary>
        /// Api to check DownloadUpdatesAsync service state blocking condition.
        /// </summary>
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>
        /// <param name="appInfo">Application info for registering with Bradbury Service</param>
        /// <param name="updateComponents">The update components to be downloaded to the system</param>
        /// <param name="proxyCredentials">Optional proxy credentials. Provide proxy URL and credentials if applicable, or use defaults</param>
        /// <param name="catalogLocation">Optional location of catalog file, if different from default</param>
        /// <param name="extendedParameters">extended parameters as a key/value pair</param>
        /// <returns></returns>
        public static bool DownloadUpdatesAsyncPrecheck(string clientRequestID,
                                            BradburyModel.ApplicationInfo appInfo,
                                            List<BradburyModel.TorritixUpdatePackageInfo> updateComponents,
                                            BradburyModel.ProxyInfo proxyCredentials = null,
                                            Uri catalogLocation = null,
                                            System.Collections.Generic.Dictionary<string, object> extendedParameters = null)
        {
            _Logger.Info($"Started operation Operation Name = DownloadUpdatesAsyncPrecheck, Owner = {appInfo.Name}, Version = {appInfo.Version}");
            // Same checks and reporting as ApplyUpdatesAsyncPrecheck, labelled with this method's
            // name in the log and error info.
            OperationProgressChangedEventArgs _pc = new OperationProgressChangedEventArgs();
            _pc.ClientRequestID = clientRequestID;
            _pc.OperationInfo = new BradburyModel.OperationInfo() { Owner = appInfo.Name };
            bool isPrecheckSuccessful = true;
            try
            {
                if (string.IsNullOrEmpty(clientRequestID) || appInfo == null || string.IsNullOrWhiteSpace(appInfo.Name))
                {
                    throw new System.ArgumentException("Incorrect input for app info or client request ID.");
                }
                // A null or empty component list fails here as a recoverable argument error.
                if (updateComponents == null || updateComponents.Count <= 0)
                {
                    throw new System.ArgumentException("There are no updates to be processed.");
                }

                BradburyPluginProxyService.ServiceManager.CheckServiceAvailability();
                if (IsRebootNeeded(_monitor.CurrentServiceState))
                {
                    throw new Asimov.Update.RebootPendingException($"A reboot is pending to apply the previous update. CurrentServiceState: {_monitor.CurrentServiceState} Owner: {appInfo.Name} Version: {appInfo.Version}");
                }
                if (IsSelfUpdate(_monitor.CurrentServiceState))
                {
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.FrameworkCore.SelfUpdateException("Service is blocked for applying self update." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }
                if (IsChainedUpdate(_monitor.CurrentServiceState))
                {
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.FrameworkCore.ChainedUpdateException("Service is blocked for applying chained update." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }
                if (_monitor.IsBlocked)
                {
                    throw new Asimov.FrameworkCore.ServiceBlockedException($"Service is blocked for OOBE or Starting or Stopping or ShuttingDown. CurrentServiceState: {_monitor.CurrentServiceState} Owner: {appInfo.Name} Version: {appInfo.Version}");
                }
                if (_monitor.IsBusy)
                {
                    string errorMessage = GetProgress(clientRequestID, _pc);
                    throw new Asimov.Update.ServiceBusyException("Service currently busy." +
                       $" \r\nCurrentServiceState: {_monitor.CurrentServiceState}" +
                       $" \r\nOperationProgressDetails -> {errorMessage} \r\n");
                }
                // Unavailable but neither blocked nor busy: false is returned without an event.
                if (!_monitor.IsAvailable)
                {
                    isPrecheckSuccessful = false;
                }
                _Logger.Info($"Operation Name = DownloadUpdatesAsyncPrecheck, Owner = {appInfo.Name}, Version = {appInfo.Version}, isPrecheckSuccessful = {isPrecheckSuccessful}");

            }
            catch (Exception ex)
            {
                if (ex is ArgumentException)
                {
                    Helper.setErrorInfo("DownloadUpdatesAsyncPrecheck", _pc, appInfo, ex, ex.Message, isRecoverable: true);
                }
                else
                {
                    Helper.setErrorInfo("DownloadUpdatesAsyncPrecheck", _pc, appInfo, ex, ex.Message);
                }
                isPrecheckSuccessful = false;
                // The monitor's progress snapshot is copied into _pc before the single raise.
                GetProgress(clientRequestID, _pc);
                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEventProxy?.Invoke(null, _pc);
                }
            }
            return isPrecheckSuccessful;
        }

        /// <summary>
        /// Api to download the given updates to the system
        /// </summary>
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>
        /// <param name="appInfo">Application info for registering with Bradbury Service</param>
        /// <param name="updateComponents">The update components to be applied to the system</param>
        /// <param name="proxyCredentials">Optional proxy credentials. Provide proxy URL and credentials if applicable, or use defaults</param>
        /// <param name="catalogLocation">Optional location of catalog file, if different from default</param>
        /// <param name="extendedParameters">extended parameters as a key/value pair</param>
        /// <returns></returns>
        public static async Task<BradburyModel.UpdatesDownloadResult> DownloadUpdatesAsync(string clientRequestID,
                                            BradburyModel.ApplicationInfo appInfo,
                                            List<BradburyModel.TorritixUpdatePackageInfo> updateComponents,
                                            BradburyModel.ProxyInfo proxyCredentials,
                                            Uri catalogLocation,
                                            System.Collections.Generic.Dictionary<string, object> extendedParameters)
        {
            // Unlike the scan and apply methods, proxy, catalog and extended parameters have no
            // defaults here, so callers must pass them, even as null.
            _Logger.Info($"Started operation Operation Name = DownloadUpdatesAsync, Owner = {appInfo.Name}, Version = {appInfo.Version}");
            LogParameters(clientRequestID, updateComponents, proxyCredentials, catalogLocation, extendedParameters);
            // Cleared so a failure before the conversion returns null.
            UpdatesDownloadResultModel = null;
            var operationProgressChangedEventArgs = new OperationProgressChangedEventArgs();
            // Same captured handler as in the scan and apply: each monitor update rewrites and
            // re-raises the one args object.
            EventHandler<AsimovConfiguration.OperationProgressChangedEventArgs> progressChangedHandler = (sender, args) =>
            {
                ProgressChangeDetails(clientRequestID, appInfo, args, operationProgressChangedEventArgs);
            };
            try
            {
                using (var tokenSource = new System.Threading.CancellationTokenSource())
                {
                    var updateClient = new AsimovUpdateClient.UpdateClient(Extensions<BradburyModel.ApplicationInfo, AsimovUpdate.ApplicationInfo>.Cast(appInfo));

                    try
                    {
                        // Published so MonitorStateChangedEvent can cancel this download when the
                        // service stops.
                        CancellationTokenSource = tokenSource;
                        AsimovConfiguration.StateMonitorFactory.GetInstance();
                        _monitor.StateChangedEvent += MonitorStateChangedEvent;

                        _monitor.ProgressChangedEvent += progressChangedHandler;

                        //Progress notification
                        var progress = new Progress<AsimovUpdate.OperationProgress>();

                        // Components are converted to the service library's package type before
                        // the client call.
                        var updateComponentsMapped = Extensions<List<BradburyModel.TorritixUpdatePackageInfo>, List<AsimovUpdate.TorritixUpdatePackageInfo>>.Cast(updateComponents);

                        Encryption.EncryptPasswords(extendedParameters, false);

                        await Task.Run(() =>
                        {
                            // Blocks on the client's task inside Task.Run; failures reach the
                            // outer catch wrapped in AggregateException.
                            UpdatesDownloadResult = updateClient.DownloadUpdatesAsync(updateComponentsMapped, tokenSource.Token, progress,
                                                                            CastAndEncryptProxyInfo(proxyCredentials), catalogLocation, extendedParameters).Result;

                            return UpdatesDownloadResult;
                        }).ConfigureAwait(false);

                        UpdatesDownloadResultModel = Extensions<AsimovUpdate.UpdatesDownloadResult, BradburyModel.UpdatesDownloadResult>.Cast(UpdatesDownloadResult);
                        // No cancellation flag is set here, so IsCancelled keeps whatever the last
                        // progress update set.
                        operationProgressChangedEventArgs.UpdatesDownloadResult = UpdatesDownloadResultModel;
                        operationProgressChangedEventArgs.IsFinalResponse = true;
                        _Logger.Info($"Operation Completed Operation Name = DownloadUpdatesAsync, Owner = {appInfo.Name}, Version = {appInfo.Version}");

                        // Logs each component's download ReturnCode; nothing is written when the
                        // result is null.
                        LogDownloadReturnCodes(UpdatesDownloadResultModel);

                    }
                    finally
                    {
                        updateClient?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Helper.HandleException(_monitor, "DownloadUpdatesAsync", operationProgressChangedEventArgs, clientRequestID, appInfo, e, "The request failed to complete.");
            }
            finally
            {
                // Handlers are removed before the final raise, so the closing notification cannot
                // be overwritten by a late progress update.
                _monitor.StateChangedEvent -= MonitorStateChangedEvent;
                _monitor.ProgressChangedEvent -= progressChangedHandler;

                lock (_ProgressEventLock)
                {
                    _RaiseProgressChangedEventProxy?.Invoke(null, operationProgressChangedEventArgs);
                }
                // Cleared so a later state change no longer reaches this call's disposed token
                // source.
                CancellationTokenSource = null;
            }
            return UpdatesDownloadResultModel;
        }

        /// <summary>
        /// Api to fetch last sucessfull scan time
        /// </summary>
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>
        /// <param name="appinfo">Application info for registering with Bradbury Service</param>       
        public static async Task<DateTime> GetLastCheckForUpdate(string clientRequestID, BradburyModel.ApplicationInfo appinfo)
        {
            // The body has no await, so it runs synchronously on the caller's thread and returns
            // an already completed task. An exception from the client is stored in that task
            // rather than thrown from the call.
            _Logger.Info($"Started operation Operation Name = GetLastCheckForUpdate, Owner = {appinfo.Name}, Version = {appinfo.Version}");

            using (new System.Threading.CancellationTokenSource())
            {
                // A client is created for this call and disposed by the using block right after
                // GetLastCheck returns.
                using (var updateClient = new AsimovUpdateClient.UpdateClient(Extensions<BradburyModel.ApplicationInfo, AsimovUpdate.ApplicationInfo>.Cast(appinfo)))
                {
                    return updateClient.GetLastCheck();
                }
            }
        }

        /// <summary>
        /// Api to fetch installed components list
        /// </summary>
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>
        /// <param name="appinfo">Application info for registering with Bradbury Service</param>      
        public static async Task<List<string>> GetInstalledComponentList(string clientRequestID, BradburyModel.ApplicationInfo appinfo)
        {
            // Same synchronous pattern as GetLastCheckForUpdate: a new client, one call, disposal,
            // and any exception captured in the returned task.
            _Logger.Info($"Started operation Operation Name = GetInstalledComponentList, Owner = {appinfo.Name}, Version = {appinfo.Version}");

            using (new System.Threading.CancellationTokenSource())
            {
                using (var updateClient = new AsimovUpdateClient.UpdateClient(Extensions<BradburyModel.ApplicationInfo, AsimovUpdate.ApplicationInfo>.Cast(appinfo)))
                {
                    return updateClient.GetInstalledComponentList();
                }
            }
        }

        /// <summary>
        /// Handler body for the monitor's ProgressChangedEvent during a scan, download or apply. It
        /// overwrites every progress field of the same args object on each update, so subscribers
        /// see only the latest snapshot, and raises the object at once. This is the same instance
        /// the finally block later completes, so values set here stay on the final notification
        /// unless overwritten.
        /// </summary>
        private static void ProgressChangeDetails(string clientRequestID, BradburyModel.ApplicationInfo appinfo, AsimovConfiguration.OperationProgressChangedEventArgs e,
                                                        OperationProgressChangedEventArgs operationProgressChangedEventArgs)
        {
            operationProgressChangedEventArgs.ClientRequestID = clientRequestID;
            operationProgressChangedEventArgs.DriverInstallationInfo = new BradburyModel.DriverInstallationInfo()
            {
                BytesDownloaded = e.BytesDownloaded,
                CurrentItem = e.CurrentItem,
                TotalBytesToDownload = e.TotalBytesToDownload,
                TotalItems = e.TotalItems,
                ProgressItemId = e.ProgressItemId,
                ProgressItemName = e.ProgressItemName,
                ProgressSequence = e.ProgressSequence
            };

            // OperationCategory is cast between the two enum types by numeric value, so both enums
            // need matching values.
            operationProgressChangedEventArgs.OperationInfo = new BradburyModel.OperationInfo()
            {
                Owner = appinfo.Name,
                OperationCategory = (APIs.Enums.OperationCategory)e.OperationCategory,
                OperationId = e.OperationId,
                OperationName = e.OperationName
            };
            // Cancellation state is copied here. ApplyUpdatesAsync reads IsCancellationRequested
            // afterwards to mark its final result as cancelled.
            operationProgressChangedEventArgs.IsCancellationRequested = e.CancelRequested;
            operationProgressChangedEventArgs.IsCancelled = e.Canceled;
            operationProgressChangedEventArgs.Stage = e.Stage;
            operationProgressChangedEventArgs.StageCompletion = e.StageCompletion;
            operationProgressChangedEventArgs.ProgressCompletion = e.Completion;
            // Raised on whatever thread the monitor delivers progress on, while holding
            // _ProgressEventLock.
            lock (_ProgressEventLock)
            {
                _RaiseProgressChangedEventProxy?.Invoke(null, operationProgressChangedEventArgs);
            }
        }

        /// <summary>
        /// Fills the given args from the monitor's current progress fields and returns a one-line
        /// text summary for exception messages and logs. The prechecks call it both to build error
        /// text and to refresh the args they report. CheckServiceStateAsync calls it with an empty
        /// request ID.
        /// </summary>
        public static string GetProgress(string clientRequestID,BradburyModel.OperationProgressChangedEventArgs operationProgressChangedEventArgs)
        {
            operationProgressChangedEventArgs.ClientRequestID = clientRequestID;
            // Matches the text after "Owner =" up to the next comma. Inside the brackets, \s and *
            // are both plain allowed characters. For a BusyStateInfo of "Owner = Tool X, Version =
            // 2" it yields "Tool X". The match is empty when nothing fits.
            Regex r = new Regex(@"(?<=Owner\s*=\s*)[a-zA-Z0-9\s*]{0,}(?=,)", RegexOptions.IgnoreCase);
            // An owner already on the args wins. The regex is used only when OperationInfo or its
            // Owner is null, as in CheckServiceStateAsync, where the args are new.
            string owner = (operationProgressChangedEventArgs.OperationInfo?.Owner)?? r.Match(_monitor.BusyStateInfo).ToString().Trim();
            operationProgressChangedEventArgs.DriverInstallationInfo = new BradburyModel.DriverInstallationInfo()
            {
                BytesDownloaded = _monitor.ProgressBytesDownlaoded,
                CurrentItem = _monitor.ProgressCurrentItem,
                TotalBytesToDownload = _monitor.ProgressTotalBytesToDownlaod,
                TotalItems = _monitor.ProgressTotalItems,
                ProgressItemId = _monitor.ProgressItemId,
                ProgressItemName = _monitor.ProgressItemName,
                ProgressSequence = _monitor.ProgressSequence
            };

            // OperationInfo is replaced rather than updated, so only the owner resolved above
            // carries over from any earlier value.
            operationProgressChangedEventArgs.OperationInfo = new BradburyModel.OperationInfo()
            {
                Owner = owner,
                OperationCategory = (APIs.Enums.OperationCategory)_monitor.BusyCategory,
                OperationId = _monitor.OperationId,
                OperationName = _monitor.OperationName
            };
            operationProgressChangedEventArgs.IsCancellationRequested = _monitor.ProgressCancelRequested;
            operationProgressChangedEventArgs.IsCancelled = _monitor.ProgressCanceled;
            operationProgressChangedEventArgs.Stage = _monitor.ProgressStage;
            operationProgressChangedEventArgs.StageCompletion = _monitor.ProgressStageCompletion;
            operationProgressChangedEventArgs.ProgressCompletion = _monitor.ProgressCompletion;
            // The summary always starts with BusyStateInfo, followed by category, stage and
            // completion values.
            StringBuilder sb = new StringBuilder($"{_monitor.BusyStateInfo}, " + $"OperationCategory = {operationProgressChangedEventArgs.OperationInfo.OperationCategory}, " +
                $"Stage = {operationProgressChangedEventArgs.Stage}, StageCompletion = {operationProgressChangedEventArgs.StageCompletion}, " +
                $"ProgressCompletion = {operationProgressChangedEventArgs.ProgressCompletion}");

            // Stage is compared as text against enum names. Planning and IndividualReboot both
            // append the current item, total items, item id and item name. Planning alone also
            // appends the byte counts. With Stage "Planning", CurrentItem 2 and TotalItems 5, the
            // text gains ", CurrentItem = 2, TotalItems = 5" followed by the item and byte
            // details.
            if (operationProgressChangedEventArgs.Stage == AsimovUpdate.ProgressStage.Planning.ToString() ||
                operationProgressChangedEventArgs.Stage == AsimovUpdate.ProgressStage.IndividualReboot.ToString())
            {
                sb.Append($", CurrentItem = {operationProgressChangedEventArgs.DriverInstallationInfo.CurrentItem}, " +
                    $"TotalItems = {operationProgressChangedEventArgs.DriverInstallationInfo.TotalItems}, ItemId = {operationProgressChangedEventArgs.DriverInstallationInfo.ProgressItemId}, " +
                    $"ItemName = {operationProgressChangedEventArgs.DriverInstallationInfo.ProgressItemName}");
            }

            if (operationProgressChangedEventArgs.Stage == AsimovUpdate.ProgressStage.Planning.ToString())
            {
                sb.Append($", BytesDownloaded = {operationProgressChangedEventArgs.DriverInstallationInfo.BytesDownloaded}, " +
                        $"TotalBytesToDownload = {operationProgressChangedEventArgs.DriverInstallationInfo.TotalBytesToDownload}");
            }

            return sb.ToString();
        }

        public static async Task<CurrentProgressInfo> CheckServiceStateAsync()
        {
            OperationProgressChangedEventArgs operationProgressChangedEventArgs = new OperationProgressChangedEventArgs();
            // IsSuccess stays false unless every step in the try completes.
            var currentProgressInfo = new CurrentProgressInfo() { IsSuccess = false };
            try
            {
                // Read before the availability check, so the version may already be filled in when
                // that check throws.
                currentProgressInfo.serviceVersion = _monitor.ServiceVersion.ToString();
                BradburyPluginProxyService.ServiceManager.CheckServiceAvailability();
                currentProgressInfo.ServiceState = _monitor.CurrentServiceState;
                // IsAvailableState comes from ServiceStateMonitor through the using static
                // directive. For a state that is not available, the monitor's progress is copied
                // into the new args. Their owner is parsed from BusyStateInfo, because the args
                // start with no OperationInfo.
                if (!IsAvailableState(_monitor.CurrentServiceState))
                {
                    string errorMessage = GetProgress(string.Empty, operationProgressChangedEventArgs);
                    currentProgressInfo.OperationProgressInfo = operationProgressChangedEventArgs;
                    _Logger.Info($"OperationProgressDetails -> {errorMessage}");
                }
                currentProgressInfo.IsSuccess = true;
                _Logger.Info($"Current Service State: {_monitor.CurrentServiceState}");
            }
            catch (Exception exception)
            {
                // Every exception is reported as non-recoverable, with the exception type's full
                // name as Code.
                var errorDetails = new ErrorInfo()
                {
                    Code = exception.GetType().ToString(),
                    IsRecoverable = false,
                    Message = exception.Message
                };
                // The progress snapshot is still attached on failure, so the caller can see what
                // the service was doing.
                GetProgress(string.Empty, operationProgressChangedEventArgs);
                currentProgressInfo.OperationProgressInfo = operationProgressChangedEventArgs;
                currentProgressInfo.ErrorDetails = errorDetails;
                _Logger.Error($"Operation Name = {nameof(CheckServiceStateAsync)},  Code = {exception.GetType()}, Message = {exception.Message}", exception);
            }
            return currentProgressInfo;
        }

        /// <summary> 
        /// Api to cancels current operation.
        /// </summary> 
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>   
        public static async Task CancelCurrentOperation(string clientRequestID, BradburyModel.ApplicationInfo appinfo)
        {
            // Asks the service to cancel through a new client. This is separate from the static
            // token source that MonitorStateChangedEvent cancels when the service stops. There is
            // no await, so it runs synchronously and any exception is stored in the returned task.
            _Logger.Info($"Started operation Operation Name = CancelCurrentOperation, Owner = {appinfo.Name}, Version = {appinfo.Version}");

            using (new System.Threading.CancellationTokenSource())
            {
                using (var updateClient = new AsimovUpdateClient.UpdateClient(Extensions<BradburyModel.ApplicationInfo, AsimovUpdate.ApplicationInfo>.Cast(appinfo)))
                {
                    updateClient.CancelCurrentOperation();
                }
            }
        }

        /// <summary>
        /// Subscribed only while a scan, download or apply runs. When the service moves to a
        /// stopping or stopped state, it cancels the token that was handed to the update client.
        /// When no source is published, the null-conditional call does nothing.
        /// </summary>
        private static void MonitorStateChangedEvent(object sender, AsimovConfiguration.ServiceStateChangedEventArgs e)
        {
            if (IsStopping(e.NewState) || IsStopped(e.NewState))
            {
                CancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Parses the notification's Content, whose first ';'-separated segment names the
        /// notification type, and dispatches to the matching public event. Exceptions from parsing,
        /// deserialization or subscribers are logged and swallowed, so they never propagate back
        /// into the monitor.
        /// </summary>
        private static void SSMNotificationEventHandler(object sender, AsimovConfiguration.NotificationEventArgs e)
        {
            try
            {
                // Starts as the enum's zero value. Enum.TryParse also sets it to zero when parsing
                // fails, and null or whitespace Content leaves it at zero. For Content
                // "CatalogChanged;x", only "CatalogChanged" is parsed.
                AsimovConfiguration.ServiceStateMonitor.SSMNotificationTypes ncategory = 0;
                if (!string.IsNullOrWhiteSpace(e.Content) && e.Content.Contains(";"))
                {
                    Enum.TryParse<AsimovConfiguration.ServiceStateMonitor.SSMNotificationTypes>(e.Content.Split(new char[] { ';' })[0], out ncategory);
                }
                else if (!string.IsNullOrWhiteSpace(e.Content))
                {
                    Enum.TryParse<AsimovConfiguration.ServiceStateMonitor.SSMNotificationTypes>(e.Content, out ncategory);
                }

                // Any value without a case of its own falls to the default branch, which only
                // logs.
                switch (ncategory)
                {
                    case AsimovConfiguration.ServiceStateMonitor.SSMNotificationTypes.CatalogChanged:
                        CatalogChangedEventProxy?.Invoke(null, EventArgs.Empty);
                        _Logger.Info("Catalog has been changed, raising CatalogChangedEventProxy event.");
                        break;
                    case AsimovConfiguration.ServiceStateMonitor.SSMNotificationTypes.SelfUpdateNotification:
                        if (e?.Content != null)
                        {
                            // A plain split keeps every segment, so contentPayload[1] holds only
                            // the text between the first and second ';'. The payload is used only
                            // when the first segment equals the SelfUpdateAvailable name, ignoring
                            // case.
                            string[] contentPayload = e.Content.Split(new char[] { ';' });
                            if (string.Equals(AsimovConfiguration.ServiceStateMonitor.SSMNotificationTypes.SelfUpdateAvailable.ToString(),
                                          contentPayload[0],
                                          StringComparison.InvariantCultureIgnoreCase))
                            {
                                var selfUpdateNotificationInfo = AsimovFrameworkCore.Serialization.Json.DeserializeJSON<BradburyModel.SelfUpdateNotificationInfo>(contentPayload[1]);

                                SelfUpdateNotificationEventProxy?.Invoke(null, selfUpdateNotificationInfo);
                                _Logger.Info("Self Update Notification Sent.");
                            }
                        }
                        break;
                    case AsimovConfiguration.ServiceStateMonitor.SSMNotificationTypes.DTPTelemetryEvent:
                        if (e?.Content != null)
                        {
                            // Limiting the split to two parts keeps any ';' inside the JSON in
                            // contentPayload[1]. For DTPTelemetryEvent;{"a":"x;y"} the payload is
                            // the whole JSON text.
                            string[] contentPayload = e.Content.Split(new char[] { ';' }, 2);
                            if (string.Equals(AsimovConfiguration.ServiceStateMonitor.SSMNotificationTypes.DTPTelemetryEvent.ToString(),
                                          contentPayload[0],
                                          StringComparison.InvariantCultureIgnoreCase))
                            {
                                // When Content had no ';', the array has a single element, and
                                // indexing [1] throws into the outer catch, which logs it.
                                var telemetryEvent = AsimovFrameworkCore.Serialization.Json.DeserializeJSON<BradburyModel.TelemetryEvent>(contentPayload[1]);

                                _TelemetryEventProxy?.Invoke(null, telemetryEvent);
                                _Logger.Info("DTP telemetry event sent.");
                            }
                        }
                        break;
                    default:
                        _Logger.Info("Unknown notification category");
                        break;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Error inside SSMNotificationEventHandler: {ex} ");
            }
        }

        /// <summary>
        /// Copies three string lists from the raw scan result into the model's ExtendedResults
        /// under fixed keys. A key is removed and reassigned only when its list is non-null and
        /// non-empty, so an empty list leaves any existing entry untouched. It reads the static
        /// scan properties directly, so GetApplicableUpdatesDataAsync must set both before calling
        /// it.
        /// </summary>
        private static void SetScanResultValues(AsimovUpdate.ExtendedApplicableUpdatesData applicableUpdatesExtendendScanData)
        {
            List<string> upToDateComponents = ApplicableUpdatesExtendendScanData.GetUpToDateTorritixUpdatePackageInfoList();
            if (null != upToDateComponents && upToDateComponents.Count > 0)
            {
                ApplicableUpdatesExtendendScanDataModel.ExtendedResults.Remove("SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO");
                ApplicableUpdatesExtendendScanDataModel.ExtendedResults["SCAN_UPTO_DATE_DELLUPDATEPACKAGEINFO"] = upToDateComponents;
            }

            List<string> diagnosticMessages = ApplicableUpdatesExtendendScanData.GetDiagnosticMessageList();
            if (null != diagnosticMessages && diagnosticMessages.Count > 0)
            {
                ApplicableUpdatesExtendendScanDataModel.ExtendedResults.Remove("SCAN_ERROR_MESSAGES");
                ApplicableUpdatesExtendendScanDataModel.ExtendedResults["SCAN_ERROR_MESSAGES"] = diagnosticMessages;
            }
            List<string> failedCatalogList = ApplicableUpdatesExtendendScanData.GetFailedCatalogList();
            if (null != failedCatalogList && failedCatalogList.Count > 0)
            {
                ApplicableUpdatesExtendendScanDataModel.ExtendedResults.Remove("SCAN_INVALID_CATALOG_LIST");
                ApplicableUpdatesExtendendScanDataModel.ExtendedResults["SCAN_INVALID_CATALOG_LIST"] = failedCatalogList;
            }
        }

        /// <summary>
        /// Builds one log line from the operation inputs. For request ID r1, no proxy, no catalog,
        /// extended parameters {A:1} and no components, the line reads "Parameter received :
        /// clientRequestID = r1, catalogLocation = , , ExtendedParameters = {{A,1}},,
        /// UpdateComponents = null".
        /// </summary>
        private static void LogParameters(string clientRequestID, List<BradburyModel.TorritixUpdatePackageInfo> updateComponents = null, BradburyModel.ProxyInfo proxyCredentials = null, Uri catalogLocation = null, System.Collections.Generic.Dictionary<string, object> extendedParameters = null)
        {
            StringBuilder logMessage = new StringBuilder("Parameter received : clientRequestID = ");
            logMessage.Append(clientRequestID);
            logMessage.Append(", ");

            // Proxy details are never written; only their presence is noted.
            if (proxyCredentials != null)
            {
                logMessage.Append(" Proxy = true,");
            }

            logMessage.Append("catalogLocation = ");
            logMessage.Append(catalogLocation?.ToString() + ", ");

            if (extendedParameters != null)
            {
                logMessage.Append(", ExtendedParameters = {");
                foreach (var parameter in extendedParameters)
                {
                    // These three key names are matched ignoring case, and their values are
                    // replaced with asterisks so they stay out of the log. Values of all other
                    // keys are written in full through ToString.
                    if (parameter.Key.Equals("SYSTEM_BIOSPASSWORD_SECURESTRING", StringComparison.OrdinalIgnoreCase) ||
                      parameter.Key.Equals("BIOS_PASSWORD_BLOB_SECURESTRING", StringComparison.OrdinalIgnoreCase) ||
                      parameter.Key.Equals("BIOS_PASSWORD_ENCRYPTION_KEY", StringComparison.OrdinalIgnoreCase))
                    {
                        logMessage.Append("{" + parameter.Key + ",******}");
                    }
                    else
                    {
                        logMessage.Append("{" + parameter.Key + "," + parameter.Value?.ToString() + "}");
                    }
                }
                logMessage.Append("},");
            }
            else
            {
                logMessage.Append(", ExtendedParameters = null,");
            }

            if (updateComponents != null)
            {   
                logMessage.Append("UpdateComponents = {");
                // Each component contributes its ReleaseId and Name in braces.
                foreach (BradburyModel.TorritixUpdatePackageInfo updateComponent in updateComponents)
                {
                    logMessage.Append("{" + updateComponent.ReleaseId + " : " + updateComponent.Name + "}");
                }
                logMessage.Append("}");
            }
            else
            {
                logMessage.Append(", UpdateComponents = null");
            }
            _Logger.Info(logMessage.ToString());
        }

        /// <summary>
        /// Writes one line with every component's ReleaseId, Name and download ReturnCode; a null
        /// result writes nothing. With one component R1 named Foo and code 0, the line is "Download
        /// Result: {{R1: Foo, ReturnCode: 0 }}". The tripled braces in the template produce one
        /// literal brace before the ReleaseId.
        /// </summary>
        private static void LogDownloadReturnCodes(BradburyModel.UpdatesDownloadResult updatesDownloadResult = null)
        {
            if (updatesDownloadResult == null)
            {
                return;
            }

            StringBuilder returnCodeLogMessage = new StringBuilder("{");
            updatesDownloadResult.UpdateComponentDownloadResultList.ForEach(downloadResult =>
            {
                returnCodeLogMessage.Append($"{{{downloadResult.UpdateComponent.ReleaseId}: {downloadResult.UpdateComponent.Name}, ReturnCode: {downloadResult.Code} }}");
            });
            returnCodeLogMessage.Append("}");
            _Logger.Info($"Download Result: {returnCodeLogMessage}");
        }

        /// <summary>
        /// Same format as LogDownloadReturnCodes, read from UpdateComponentApplyResultList and
        /// prefixed with "Apply Result:".
        /// </summary>
        private static void LogApplyReturnCodes(BradburyModel.ExtendedUpdatesApplyResult updatesApplyResult = null)
        {
            if (updatesApplyResult == null)
            {
                return;
            }

            StringBuilder returnCodeLogMessage = new StringBuilder("{");
            updatesApplyResult.UpdateComponentApplyResultList.ForEach(applyResult =>
            {
                returnCodeLogMessage.Append($"{{{applyResult.UpdateComponent.ReleaseId}: {applyResult.UpdateComponent.Name}, ReturnCode: {applyResult.Code} }}");
            });
            returnCodeLogMessage.Append("}");
            _Logger.Info($"Apply Result: {returnCodeLogMessage}");
        }

        /// <summary>
        /// Converts the client's proxy settings to the service library's type and protects the
        /// password before it leaves this class. A null input returns null. When the client gave no
        /// Credential, a ProxyCredential is still created, with null domain, user name and
        /// encrypted credential.
        /// </summary>
        private static AsimovUpdate.ProxyInfo CastAndEncryptProxyInfo(BradburyModel.ProxyInfo proxyInfoFromClient)
        {
            if (proxyInfoFromClient != null)
            {
                // The password is turned into a SecureString and passed to RemoteSafeguard.Protect
                // with false as its second argument. The result carries only the protected form.
                return new AsimovUpdate.ProxyInfo()
                {
                    Address = proxyInfoFromClient.Address,
                    Credential = new AsimovUpdate.ProxyCredential()
                    {
                        Domain = proxyInfoFromClient.Credential?.Domain,
                        UserName = proxyInfoFromClient.Credential?.UserName,
                        EncryptedCredential = proxyInfoFromClient.Credential?.Credential == null ? null : AsimovUserSettings.Configuration.Security.RemoteSafeguard.Protect(AsimovFrameworkCore.SecureStringUtil.ConvertStringToSecureString(proxyInfoFromClient.Credential.Credential), false)//Encrypting password
                    }
                };
            }
            return null;
        }

        /// <summary> 
        /// Api to register for self update
        /// </summary> 
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>  
        /// <param name="appinfo">Application info for registering with Bradbury Service</param>   
        /// <param name="client">Client details such as component ID and a URL to identify this component</param>         
        /// <returns>Returns the register response</returns>
        public static async Task<bool> RegisterForSelfUpdate(string clientRequestID, BradburyModel.ApplicationInfo appinfo, BradburyModel.SelfUpdateClient client)
        {
            // Converts appinfo and the self-update client description to the service library's
            // types and registers through a client that is disposed afterwards. There is no await,
            // so the result is computed synchronously and returned in a completed task, and
            // exceptions end up in that task.
            _Logger.Info($"Started operation Operation Name = RegisterForSelfUpdate, Owner = {appinfo.Name}, Version = {appinfo.Version}");

            var updateAppinfo = Extensions<BradburyModel.ApplicationInfo, AsimovUpdate.ApplicationInfo>.Cast(appinfo);
            var selfUpdateClient = Extensions<BradburyModel.SelfUpdateClient, AsimovUpdate.SelfUpdateClient>.Cast(client);

            using (var updateClient = new AsimovUpdateClient.UpdateClient(updateAppinfo))
            {
                return updateClient.RegisterForSelfUpdate(selfUpdateClient);
            }
        }

        /// <summary> 
        /// Api to un-register from self update
        /// </summary> 
        /// <param name="clientRequestID">The Client Request ID provided by caller</param>  
        /// <param name="appinfo">Application info for registering with Bradbury Service</param>   
        /// <param name="componentId">Component ID that identifies the registered component</param>         
        /// <returns>Returns the unregister response</returns>
        public static async Task<bool> UnRegisterForSelfUpdate(string clientRequestID, BradburyModel.ApplicationInfo appinfo, string componentId)
        {
            _Logger.Info($"Started operation Operation Name = UnRegisterForSelfUpdate, Owner = {appinfo.Name}, Version = {appinfo.Version}");

            // Removes the registration for componentId through a short-lived client. Like
            // RegisterForSelfUpdate, it completes synchronously.
            using (var updateClient = new AsimovUpdateClient.UpdateClient(Extensions<BradburyModel.ApplicationInfo, AsimovUpdate.ApplicationInfo>.Cast(appinfo)))
            {
                return updateClient.UnRegisterForSelfUpdate(componentId);
            }
        }
        #endregion
    }
}
