/*
 * Runs at most one update operation at a time and keeps the last 100 started, so their progress,
 * request and result can still be read by ID. Start checks the shared ServiceStateMonitor (reboot
 * pending, blocked, scheduled action, previous operation still running). It then opens a
 * per-operation settings cache, marks the service busy, starts the operation task and retains it.
 * A continuation, EndOperation, reports the stop, copies the outcome flags to the monitor and
 * releases the busy state and the cache. Every public property and method other than the
 * constructor takes _AccessSync, and SetScheduledAction switches the monitor into and out of a
 * scheduled-action state in which only scheduled operations may start.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations;
using Torritix.Obviria.User;
using Torritix.Obviria.UserSettings.Configuration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Container for operation.
    /// </summary>
    internal sealed class OperationContainer
    {
        /// <summary>
        /// Retention cap: RetainOperation keeps at most this many operations and evicts the oldest
        /// when a new one arrives.
        /// </summary>
        private const int RESULTS_LIMIT = 100;
        /// <summary>
        /// Context key for the settings cache that spans a whole scheduled action;
        /// SetScheduledAction creates and deletes it, while per-operation caches are keyed by the
        /// operation ID instead.
        /// </summary>
        private const string SCHEDULED_ACTION_CONTEXT = "ScheduledAction-8039C0DB-12F9-4CC9-B2E4-E502161A3B9A";
        /// <summary>
        /// Shared snapshot returned while the monitor is ready: the blocked-service sentinel ID,
        /// stage Preparation at full stage and overall completion (1), item 1 of 1, and marked
        /// completed, unlike the snapshots from GetBlockedProgress.
        /// </summary>
        private static readonly OperationProgress _ReadyProgress = new OperationProgress(ServiceBlockedException.SERVICE_BLOCKED_GUID, "Service", "Initialize", "Initialize", 0, 0, 1, 1, ProgressStage.Preparation, 1, 1, false, false, false, true, null, null);

        /// <summary>
        /// Retained operations by ID, holding the IDs queued in _RetentionQueue; once an ID is
        /// evicted, the lookup methods throw InvalidOperationException for it.
        /// </summary>
        private readonly Dictionary<Guid, Operation> _GuidToOperation;
        /// <summary>
        /// Order in which IDs were retained, oldest first, which decides what RetainOperation
        /// evicts.
        /// </summary>
        private readonly Queue<Guid> _RetentionQueue = new Queue<Guid>(RESULTS_LIMIT);
        private readonly object _AccessSync = new object();

        /// <summary>
        /// ID of the most recently started operation; before the first Start it is Guid.Empty, so
        /// lookups with it miss and callers get null or an exception.
        /// </summary>
        private Guid _CurrentOperationId;

        public OperationContainer()
        {
            _GuidToOperation = new Dictionary<Guid, Operation>();
            _CurrentOperationId = Guid.Empty;
            // The static event holds a reference to this handler, which keeps the container
            // reachable for as long as the event source is.
            LogonUser.UserChangedEvent += new EventHandler<System.Security.Principal.WindowsIdentity>(LogonUser_UserChangedEvent);
        }

        /// <summary>
        /// True whenever the monitor reports ready, whatever the current operation is; otherwise
        /// the current operation's completion, or null when no operation has been started.
        /// </summary>
        public bool? IsCompleted
        {
            get
            {
                lock (_AccessSync)
                {
                    var monitor = StateMonitorFactory.GetInstance();
                    if (monitor.IsReady)
                        return true;

                    Operation operation;
                    return _GuidToOperation.TryGetValue(_CurrentOperationId, out operation)
                        ? (bool?) operation.IsCompleted
                        : null;
                }
            }
        }

        /// <summary>
        /// Defined only for a current operation that finished normally: not completed, faulted or
        /// canceled all give null, as does a result that is not an ApplyOperationResult.
        /// </summary>
        public bool? IsRebootRequired
        {
            get
            {
                lock (_AccessSync)
                {
                    Operation operation;
                    if (!_GuidToOperation.TryGetValue(_CurrentOperationId, out operation)
                        || !operation.IsCompleted
                        || operation.IsFaulted
                        || operation.IsCanceled)
                        return null;

                    var result = operation.Result as ApplyOperationResult;
                    return result == null ? null : (bool?)result.IsRebootRequired;
                }
            }
        }

        private void LogonUser_UserChangedEvent(object sender, System.Security.Principal.WindowsIdentity currentUser)
        {
            // A null identity is ignored; otherwise the name is added to the tracked list and the
            // whole list is pushed to the monitor, and the cast requires UserNames to be a
            // string[] at runtime.
            if (currentUser != null)
            {
                ServiceCfg.UserNameTracking.AddUserName(currentUser.Name);
                var monitor = StateMonitorFactory.GetInstance();
                monitor.UserNames = (string[])ServiceCfg.UserNameTracking.UserNames;
            }
        }

        /// <summary>
        /// Start an operation.
        /// </summary>
        /// <param name="operation">The operation to start.</param>
        /// <param name="overrideBlockedState"><b>true</b> to execute the operation while the service is blocked,
        /// otherwise <b>false</b>. Default is <b>false</b>.</param>
        /// <returns>The operation ID of the started operation.</returns>
        public Guid Start(Operation operation, bool overrideBlockedState = false, bool isScheduledOperation = false)
        {
            // The checks run in this order, so a pending reboot throws RebootPendingException even
            // when overrideBlockedState is true, before the blocked, scheduled-action and busy
            // checks are reached.
            lock (_AccessSync)
            {
                var monitor = StateMonitorFactory.GetInstance();
                try
                {
                    var operationName = operation.InvocationName;
                    // All reads and writes of the monitor below happen inside this synchronized
                    // view, and the finally block closes it even when a check throws.
                    monitor.CreateSynchronizedView();
                    var currentState = monitor.CurrentServiceState;
                    if (ServiceStateMonitor.IsRebootNeeded(currentState))
                        throw new RebootPendingException("Unable to execute operation " + operationName + " because a reboot is required.");

                    if (!overrideBlockedState && ServiceStateMonitor.IsBlockedState(currentState))
                        throw new ServiceBlockedException();

                    if (currentState == ServiceStateMonitor.ServiceStates.ScheduledAction)
                    {
                        // if a scheduled action is in place only operations the system makes can run during that time
                        if (!(monitor.ScheduledAction && isScheduledOperation))
                        {
                            // Example: in the ScheduledAction state with monitor.ScheduledAction
                            // true but isScheduledOperation false, the call lands here.
                            throw new ServiceBusyException();
                        }
                    }

                    // there must not be a pending operation, the recent operation must have completed
                    Operation prevOperation;
                    // A missing entry means no operation has run yet, so the first Start passes; a
                    // retained operation that is not yet completed sends the call to the
                    // ServiceBusyException branch.
                    if (!_GuidToOperation.TryGetValue(_CurrentOperationId, out prevOperation) || prevOperation.IsCompleted)
                    {
                        var id = operation.Id;
                        var user = LogonUser.GetUserIdentity();
                        // Caching will have already happened via a Lock/Unlock change if the scheduled action is active. And, SetScheduled action will have already
                        // removed the cache.
                        if (!monitor.ScheduledAction)
                        {
                            Settings.CreateCache(true, id.ToString());
                        }
                        
                        var operationInformation =
                            string.Format(
                                "{0} = {1}, {2} = {3}, {4} = {5}, {6} = {7}",
                                "Operation Name",
                                operationName,
                                "Owner",
                                operation.ApplicationInfo.Name,
                                "Application Version",
                                operation.ApplicationInfo.Version,
                                "Operation ID",
                                operation.Id
                            );
                        // SetBusy is used only outside a self or chained update and outside a
                        // scheduled action; EndOperation tests the same conditions before setting
                        // the state back to NotBusy.
                        if (!ServiceStateMonitor.IsSelfOrChainedUpdate(currentState) && !monitor.ScheduledAction)
                        {
                            monitor.SetBusy(operationInformation);
                        }
                        else
                        {
                            monitor.SetBusyInfo(operationInformation);
                        }

                        monitor.SendOperationStartNotification(id, operationName);

                        // Start does not wait for the task. The continuation runs whether the task
                        // succeeds, faults or is canceled, and ExecuteSynchronously runs it on the
                        // thread that completes the task.
                        operation.Start().ContinueWith(
                            task => EndOperation(operation, monitor),
                            TaskContinuationOptions.ExecuteSynchronously
                            );
            
                        // Retaining also makes this operation current, so the members that take no
                        // ID refer to it from now on.
                        RetainOperation(operation);
                    }
                    else
                    {
                        // The message names the monitor's busy category and the application
                        // identifier of the operation being rejected.
                        throw new ServiceBusyException(
                            string.Format(
                                "Service is busy in operation {0} by {1}",
                                monitor.BusyCategory,
                                operation.ApplicationIdentifier
                            )
                        );
                    }
                }
                finally
                {
                    monitor.CloseSynchronizedView();
                }
            }

            // An ID is returned only on success; every rejection above throws instead.
            return operation.Id;
        }

        /// <summary>
        /// Dequeues until at most 99 IDs remain, then adds the new one, so no more than 100 are
        /// held. Example: with 100 retained, one is dequeued (99 left) and the new ID brings the
        /// count back to 100; GetResult on the evicted ID now throws. The new ID also becomes
        /// current, and Dictionary.Add throws ArgumentException for an ID that is already retained.
        /// </summary>
        private void RetainOperation(Operation operation)
        {
            while (_RetentionQueue.Count > RESULTS_LIMIT - 1)
            {
                var guid = _RetentionQueue.Dequeue();
                _GuidToOperation.Remove(guid);
            }

            _RetentionQueue.Enqueue(operation.Id);
            _GuidToOperation.Add(_CurrentOperationId = operation.Id, operation);
        }

        /// <summary>
        /// Static, so it works only from the operation and monitor captured by the continuation; it
        /// publishes the stop notification and the task's outcome flags to the monitor.
        /// </summary>
        private static void EndOperation(Operation operation, ServiceStateMonitor monitor)
        {
            monitor.CreateSynchronizedView();
            try
            {
                monitor.SendOperationStopNotification(operation.Id, operation.InvocationName);

                monitor.ProgressCompleted = operation.IsCompleted;
                monitor.ProgressFaulted = operation.IsFaulted;
                monitor.ProgressCanceled = operation.IsCanceled;

                var currentState = monitor.CurrentServiceState;
                // The state is left unchanged during a self or chained update, when a reboot is
                // needed, or under a scheduled action; in every other case the service returns to
                // NotBusy.
                if (!ServiceStateMonitor.IsSelfOrChainedUpdate(currentState) && !ServiceStateMonitor.IsRebootNeeded(currentState) && !monitor.ScheduledAction)
                {
                    monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.NotBusy;
                }
            }
            finally
            {
                // Start skips creating the per-operation cache while a scheduled action is active,
                // and this check skips the delete under the same flag.
                if (!monitor.ScheduledAction)
                {
                    // Once the operation level access tokens are released only internal users are allowed to access them.
                    Settings.DeleteCache(operation.Id.ToString());
                }
                monitor.CloseSynchronizedView();
            }
        }

        /// <summary>
        /// Builds a snapshot for a blocked service under the sentinel ID. During a self or chained
        /// update it reports the Finalization stage, using the monitor's blocked-progress value as
        /// both stage and overall completion; otherwise it reports a fixed Preparation snapshot at
        /// 0.1. Both are marked not completed, which sets them apart from _ReadyProgress.
        /// </summary>
        private static OperationProgress GetBlockedProgress(ServiceStateMonitor monitor)
        {
            var state = monitor.CurrentServiceState;

            var progress = ServiceStateMonitor.GetBlockedProgress(state);

            return ServiceStateMonitor.IsSelfOrChainedUpdate(state)
                ? new OperationProgress(ServiceBlockedException.SERVICE_BLOCKED_GUID, "Service", "Self Update", "Self Update", 0, 0, 1, 1, ProgressStage.Finalization, progress, progress, false, false, false, false, null, null)
                : new OperationProgress(ServiceBlockedException.SERVICE_BLOCKED_GUID, "Service", "Initialize", "Initialize", 0, 0, 1, 1, ProgressStage.Preparation, 0.1f, 0.1f, false, false, false, false, null, null);
        }

        /// <summary>
        /// Ready takes priority over blocked, and both are answered without an operation; otherwise
        /// the current operation reports its own progress, and this throws if no operation has been
        /// started.
        /// </summary>
        public OperationProgress GetProgress()
        {
            lock (_AccessSync)
            {
                var monitor = StateMonitorFactory.GetInstance();
                if (monitor.IsReady)
                    return _ReadyProgress;

                if (monitor.IsBlocked)
                    return GetBlockedProgress(monitor);

                var id = _CurrentOperationId;
                Operation operation;
                if (!_GuidToOperation.TryGetValue(id, out operation))
                    throw new InvalidOperationException(
                        string.Format("Operation {0} was either not started or completed and the result had been expired", id)
                        );

                return operation.GetProgress();
            }
        }

        public OperationProgress GetProgress(Guid operationId)
        {
            lock (_AccessSync)
            {
                // Only the sentinel ID consults the monitor; when the service is neither ready nor
                // blocked, the sentinel falls through to the normal lookup, which throws unless a
                // retained operation has that ID.
                if (operationId == ServiceBlockedException.SERVICE_BLOCKED_GUID)
                {
                    var monitor = StateMonitorFactory.GetInstance();
                    if (monitor.IsReady)
                        return _ReadyProgress;

                    if (monitor.IsBlocked)
                        return GetBlockedProgress(monitor);
                }

                Operation operation;
                if (!_GuidToOperation.TryGetValue(operationId, out operation))
                    throw new InvalidOperationException(
                        string.Format("Operation {0} was either not started or completed and the result had been expired", operationId)
                        );

                return operation.GetProgress();
            }
        }

        /// <summary>
        /// Returns the current operation's request even after the operation has completed, because
        /// it stays retained until evicted.
        /// </summary>
        public OperationRequest GetRequest()
        {
            lock (_AccessSync)
            {
                var id = _CurrentOperationId;
                Operation operation;
                if (!_GuidToOperation.TryGetValue(id, out operation))
                    throw new InvalidOperationException(
                        string.Format("Operation {0} was either not started or completed and the result had been expired", id)
                        );

                return operation.OperationRequest;
            }
        }

        public OperationResult GetResult(Guid operationId)
        {
            lock (_AccessSync)
            {
                // The sentinel ID has no stored result: while ready it yields an empty
                // OperationResult, and in any other state it throws.
                if (operationId == ServiceBlockedException.SERVICE_BLOCKED_GUID)
                {
                    if (StateMonitorFactory.GetInstance().IsReady)
                        return new OperationResult();

                    throw new InvalidOperationException("Attempted to obtain a result for an incomplete blocked state");
                }

                Operation operation;
                if (!_GuidToOperation.TryGetValue(operationId, out operation))
                    throw new InvalidOperationException(
                        string.Format("Operation {0} was either not started or completed and the result had been expired", operationId)
                        );

                return operation.Result;
            }
        }

        public void Cancel(string applicationName)
        {
            lock (_AccessSync)
            {
                var monitor = StateMonitorFactory.GetInstance();
                // When the monitor reports available there is nothing to cancel, so this returns
                // silently; a blocked service throws instead.
                if (monitor.IsAvailable)
                    return;

                if (monitor.IsBlocked)
                    throw new ServiceBlockedException();

                Operation operation;
                // Without a current operation nothing happens. Only the application that started
                // the operation may cancel it; the operation's Cancel and the monitor flag are
                // both set, and the final outcome still arrives later through EndOperation.
                if (_GuidToOperation.TryGetValue(_CurrentOperationId, out operation))
                {
                    if (operation.ApplicationName == applicationName)
                    {
                        operation.Cancel();
                        monitor.ProgressCancelRequested = true;
                    }
                    else
                    {
                        throw new InvalidOperationException("Unable to cancel the operation because it was started by different client");
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the flag changes. False to true creates the scheduled-action cache and
        /// enters the ScheduledAction state; true to false deletes that cache and returns to
        /// NotBusy; repeating the current value does nothing.
        /// </summary>
        internal void SetScheduledAction(bool active)
        {
            var monitor = StateMonitorFactory.GetInstance();
            try
            {
                monitor.CreateSynchronizedView();
                // Set ScheduledAction bit from false to true
                if (!monitor.ScheduledAction & active)
                {
                    Settings.CreateCache(false, SCHEDULED_ACTION_CONTEXT);
                    monitor.ScheduledAction = true;
                    monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.ScheduledAction;
                }
                // Set ScheduledAction bit from true to false
                else if (monitor.ScheduledAction && !active)
                {
                    Settings.DeleteCache(SCHEDULED_ACTION_CONTEXT);
                    monitor.ScheduledAction = false;
                    monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.NotBusy;
                }
            }
            finally
            {
                monitor.CloseSynchronizedView();
            }
        }
    }
}
