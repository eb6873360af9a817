using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.UserActivityMonitor;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using Torritix.Obviria.Update.Operations.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.InterruptOperations;


namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The base Service Layer operation.
    /// </summary>
    internal abstract class Operation : IDisposable
    {
        private const string ServiceName = "TorritixClientManagementService";
        /// <summary>
        /// This is read through reflection on every access. Together with ServiceName it forms the
        /// fallback identifier.
        /// </summary>
        private static string ServiceVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Local Logger
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Operation));

        /// <summary>
        /// Internal cancellation token source.
        /// </summary>
        private readonly CancellationTokenSource _Cancellation;

        /// <summary>
        /// Internal task instance.
        /// </summary>
        private readonly Task<Operation> _Task;

        /// <summary>
        /// Internal current operation result.
        /// </summary>
        private OperationResult _Result;

        /// <summary>
        /// Gets the current progress state for the operation.
        /// </summary>
        protected OperationProgressState ProgressState { get; }

        /// <summary>
        /// Gets a value indicating if this instance has been completed.
        /// </summary>
        public bool IsCompleted => _Task.IsCompleted;

        /// <summary>
        /// Gets a value indicating if this instance has been faulted.
        /// </summary>
        public bool IsFaulted => _Task.IsFaulted;

        /// <summary>
        /// Gets a value indicating if this instance has been canceled.
        /// </summary>
        public bool IsCanceled => _Task.IsCanceled;

        /// <summary>
        /// Gets an aggregate exception if this instance has been faulted.
        /// </summary>
        public AggregateException Exception => _Task.Exception;

        /// <summary>
        /// Gets a GUID representing the instance's unique id.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Provides the ApplicationInfo of the calling application.
        /// </summary>
        public ApplicationInfo ApplicationInfo => OperationRequest?.ApplicationInfo;

        /// <summary>
        /// Gets a string representation of the instance's calling application name.
        /// </summary>
        public string ApplicationName => (ApplicationInfo == null) ? string.Empty : ApplicationInfo.Name;

        /// <summary>
        /// Gets a string representation of the instance's calling application version.
        /// </summary>
        public string ApplicationVersion => (ApplicationInfo == null) ? string.Empty :  ApplicationInfo.Version;

        /// <summary>
        /// Gets the application identifier.
        /// </summary>
        public string ApplicationIdentifier
        {
            get
            {
                // If either part is blank, this falls back to the service's own name and assembly
                // version, so the result is never of the form "/version" or "name/".
                if (string.IsNullOrWhiteSpace(ApplicationName) || string.IsNullOrWhiteSpace(ApplicationVersion))
                    return $"{ServiceName}/{ServiceVersion}";
                return $"{ApplicationName}/{ApplicationVersion}";
            }
        }

        public string InvocationName
        {
            get
            {
                if (OperationRequest != null)
                    return OperationRequest.InvocationName;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// The operation request object specific to the derived operation instance.
        /// </summary>
        public OperationRequest OperationRequest { get; }

        /// <summary>
        /// Gets the result of the operation.
        /// </summary>
        public OperationResult Result
        {
            get
            {
                // This blocks until the task ends. If Start was never called, it waits
                // indefinitely. If the task is faulted or canceled, Wait throws AggregateException
                // instead of returning.
                _Task.Wait();
                return _Result;
            }
        }

        /// <summary>
        /// Raised for every outcome, including fault and cancellation, from the continuation set up
        /// in the constructor.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// private member that keeps track of the service status and its busy operation.
        /// </summary>
        protected ServiceStateMonitor _Monitor = StateMonitorFactory.GetInstance();


        /// <summary>
        /// Initializes a new instance of the <see cref="Operation"/> class.
        /// </summary>
        /// <param name="operationRequest">The requestor object for the operation.</param>
        protected Operation(OperationRequest operationRequest)
        {
            _Cancellation = new CancellationTokenSource();

            // The task and Main observe this same token. Canceling before the task starts moves it
            // straight to Canceled without running the body.
            CancellationToken cancellationToken = _Cancellation.Token;

            // The task is built here but only runs after Start. Its body reads ApplicationName and
            // OperationRequest, which are assigned further down, and that works only because it
            // cannot run before the constructor finishes.
            _Task = new Task<Operation>(() =>
            {
                bool HonorUserActivity;
                bool AutoResume;
                // Only GetPdkUpdates, DownloadOperation and ApplyUpdateOperation read extended
                // parameters. Every other operation gets false for both flags and always runs
                // Main.
                GetValues_PresentInside_ExtendedParameter(this, out HonorUserActivity, out AutoResume);
                UserActivityType userInteractionState = default(UserActivityType);
                // Clients for which IsOneOfOurs is true are never suspended. For others,
                // suspension needs both activity in progress and the HONOR_USER_ACTIVITY flag. The
                // activity check runs before the flag is tested and fills userInteractionState for
                // the log line.
                if (!Torritix.Obviria.UserSettings.Configuration.Constants.Client.IsOneOfOurs(ApplicationName) && new UserActivity().IsUserActivityInProgress(ref userInteractionState) && HonorUserActivity)
                {
                    _Logger.Info($" User Activity : {userInteractionState} In Progress, the request by {ApplicationName} for {operationRequest.InvocationName} is suspended");
                    // Main is not run on this path; the caller gets a result marked as suspended
                    // instead.
                    _Result = GetResultForSuspendedOperation(this, cancellationToken);
                    HandleSuspendedOperationForAutoResuming(this, AutoResume);
                }
                else
                {
                    _Result = Main(cancellationToken);
                }
                return this;
            }, cancellationToken, TaskCreationOptions.LongRunning);

            // ExecuteSynchronously runs OnCompleted on the thread that finished the task. The
            // continuation has no filter, so it runs after success, fault and cancellation alike.
            _Task.ContinueWith(OnCompleted, TaskContinuationOptions.ExecuteSynchronously);

            ProgressState = new OperationProgressState();
            Id = Guid.NewGuid();
            OperationRequest = operationRequest;
            // These defaults run before any derived constructor body, which may then set its own
            // category.
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.None;
            _Monitor.RemainingDuration = ServiceStateMonitor.EstimatedDuration.Brief;
        }

        /// <summary>
        /// Finalizes a new instance of the <see cref="Operation"/> class.
        /// </summary>
        ~Operation()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs a cleanup Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Start this instance asynchronously. The instance will actually run
        /// on a separate thread when the underlying scheduler decides it is time.
        /// </summary>
        /// <returns>Returns a task instance.</returns>
        public Task<Operation> Start()
        {
            _Task.Start();
            return _Task;
        }

        /// <summary>
        /// Retrieve an operation progress instance representing this operation.
        /// </summary>
        /// <returns>Returns an instance of an OperationProgress.</returns>
        public OperationProgress GetProgress()
        {
            // Only the first inner exception of the flattened aggregate is reported; it is null
            // while the task is not faulted.
            return ProgressState.ToOperationProgress(Id,ApplicationName, InvocationName, _Cancellation.IsCancellationRequested, IsFaulted, IsCanceled, IsCompleted, Exception?.Flatten().InnerExceptions.FirstOrDefault());
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public void Cancel()
        {
            // This only signals the token; the body stops only if Main checks it. Calling this
            // after Dispose throws ObjectDisposedException.
            _Cancellation.Cancel();
        }

        /// <summary>
        /// Perform a cleanup dispose.
        /// </summary>
        /// <param name="disposing">A true/false indication of whether managed resources should also be disposed.</param>
        /// <remarks>This object implements a dispose pattern that will reclaim inner unmanaged resources.</remarks>
        protected virtual void Dispose(bool disposing)
        {
            // This also runs from the finalizer with disposing false. Only the cancellation source
            // is released, not the task.
            _Cancellation.Dispose();
        }

        /// <summary>
        /// Raises the <see cref="Completed"/> event.
        /// </summary>
        /// <param name="e">The args representing this event.</param>
        protected virtual void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        //private method for OnCompleted in case need to modify internal event. 
        private void OnCompleted(Task task)
        {
            
            if (task.IsFaulted)
            {
                _Logger.Error("Update operation error", task.Exception);
                _Logger.ActivityNormal(ApplicationName, $"Update operation error: {task.Exception?.Message}", null, "OnCompleted");
            }
            else if (task.IsCanceled)
            {
                _Logger.Warn("Update operation canceled");
            }
            // The public event is raised after logging, whatever the outcome.
            OnCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Gets the Result For Suspended Operation & Download & Apply .
        /// </summary>
        /// <param name="operation">operation.</param>
        /// <param name="cancellationToken">cancellationToken.</param>
        private OperationResult GetResultForSuspendedOperation(Operation operation, CancellationToken cancellationToken )
        {
            // The three types that can be suspended get a suspended result. Any other type falls
            // through to Main and does its normal work.
            switch (operation)
            {
                case GetPdkUpdates getPdk:
                    return GetResultForSuspendedScan();
                case DownloadOperation download:
                    return GetResultForSuspendedDownload(download._UpdateComponents);
                case ApplyUpdateOperation apply:
                    return GetResultForSuspendedApply(apply._UpdateComponents);
                default:
                    return Main(cancellationToken);
            }
        }

        /// <summary>
        /// Gets the ResultExtended For Suspended Scan 
        /// </summary>
        private OperationResult GetResultForSuspendedScan()
        {
            ExtendedApplicableUpdatesData resultExtended = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();
            resultExtended.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.SuspendedDueToUserActivity);
            return resultExtended;
        }

        /// <summary>
        /// Gets the ResultExtended For Suspended Download
        /// </summary>
        /// <param name="UpdateComponents">UpdateComponents.</param>
        private OperationResult GetResultForSuspendedDownload(List<TorritixUpdatePackageInfo> UpdateComponents)
        {
            DownloadResultCode extensibleDownloadResultCode = DownloadResultCode.SuspendedDueToUserActivity;
            List<UpdateComponentDownloadResult> result = new List<UpdateComponentDownloadResult>();

            UserActivity useractivity = new UserActivity();
            // The code is passed by ref, so every package gets whatever value it holds after this
            // call, starting from SuspendedDueToUserActivity.
            useractivity.IsUserActivityInProgress(ref extensibleDownloadResultCode);

            // An empty component list gives an empty result. A null list makes Select throw, which
            // faults the task.
            result.AddRange(UpdateComponents.Select(package => new UpdateComponentDownloadResult(extensibleDownloadResultCode, package)).ToList());
            return new UpdatesDownloadResult(result);
        }

        /// <summary>
        /// Gets the ResultExtended For Suspended Apply
        /// </summary>
        /// <param name="UpdateComponents">UpdateComponents.</param>
        private OperationResult GetResultForSuspendedApply(List<TorritixUpdatePackageInfo> UpdateComponents)
        {
            ExtensibleApplyResultCode extensibleApplyResultCode = ExtensibleApplyResultCode.SuspendedDueToUserActivity;
            List<ExtensibleUpdateComponentApplyResult> updateComponentApplyResult = new List<ExtensibleUpdateComponentApplyResult>();
            UserActivity useractivity = new UserActivity();
            // As in the download case, the ref call decides the code stamped on every package.
            useractivity.IsUserActivityInProgress(ref extensibleApplyResultCode);

            updateComponentApplyResult.AddRange(UpdateComponents.Select(package => new ExtensibleUpdateComponentApplyResult(extensibleApplyResultCode, package)).ToList());

            // Apply results also carry a scan part marked as suspended, matching the scan case.
            ExtendedApplicableUpdatesData resultExtended = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();
            resultExtended.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.SuspendedDueToUserActivity);
            return new ExtendedUpdatesApplyResult(updateComponentApplyResult, resultExtended, false);
        }

        /// <summary>
        /// Adding suspended updates to the interrupted operations file
        /// </summary>
        /// <param name="operation">operation.</param>
        /// <param name="AutoResume">boolean AutoResume.</param>
        private void HandleSuspendedOperationForAutoResuming(Operation operation, bool AutoResume)
        {
            // Without AUTO_RESUME, nothing is added to the interrupted operations.
            if (AutoResume)
            {
                switch (operation)
                {
                    //Add updates to the interrupted operations file for auto-resume if it is getpdkupdates operation
                    case GetPdkUpdates getPdk:
                        // A scan has no packages yet, so an empty list is stored. A null catalog
                        // URI is stored as an empty string.
                        new InterruptedOperations().AddInterruptedOperation(InterruptedOperationsTypes.Update, InterruptionTypes.UserActivity, new List<TorritixUpdatePackageInfo>(), getPdk._CatalogUri?.ToString() ?? string.Empty, ApplicationInfo, SuspendedRequestType.GetPdkUpdates);
                        break;

                    //Add the suspended updates to the interrupted operations file if its downloadUpdates operation
                    case DownloadOperation download:
                        AddSuspendedUpdateToInterruptedOperations(download, download._UpdateComponents, download._CatalogUri?.ToString() ?? string.Empty, SuspendedRequestType.DownloadUpdates);
                        break;

                    // Add the suspended updates to the interrupted operations file if its applyUpdates operation
                    case ApplyUpdateOperation apply:
                        AddSuspendedUpdateToInterruptedOperations(apply, apply._UpdateComponents, apply._CatalogUri?.ToString() ?? string.Empty, SuspendedRequestType.ApplyUpdates);
                        break;
                }
            }
        }

        /// <summary>
        /// Adding suspended updates to the interrupted operations file
        /// </summary>
        /// <param name="RequestedOperation">Downloads or Apply operation.</param>
        /// <param name="InterruptedUpdates">Interrupted updates applicable.</param>
        /// <param name="CatalogUri">catalog source used for the request.</param>
        /// <param name="SuspendedRequestType">request type</param>
        private void AddSuspendedUpdateToInterruptedOperations(Operation RequestedOperation, List<TorritixUpdatePackageInfo> InterruptedUpdates, string CatalogUri, SuspendedRequestType SuspendedRequestType)
        {
            var interruptedOperation = new InterruptedOperations();
            // Only the entry for this request type is checked. A new entry is added when none
            // exists or when the stored catalog source differs (ordinal comparison). With the same
            // catalog source nothing is added, so the stored update list stays as it was.
            var specificInterruptedOperation = interruptedOperation.GetSpecificInterruptedOperation(InterruptedOperationsTypes.Update, SuspendedRequestType);
            if (specificInterruptedOperation != null)
            {
                if (specificInterruptedOperation.CatalogSource != CatalogUri)
                {
                    interruptedOperation.AddInterruptedOperation(InterruptedOperationsTypes.Update, InterruptionTypes.UserActivity, InterruptedUpdates, CatalogUri, ApplicationInfo, SuspendedRequestType);
                }
            }
            else
            {
                interruptedOperation.AddInterruptedOperation(InterruptedOperationsTypes.Update, InterruptionTypes.UserActivity, InterruptedUpdates, CatalogUri, ApplicationInfo, SuspendedRequestType);
            }
        }

        /// <summary>
        /// Finding values contained in within extendedParams of the requests 
        /// </summary>
        /// <param name="operation">operation.</param>
        /// <param name="HonorUserActivity"> variable out bool HonorUserActivity.</param>
        /// <param name="AutoResume"> variable out bool AutoResume.</param>
        private void GetValues_PresentInside_ExtendedParameter(Operation operation, out bool HonorUserActivity, out bool AutoResume)
        {
            switch (operation)
            {
                case GetPdkUpdates getPdk:
                    // A missing or null HONOR_USER_ACTIVITY counts as false.
                    HonorUserActivity = ((bool?)ExtendedParameters.GetValidExtendedParameter("HONOR_USER_ACTIVITY", getPdk._ExtendedParameters)).GetValueOrDefault();
                    // AUTO_RESUME is on only when the value is exactly true; null or missing gives
                    // false.
                    AutoResume = true == (bool?)ExtendedParameters.GetValidExtendedParameter("AUTO_RESUME", getPdk._ExtendedParameters);
                    break;
                case DownloadOperation download:
                    HonorUserActivity = ((bool?)ExtendedParameters.GetValidExtendedParameter("HONOR_USER_ACTIVITY", download._ExtendedParameters)).GetValueOrDefault();
                    AutoResume = true == (bool?)ExtendedParameters.GetValidExtendedParameter("AUTO_RESUME", download._ExtendedParameters);
                    break;
                case ApplyUpdateOperation apply:
                    HonorUserActivity = ((bool?)ExtendedParameters.GetValidExtendedParameter("HONOR_USER_ACTIVITY", apply._ExtendedParameters)).GetValueOrDefault();
                    AutoResume = true == (bool?)ExtendedParameters.GetValidExtendedParameter("AUTO_RESUME", apply._ExtendedParameters);
                    break;
                default:
                    // Other operation types ignore user activity entirely.
                    HonorUserActivity = false;
                    AutoResume = false;
                    break;
            }
        }

        /// <summary>
        /// The body of the operation.. derived operations should implement
        /// this method and perform their work.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to be monitored
        /// by the DoWork method.</param>
        /// <returns>A result instance outlining the results of the operation.</returns>
        protected abstract OperationResult Main(CancellationToken cancellationToken);
    }
}
