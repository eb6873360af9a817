using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// The state of the update service as the service sets it and its clients see it: the service's application
    /// domains write it (see ServiceStateStore: a file under the data folder), a client instance
    /// (<see cref="StateMonitorFactory.CreateClientInstance"/>) polls it and raises
    /// <see cref="StateChangedEvent"/>, <see cref="ProgressChangedEvent"/>, <see cref="NotificationEvent"/>,
    /// <see cref="ServiceAvailableEvent"/> and <see cref="HeartbeatEvent"/> when it changes.
    /// </summary>
    public sealed class ServiceStateMonitor : IDisposable
    {
        #region Nested

        /// <summary>
        /// States of the service.
        /// </summary>
        public enum ServiceStates
        {
            /// <summary>The service is not running.</summary>
            Stopped = 0,

            /// <summary>The service is starting.</summary>
            Starting,

            /// <summary>Started; no operation ran yet.</summary>
            Idle,

            /// <summary>Ready; no operation ran yet.</summary>
            Ready,

            /// <summary>The last operation ended; ready for the next.</summary>
            NotBusy,

            /// <summary>An operation runs.</summary>
            Busy,

            /// <summary>A scheduled action holds the service; only scheduled operations run.</summary>
            ScheduledAction,

            /// <summary>Scheduler events are being registered.</summary>
            SchedulingEventInProgress,

            /// <summary>Available until the system's provisioning (out of box experience) completes.</summary>
            AvailableUntilProvisioningComplete,

            /// <summary>A self-update of the service runs.</summary>
            UpdateInProgress,

            /// <summary>The self-update replaces the service's files.</summary>
            UpdateBitsInProgress,

            /// <summary>The service stops for its self-update.</summary>
            SelfUpdateStopping,

            /// <summary>The service stopped for its self-update.</summary>
            SelfUpdateStopped,

            /// <summary>The service restarted after its self-update (the chained update continues).</summary>
            ServiceRestart,

            /// <summary>A reboot is required.</summary>
            RequiredRebootPending,

            /// <summary>The user is being told to reboot.</summary>
            SvcNotifyToReboot,

            /// <summary>The scheduler reboots the system.</summary>
            SvcNotifySchedulerReboot,

            /// <summary>The service stops.</summary>
            Stopping,

            /// <summary>The system shuts down.</summary>
            ShuttingDown,

            /// <summary>The service stopped for the shutdown.</summary>
            ShutDown
        }

        /// <summary>
        /// Categories of the operation that keeps the service busy.
        /// </summary>
        public enum OperationCategory
        {
            /// <summary>None.</summary>
            None = 0,

            /// <summary>A scan.</summary>
            Scan,

            /// <summary>A search for updates.</summary>
            FindUpdates,

            /// <summary>Busy (downloads).</summary>
            Busy,

            /// <summary>An install.</summary>
            Update,

            /// <summary>An apply operation (driver restore).</summary>
            UpdateApplyOperation,

            /// <summary>An ISV install.</summary>
            UpdateIsv
        }

        /// <summary>
        /// Expected duration of the operation.
        /// </summary>
        public enum EstimatedDuration
        {
            /// <summary>Not known.</summary>
            Unknown = 0,

            /// <summary>Seconds.</summary>
            Brief,

            /// <summary>A minute or two.</summary>
            Short
        }

        /// <summary>
        /// Notifications broadcast with <see cref="SendNotification"/> ("Type" or "Type;payload").
        /// </summary>
        public enum SSMNotificationTypes
        {
            /// <summary>The name the telemetry relay sends <see cref="DTPTelemetryEvent"/> under (the other names stand
            /// first, so that Enum.ToString gives the names the service writes).</summary>
            DTP_TELEMETRY_EVENT = DTPTelemetryEvent,

            /// <summary>The name the Bradbury proxy reads <see cref="SelfUpdateAvailable"/> under.</summary>
            SelfUpdateNotification = SelfUpdateAvailable,

            /// <summary>None.</summary>
            None = 0,

            /// <summary>A new catalog was found.</summary>
            CatalogChanged,

            /// <summary>A self-update for a registered application (payload: SelfUpdateNotificationInfo JSON).</summary>
            SelfUpdateAvailable,

            /// <summary>A telemetry event for the Bradbury sub-agent (payload: DTPTelemetryEvents JSON).</summary>
            DTPTelemetryEvent,

            /// <summary>An operation started (payload: id;name).</summary>
            OperationStarted,

            /// <summary>An operation ended (payload: id;name).</summary>
            OperationStopped
        }

        #endregion

        #region Fields

        private const int PollInterval = 250;
        private const int HeartbeatInterval = 10000;

        private readonly object _Sync = new object();
        private Timer _PollTimer;
        private Timer _HeartbeatTimer;
        private ServiceStateSnapshot _LastSeen;
        private int _Polling;

        #endregion

        #region Constructors

        internal ServiceStateMonitor()
        {
        }

        #endregion

        #region Events

        /// <summary>The service's state changed.</summary>
        public event EventHandler<ServiceStateChangedEventArgs> StateChangedEvent;

        /// <summary>The progress of the service's operation changed.</summary>
        public event EventHandler<OperationProgressChangedEventArgs> ProgressChangedEvent;

        /// <summary>The service became available (its state changed to an available one).</summary>
        public event EventHandler<ServiceStateChangedEventArgs> ServiceAvailableEvent;

        /// <summary>The service broadcast a notification.</summary>
        public event EventHandler<NotificationEventArgs> NotificationEvent;

        /// <summary>The running service sent its heartbeat.</summary>
        public event EventHandler<HeartbeatEventArgs> HeartbeatEvent;

        #endregion

        #region State

        /// <summary>The service's state.</summary>
        public ServiceStates CurrentServiceState
        {
            get { return Read().State; }
            set
            {
                Change(s =>
                {
                    if (s.State != value)
                    {
                        s.PriorState = s.State;
                        s.State = value;
                        s.TransitionTime = DateTime.Now;
                        s.StateSequence++;
                    }
                });
            }
        }

        /// <summary>Whether a scheduled action holds the service.</summary>
        public bool ScheduledAction
        {
            get { return Read().ScheduledAction; }
            set { Change(s => s.ScheduledAction = value); }
        }

        /// <summary>Description of the running operation ("Operation Name = .., Owner = .., ...").</summary>
        public string BusyStateInfo
        {
            get { return Read().BusyStateInfo; }
        }

        /// <summary>Category of the running operation.</summary>
        public OperationCategory BusyCategory
        {
            get { return Read().BusyCategory; }
            set { Change(s => s.BusyCategory = value); }
        }

        /// <summary>Expected duration of the running operation.</summary>
        public EstimatedDuration RemainingDuration
        {
            get { return Read().RemainingDuration; }
            set { Change(s => s.RemainingDuration = value); }
        }

        /// <summary>Version of the service's update module.</summary>
        public Version ServiceVersion
        {
            get { return Version.TryParse(Read().ServiceVersion ?? string.Empty, out Version version) ? version : new Version(0, 0); }
            set { Change(s => s.ServiceVersion = value?.ToString()); }
        }

        /// <summary>User names seen by the service (obfuscated in the clients' logs).</summary>
        public string[] UserNames
        {
            get { return Read().UserNames ?? new string[0]; }
            set { Change(s => s.UserNames = value ?? new string[0]); }
        }

        /// <summary>Id of the running (or last) operation.</summary>
        public string OperationId
        {
            get { return Read().OperationId; }
        }

        /// <summary>Name of the running (or last) operation.</summary>
        public string OperationName
        {
            get { return Read().OperationName; }
        }

        /// <summary>Whether an operation keeps the service busy.</summary>
        public bool IsBusy
        {
            get { return IsBusyState(CurrentServiceState); }
        }

        /// <summary>Whether the service refuses operations (starting, stopping, self-updating).</summary>
        public bool IsBlocked
        {
            get { return IsBlockedState(CurrentServiceState); }
        }

        /// <summary>Whether the service takes an operation.</summary>
        public bool IsAvailable
        {
            get { return IsAvailableState(CurrentServiceState); }
        }

        /// <summary>Whether the service is ready and no operation ran since its start.</summary>
        public bool IsReady
        {
            get
            {
                var state = CurrentServiceState;
                return state == ServiceStates.Ready || state == ServiceStates.Idle;
            }
        }

        /// <summary>Whether the system's out of box experience (provisioning) is still in progress.</summary>
        public bool IsOOBEInProgress
        {
            get { return CurrentServiceState == ServiceStates.AvailableUntilProvisioningComplete; }
        }

        #endregion

        #region Progress

        /// <summary>Number of the last progress report.</summary>
        public long ProgressSequence
        {
            get { return Read().ProgressSequence; }
        }

        /// <summary>Name of the item in work.</summary>
        public string ProgressItemName
        {
            get { return Read().ProgressItemName; }
            set { ChangeProgress(s => s.ProgressItemName = value); }
        }

        /// <summary>Id of the item in work.</summary>
        public string ProgressItemId
        {
            get { return Read().ProgressItemId; }
            set { ChangeProgress(s => s.ProgressItemId = value); }
        }

        /// <summary>Bytes downloaded (the name as the callers spell it).</summary>
        public long ProgressBytesDownlaoded
        {
            get { return Read().ProgressBytesDownloaded; }
            set { ChangeProgress(s => s.ProgressBytesDownloaded = value); }
        }

        /// <summary>Bytes to download (the name as the callers spell it).</summary>
        public long ProgressTotalBytesToDownlaod
        {
            get { return Read().ProgressTotalBytesToDownload; }
            set { ChangeProgress(s => s.ProgressTotalBytesToDownload = value); }
        }

        /// <summary>Number of the item in work.</summary>
        public int ProgressCurrentItem
        {
            get { return Read().ProgressCurrentItem; }
            set { ChangeProgress(s => s.ProgressCurrentItem = value); }
        }

        /// <summary>Number of items.</summary>
        public int ProgressTotalItems
        {
            get { return Read().ProgressTotalItems; }
            set { ChangeProgress(s => s.ProgressTotalItems = value); }
        }

        /// <summary>Stage of the operation.</summary>
        public string ProgressStage
        {
            get { return Read().ProgressStage; }
            set { ChangeProgress(s => s.ProgressStage = value); }
        }

        /// <summary>Completion of the stage (0..1).</summary>
        public float ProgressStageCompletion
        {
            get { return Read().ProgressStageCompletion; }
            set { ChangeProgress(s => s.ProgressStageCompletion = value); }
        }

        /// <summary>Completion of the operation (0..1).</summary>
        public float ProgressCompletion
        {
            get { return Read().ProgressCompletion; }
            set { ChangeProgress(s => s.ProgressCompletion = value); }
        }

        /// <summary>Whether the operation completed.</summary>
        public bool ProgressCompleted
        {
            get { return Read().ProgressCompleted; }
            set { ChangeProgress(s => s.ProgressCompleted = value); }
        }

        /// <summary>Whether the operation failed.</summary>
        public bool ProgressFaulted
        {
            get { return Read().ProgressFaulted; }
            set { ChangeProgress(s => s.ProgressFaulted = value); }
        }

        /// <summary>Whether the operation was cancelled.</summary>
        public bool ProgressCanceled
        {
            get { return Read().ProgressCanceled; }
            set { ChangeProgress(s => s.ProgressCanceled = value); }
        }

        /// <summary>Whether a cancel of the operation was requested.</summary>
        public bool ProgressCancelRequested
        {
            get { return Read().ProgressCancelRequested; }
            set { ChangeProgress(s => s.ProgressCancelRequested = value); }
        }

        #endregion

        #region Operations

        /// <summary>
        /// Marks the service busy with an operation described by info ("Key = Value, ...") and resets the progress.
        /// </summary>
        public void SetBusy(string info)
        {
            Change(s =>
            {
                s.BusyStateInfo = info ?? string.Empty;
                ResetProgress(s);
                if (s.State != ServiceStates.Busy)
                {
                    s.PriorState = s.State;
                    s.State = ServiceStates.Busy;
                    s.TransitionTime = DateTime.Now;
                    s.StateSequence++;
                }
            });
        }

        /// <summary>
        /// Describes the running operation without changing the state (e.g. during a scheduled action).
        /// </summary>
        public void SetBusyInfo(string info)
        {
            Change(s =>
            {
                s.BusyStateInfo = info ?? string.Empty;
                ResetProgress(s);
            });
        }

        /// <summary>
        /// A property of <see cref="BusyStateInfo"/> ("Owner", "Operation Name", ...); null when absent.
        /// </summary>
        public string GetBusyProperty(string name)
        {
            var match = Regex.Match(BusyStateInfo ?? string.Empty, "(?:^|,)\\s*" + Regex.Escape(name) + "\\s*=\\s*([^,]*)");
            return match.Success ? match.Groups[1].Value.Trim() : null;
        }

        /// <summary>Records the start of an operation and tells the clients.</summary>
        public void SendOperationStartNotification(Guid operationId, string operationName)
        {
            Change(s =>
            {
                s.OperationId = operationId.ToString();
                s.OperationName = operationName;
                AddNotification(s, SSMNotificationTypes.OperationStarted + ";" + operationId + ";" + operationName);
            });
        }

        /// <summary>Records the end of an operation and tells the clients.</summary>
        public void SendOperationStopNotification(Guid operationId, string operationName)
        {
            Change(s => AddNotification(s, SSMNotificationTypes.OperationStopped + ";" + operationId + ";" + operationName));
        }

        /// <summary>
        /// Broadcasts a notification to the clients ("Type" or "Type;payload", see <see cref="SSMNotificationTypes"/>).
        /// </summary>
        public void SendNotification(string content)
        {
            Change(s => AddNotification(s, content));
        }

        /// <summary>
        /// Starts a sequence of reads and writes that no other writer interleaves with; ends with <see cref="CloseSynchronizedView"/>.
        /// </summary>
        public void CreateSynchronizedView()
        {
            ServiceStateStore.Enter();
        }

        /// <summary>
        /// Ends a sequence started by <see cref="CreateSynchronizedView"/>.
        /// </summary>
        public void CloseSynchronizedView()
        {
            ServiceStateStore.Exit();
        }

        #endregion

        #region Static predicates

        /// <summary>Whether an operation keeps the service busy in this state.</summary>
        public static bool IsBusyState(ServiceStates state)
        {
            return state == ServiceStates.Busy || state == ServiceStates.ScheduledAction || state == ServiceStates.SchedulingEventInProgress;
        }

        /// <summary>Whether the service takes an operation in this state.</summary>
        public static bool IsAvailableState(ServiceStates state)
        {
            return state == ServiceStates.Idle || state == ServiceStates.Ready || state == ServiceStates.NotBusy
                   || state == ServiceStates.AvailableUntilProvisioningComplete;
        }

        /// <summary>Whether the service refuses operations in this state.</summary>
        public static bool IsBlockedState(ServiceStates state)
        {
            return IsStarting(state) || IsStopping(state) || IsStopped(state) || IsSelfOrChainedUpdate(state);
        }

        /// <summary>Whether a self-update of the service runs in this state.</summary>
        public static bool IsSelfUpdate(ServiceStates state)
        {
            return state == ServiceStates.UpdateInProgress || state == ServiceStates.UpdateBitsInProgress
                   || state == ServiceStates.SelfUpdateStopping || state == ServiceStates.SelfUpdateStopped;
        }

        /// <summary>Whether the update chained to a self-update continues in this state (after the service restarted).</summary>
        public static bool IsChainedUpdate(ServiceStates state)
        {
            return state == ServiceStates.ServiceRestart;
        }

        /// <summary>Whether a self-update or the update chained to it runs.</summary>
        public static bool IsSelfOrChainedUpdate(ServiceStates state)
        {
            return IsSelfUpdate(state) || IsChainedUpdate(state);
        }

        /// <summary>Whether a reboot is needed in this state.</summary>
        public static bool IsRebootNeeded(ServiceStates state)
        {
            return state == ServiceStates.RequiredRebootPending || state == ServiceStates.SvcNotifyToReboot || state == ServiceStates.SvcNotifySchedulerReboot;
        }

        /// <summary>Whether the service is starting.</summary>
        public static bool IsStarting(ServiceStates state)
        {
            return state == ServiceStates.Starting;
        }

        /// <summary>Whether the service is stopping.</summary>
        public static bool IsStopping(ServiceStates state)
        {
            return state == ServiceStates.Stopping || state == ServiceStates.ShuttingDown || state == ServiceStates.SelfUpdateStopping;
        }

        /// <summary>Whether the service stopped.</summary>
        public static bool IsStopped(ServiceStates state)
        {
            return state == ServiceStates.Stopped || state == ServiceStates.ShutDown || state == ServiceStates.SelfUpdateStopped;
        }

        /// <summary>
        /// The completion (0..1) a client shows while the service is blocked in this state.
        /// </summary>
        public static float GetBlockedProgress(ServiceStates state)
        {
            switch (state)
            {
                case ServiceStates.UpdateInProgress:
                    return 0.25f;
                case ServiceStates.UpdateBitsInProgress:
                    return 0.5f;
                case ServiceStates.SelfUpdateStopping:
                    return 0.6f;
                case ServiceStates.SelfUpdateStopped:
                    return 0.75f;
                case ServiceStates.ServiceRestart:
                    return 0.9f;
                default:
                    return 0f;
            }
        }

        #endregion

        #region Polling and heartbeat

        /// <summary>
        /// Starts polling the published state and raising the events on change (the client side).
        /// </summary>
        internal void StartPolling()
        {
            lock (_Sync)
            {
                if (_PollTimer != null)
                {
                    return;
                }

                _LastSeen = ServiceStateStore.Read();
                _PollTimer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
            }
        }

        /// <summary>
        /// Starts sending the heartbeat (the service side).
        /// </summary>
        internal void StartHeartbeat()
        {
            lock (_Sync)
            {
                if (_HeartbeatTimer == null)
                {
                    _HeartbeatTimer = new Timer(_ => Change(s =>
                    {
                        s.HeartbeatCount++;
                        s.HeartbeatTime = DateTime.Now;
                    }), null, HeartbeatInterval, HeartbeatInterval);
                }
            }
        }

        /// <summary>
        /// Reads the published state once and raises the events for what changed since the last poll.
        /// </summary>
        internal void Poll()
        {
            if (Interlocked.Exchange(ref _Polling, 1) == 1)
            {
                // The previous poll is still raising its events.
                return;
            }

            try
            {
                ServiceStateSnapshot previous;
                ServiceStateSnapshot current = ServiceStateStore.Read();
                lock (_Sync)
                {
                    if (_PollTimer == null)
                    {
                        return;
                    }

                    previous = _LastSeen;
                    _LastSeen = current;
                }

                RaiseChanges(previous, current);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceError("A service state monitor event handler failed: " + exception);
            }
            finally
            {
                Interlocked.Exchange(ref _Polling, 0);
            }
        }

        /// <summary>Stops polling and the heartbeat.</summary>
        public void Dispose()
        {
            lock (_Sync)
            {
                _PollTimer?.Dispose();
                _PollTimer = null;
                _HeartbeatTimer?.Dispose();
                _HeartbeatTimer = null;
            }
        }

        #endregion

        #region Helpers

        private ServiceStateSnapshot Read()
        {
            return ServiceStateStore.Read();
        }

        private void Change(Action<ServiceStateSnapshot> change)
        {
            var after = ServiceStateStore.Change(change, out ServiceStateSnapshot before);
            bool polling;
            lock (_Sync)
            {
                polling = _PollTimer != null;
            }

            if (!polling)
            {
                // Listeners in this domain hear the change at once; a polling instance hears it from the file.
                RaiseChanges(before, after);
            }
        }

        private void ChangeProgress(Action<ServiceStateSnapshot> change)
        {
            Change(s =>
            {
                change(s);
                s.ProgressSequence++;
            });
        }

        private static void ResetProgress(ServiceStateSnapshot s)
        {
            s.ProgressItemName = null;
            s.ProgressItemId = null;
            s.ProgressBytesDownloaded = 0;
            s.ProgressTotalBytesToDownload = 0;
            s.ProgressCurrentItem = 0;
            s.ProgressTotalItems = 0;
            s.ProgressStage = null;
            s.ProgressStageCompletion = 0;
            s.ProgressCompletion = 0;
            s.ProgressCompleted = false;
            s.ProgressFaulted = false;
            s.ProgressCanceled = false;
            s.ProgressCancelRequested = false;
            s.ProgressSequence++;
        }

        private static void AddNotification(ServiceStateSnapshot s, string content)
        {
            s.NotificationSequence++;
            s.Notifications.Add(new KeyValuePair<long, string>(s.NotificationSequence, content));
        }

        private void RaiseChanges(ServiceStateSnapshot previous, ServiceStateSnapshot current)
        {
            if (current.StateSequence != previous.StateSequence || current.State != previous.State)
            {
                var args = new ServiceStateChangedEventArgs(current.StateSequence, previous.State, current.State, current.TransitionTime, current.ScheduledAction);
                StateChangedEvent?.Invoke(this, args);
                if (IsAvailableState(current.State) && !IsAvailableState(previous.State))
                {
                    ServiceAvailableEvent?.Invoke(this, args);
                }
            }

            if (current.ProgressSequence != previous.ProgressSequence)
            {
                ProgressChangedEvent?.Invoke(this, new OperationProgressChangedEventArgs
                {
                    ProgressSequence = current.ProgressSequence,
                    OperationId = current.OperationId,
                    OperationName = current.OperationName,
                    OperationCategory = current.BusyCategory,
                    ProgressItemName = current.ProgressItemName,
                    ProgressItemId = current.ProgressItemId,
                    BytesDownloaded = current.ProgressBytesDownloaded,
                    TotalBytesToDownload = current.ProgressTotalBytesToDownload,
                    CurrentItem = current.ProgressCurrentItem,
                    TotalItems = current.ProgressTotalItems,
                    Stage = current.ProgressStage,
                    StageCompletion = current.ProgressStageCompletion,
                    Completion = current.ProgressCompletion,
                    Completed = current.ProgressCompleted,
                    Faulted = current.ProgressFaulted,
                    Canceled = current.ProgressCanceled,
                    CancelRequested = current.ProgressCancelRequested
                });
            }

            foreach (var notification in current.Notifications.Where(n => n.Key > previous.NotificationSequence))
            {
                NotificationEvent?.Invoke(this, new NotificationEventArgs(notification.Value));
            }

            if (current.HeartbeatCount != previous.HeartbeatCount)
            {
                HeartbeatEvent?.Invoke(this, new HeartbeatEventArgs(current.HeartbeatCount));
            }
        }

        #endregion
    }

    /// <summary>
    /// Gives each application domain its <see cref="ServiceStateMonitor"/>: the service side writes the state, a client
    /// instance also polls it and raises the monitor's events.
    /// </summary>
    public static class StateMonitorFactory
    {
        private static readonly object _Sync = new object();
        private static ServiceStateMonitor _Instance;

        /// <summary>
        /// The monitor of this application domain (created when missing).
        /// </summary>
        public static ServiceStateMonitor GetInstance()
        {
            lock (_Sync)
            {
                return _Instance ?? (_Instance = new ServiceStateMonitor());
            }
        }

        /// <summary>
        /// The monitor of the service side: it also sends the service's heartbeat.
        /// </summary>
        public static ServiceStateMonitor CreateServiceInstance()
        {
            var monitor = GetInstance();
            monitor.StartHeartbeat();
            return monitor;
        }

        /// <summary>
        /// The monitor of a client: it polls the state the service publishes and raises its events on change.
        /// </summary>
        public static ServiceStateMonitor CreateClientInstance()
        {
            var monitor = GetInstance();
            monitor.StartPolling();
            return monitor;
        }

        /// <summary>
        /// Stops the monitor of this application domain; the next GetInstance creates a new one.
        /// </summary>
        public static void Dispose()
        {
            lock (_Sync)
            {
                _Instance?.Dispose();
                _Instance = null;
            }
        }
    }
}
