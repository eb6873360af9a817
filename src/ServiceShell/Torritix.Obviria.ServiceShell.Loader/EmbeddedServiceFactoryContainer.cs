/*
 * Hosts the WCF services and long-running continual services found in one scanned module, and
 * tracks whether that module is in use. Load scans the module, opens a ServiceHost per service
 * class with one endpoint per contract, starts every continual service, and waits for all of them
 * to finish. The map from each interface to its endpoint address is kept in FactoryDescriptor.
 * Every received request, and each host that opens successfully, calls Ping, which reports Active
 * and restarts a one-shot idle timer whose expiry reports Idle. Unload closes the opened hosts,
 * stops or shuts down the started services within timeouts, clears the lists and returns the state
 * to Undefined, so Load and Unload must alternate.
 */
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.ServiceModel.Channels;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.ContinualService;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.ServiceShell.Loader
{
    public sealed class EmbeddedServiceFactoryContainer : CustomLifetimeMarshalByRefObject, IEmbeddedModuleContainer
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EmbeddedServiceFactoryContainer));

        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan START_ABANDON_INTERVAL = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The abandon interval is passed to AsCancellable alongside the deadline token, and
        /// Unload's warning reports the timeout plus this interval as the limit that was missed.
        /// </summary>
        private static readonly TimeSpan STOP_TIMEOUT = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan STOP_ABANDON_INTERVAL = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan SHUTDOWN_TIMEOUT = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan SHUTDOWN_ABANDON_INTERVAL = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Matches both IContinual.StopAsync and ShutdownAsync, so Unload can pick one per unload
        /// reason and apply it to every service the same way.
        /// </summary>
        private delegate Task ContinualActionDelegate(IContinual continual, IProgress<float> progress, CancellationToken cancellationToken);

        public event ValueChangeEventHandler<ServiceState> StateChanging;
        public event ValueChangeEventHandler<ServiceState> StateChanged;

        /// <summary>
        /// _State starts as Undefined, the enum's default value, and stays there until the first
        /// Ping.
        /// </summary>
        public ServiceState State { get { return _State; } }
        public ServiceFactoryDescriptor FactoryDescriptor { get { return _FactoryDescriptor; } }
        public string ModulePathName { get { return _ModuleScanner.ModulePathName; } }
        public Guid ModuleGuid { get { return _ModuleScanner.ModuleGuid; } }

        private readonly ModuleScanner _ModuleScanner;
        private bool _Loaded;
        /// <summary>
        /// Created in Load with only a callback, so it stays inert until the first Ping arms it,
        /// and it is null once unloaded. It is always read and replaced under
        /// _IdleTimeoutTimerAccessSync.
        /// </summary>
        private Timer _IdleTimeoutTimer;
        private readonly object _IdleTimeoutTimerAccessSync;
        /// <summary>
        /// Only hosts that opened successfully and services that started successfully are added.
        /// Unload copies both lists under their locks before working on them.
        /// </summary>
        private readonly List<ServiceHost> _ServiceHostList;
        private readonly List<IContinual> _PersistentServiceList;

        private ServiceState _State;
        private ServiceFactoryDescriptor _FactoryDescriptor;

        public EmbeddedServiceFactoryContainer()
        {
            _IdleTimeoutTimerAccessSync = new object();
            _ModuleScanner = new ModuleScanner();
            _ServiceHostList = new List<ServiceHost>();
            _PersistentServiceList = new List<IContinual>();
        }

        /// <summary>
        /// maxLoadTime is in seconds and bounds each continual service's start. Returns true only
        /// when every host opened and every service started; any failure is logged and yields
        /// false, but the container stays marked as loaded, so Unload is still required.
        /// </summary>
        public bool Load(String modulePathName, int maxLoadTime)
        {
            if (_Loaded) throw new InvalidOperationException("Unload must be called before next Load");
            _Loaded = true;

            var moduleType = _ModuleScanner.Scan(modulePathName);
            switch (moduleType)
            {
                // These three module types are hosted. Unknown and LibraryEmbedded hold nothing to
                // host and return false, and any other enum value throws.
                case ModuleType.ExecutableServicesFactory:
                case ModuleType.ExecutableServicesContainer:
                case ModuleType.LibraryServicesContainer:

                    try
                    {
                        // A Timer built with only a callback has an infinite due time, so it fires
                        // only after CalculateIdleTimeout calls Change.
                        lock (_IdleTimeoutTimerAccessSync)
                            // ReSharper disable once UseObjectOrCollectionInitializer
                            _IdleTimeoutTimer = new Timer(IdleTimeout_Elapsed);

                        // Create new metadata for end point
                        _FactoryDescriptor = ServiceFactoryDescriptor.Create();

                        // One inspector behavior is shared by every endpoint, so a request on any
                        // contract pings this container.
                        var objMessageInspectorBehavior = new MessageInspectorBehavior(new IdleTimeoutHanlder(this));

                        // Create service host and closed/opened tasks
                        var servicesHostingTasks = new List<Task>();
                        foreach (var serviceInfo in _ModuleScanner.ServiceInfoList)
                        {
                            var objServiceHost = new ServiceHost(serviceInfo.ClassType);

                            // For each service inside the container, register it to service host
                            foreach (var serviceContractInfo in serviceInfo.ContractInfoList)
                            {
                                // A fresh GUID per contract gives each endpoint its own connection
                                // name.
                                var connectionName = Guid.NewGuid();
                                var bindingEndpoint = BindingEndpointFactory.Create(connectionName.ToString(), serviceContractInfo.BindingBehavior,
                                    binding =>
                                    {
                                        // Binding timeouts come from configuration and are the
                                        // same for every endpoint.
                                        binding.OpenTimeout = ServiceCfg.Service.OpenTimeout;
                                        binding.CloseTimeout = ServiceCfg.Service.CloseTimeout;
                                        binding.ReceiveTimeout = ServiceCfg.Service.ReceiveTimeout;
                                        binding.SendTimeout = ServiceCfg.Service.SendTimeout;
                                    });

                                objServiceHost.AddServiceEndpoint(serviceContractInfo.InterfaceType, bindingEndpoint.Binding, bindingEndpoint.EndpointAddress)
                                    .Behaviors.Add(objMessageInspectorBehavior);

                                // Records where each contract can be reached, keyed by the
                                // interface's full name, for users of FactoryDescriptor.
                                _FactoryDescriptor.TypeToEndpointMap.Add(serviceContractInfo.InterfaceType.FullName, bindingEndpoint.EndpointAddress.OriginalString);
                            }

                            servicesHostingTasks.Add(Task.Factory.FromAsync(objServiceHost.BeginOpen, objServiceHost.EndOpen, null)
                            // ReSharper disable once ImplicitlyCapturedClosure
                            .ContinueWith(task =>
                            {
                                // Rethrowing the first inner exception makes this continuation,
                                // and so WaitAll, fail with the original error. Only on success is
                                // the host recorded and Ping called, which marks the container
                                // Active.
                                if (task.IsFaulted) throw FrameworkCore.ObjectExtension.System_Exception.ReThrow(task.Exception.Flatten().InnerException);
                                else
                                if (task.IsCanceled) throw new OperationCanceledException();
                                else
                                    lock (_ServiceHostList) _ServiceHostList.Add(objServiceHost);
                                Ping();
                            }));
                        }

                        // Prepare list of tasks
                        var persistentServicesStartTasks = new List<Task>();
                        foreach (var persistentServiceType in _ModuleScanner.ContinualServiceList)
                        {
                            // Each service needs a parameterless constructor and must implement
                            // IContinual. It is created on the loading thread, before its start
                            // task runs.
                            var objPersistentService = (IContinual) Activator.CreateInstance(persistentServiceType);
                            // Each service gets its own deadline of maxLoadTime seconds (for
                            // example, 20 gives 20 s), used both by StartAsync and by
                            // AsCancellable.
                            var timeoutCancellation = new CancellationTokenSource(TimeSpan.FromSeconds(maxLoadTime));
                            persistentServicesStartTasks.Add(Task.Factory.StartNew(() => objPersistentService.StartAsync(null, timeoutCancellation.Token)).Unwrap()
                                .AsCancellable(timeoutCancellation.Token, START_ABANDON_INTERVAL)
                                .ContinueWith(task =>
                                {
                                    // Disposed once the start has ended, whatever its outcome.
                                    timeoutCancellation.Dispose();
                                    if (task.IsFaulted) throw FrameworkCore.ObjectExtension.System_Exception.ReThrow(task.Exception.Flatten().InnerException);
                                    else
                                    if (task.IsCanceled) throw new OperationCanceledException();
                                    else
                                        lock (_PersistentServiceList) _PersistentServiceList.Add(objPersistentService);
                                }));
                        }

                        // Host opening and service starting run in parallel. If one fails, WaitAll
                        // still waits for the other tasks to finish, then throws into the catch
                        // below.
                        Task.WaitAll(servicesHostingTasks.Concat(persistentServicesStartTasks).ToArray());
                        return true;
                    }
                    catch (Exception exception)
                    {
                        _Logger.Error("EmbeddedServiceFactoryContainer::Load Error for '" + modulePathName + "'", exception);
                    }
                    break;

                default: throw new ArgumentOutOfRangeException("moduleType");

                case ModuleType.Unknown:
                case ModuleType.LibraryEmbedded:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Called for each received request and each opened host. It reports Active and, through
        /// CalculateIdleTimeout, pushes the idle deadline back.
        /// </summary>
        public void Ping() { ChangeEvent.Report(ref _State, ServiceState.Active, OnStateChanging, OnStateChanged, CalculateIdleTimeout); }

        public void Unload(ModuleUnloadReason unloadReason)
        {
            try
            {
                // Cleared first, so a later Load is allowed even if the rest of the unload throws.
                _Loaded = false;

                // Disposed under the same lock that CalculateIdleTimeout uses, so later pings find
                // null and cannot re-arm it.
                lock (_IdleTimeoutTimerAccessSync)
                    if (_IdleTimeoutTimer != null)
                    {
                        _IdleTimeoutTimer.Dispose();
                        _IdleTimeoutTimer = null;
                    }

                List<ServiceHost> workingServiceHostList;
                // Works on a snapshot so the lock is not held while hosts close.
                lock (_ServiceHostList) workingServiceHostList = _ServiceHostList.ToList();

                var serviceStopTasks = new List<Task>();
                foreach (var serviceHost in workingServiceHostList)
                    serviceStopTasks.Add(Task.Run(() => // Mono: ServiceHostBase.BeginClose throws NullReferenceException; Close leaves a singleton's InstanceContext open (its service is not disposed)
                        {
                            // Singleton contexts are gathered for each endpoint. Endpoints without
                            // a singleton yield null, which the ?. below skips.
                            var singletonContexts = serviceHost.ChannelDispatchers.OfType<ChannelDispatcher>().SelectMany(dispatcher => dispatcher.Endpoints)
                                .Select(endpoint => endpoint.DispatchRuntime.SingletonInstanceContext).ToList();
                            serviceHost.Close();
                            singletonContexts.ForEach(context => context?.Close());
                        })
                        .ContinueWith(task =>
                        {
                            if (task.IsFaulted) // Suppress any exception
                                task.Exception.Handle(exception => true);
                        }));

                TimeSpan timeout;
                TimeSpan abandonInterval;
                ContinualActionDelegate continualAction;
                switch (unloadReason)
                {
                    case ModuleUnloadReason.Normal:
                        timeout = STOP_TIMEOUT;
                        abandonInterval = STOP_ABANDON_INTERVAL;
                        continualAction = (continual, progress, cancellationToken) => continual.StopAsync(progress, cancellationToken);
                        break;
                    case ModuleUnloadReason.ForceShutdown:
                        timeout = SHUTDOWN_TIMEOUT;
                        abandonInterval = SHUTDOWN_ABANDON_INTERVAL;
                        continualAction = (continual, progress, cancellationToken) => continual.ShutdownAsync(progress, cancellationToken);
                        break;
                    default:
                        // An unknown reason throws after the host closes have already started, and
                        // finally still schedules the release.
                        throw new ArgumentOutOfRangeException("unloadReason", unloadReason, null);
                }

                List<IContinual> persistendServiceList;
                lock (_PersistentServiceList) persistendServiceList = _PersistentServiceList.ToList();

                var persistentServicesStopTasks = new List<Task>();
                foreach (var objPersistentService in persistendServiceList)
                {
                    var timeoutCancellation = new CancellationTokenSource(timeout);
                    persistentServicesStopTasks.Add(Task.Factory.StartNew(() => continualAction(objPersistentService, null, timeoutCancellation.Token)).Unwrap()
                        .AsCancellable(timeoutCancellation.Token, abandonInterval)
                        .ContinueWith(task =>
                        {
                            timeoutCancellation.Dispose();
                            // Stop failures and timeouts are only logged, so one slow or failing
                            // service neither blocks the others nor makes Unload throw.
                            if (task.IsFaulted)
                                _Logger.Warn("Unable to stop '" + objPersistentService.GetType().FullName + "' continual service", task.Exception);
                            else
                            if (task.IsCanceled)
                                _Logger.Warn(string.Format("'{0}' continual service stop did not respond in {1:g}", objPersistentService.GetType().FullName, timeout + abandonInterval), task.Exception);
                        }));
                }

                // Every continuation here swallows or logs its error, so WaitAll returns once all
                // hosts and services have finished or been abandoned.
                Task.WaitAll(serviceStopTasks.Concat(persistentServicesStopTasks).ToArray());
                lock (_ServiceHostList) _ServiceHostList.Clear();
                lock (_PersistentServiceList) _PersistentServiceList.Clear();
                _FactoryDescriptor = null;
                ChangeEvent.Report(ref _State, ServiceState.Undefined, OnStateChanging, OnStateChanged);
            }
            finally
            {
                // Runs even when the unload throws.
                ScheduleForRelease();
            }
        }

        private void OnStateChanging(ValueChangeEventArgs<ServiceState> e) { StateChanging?.Invoke(this, e); }
        private void OnStateChanged(ValueChangeEventArgs<ServiceState> e) { StateChanged?.Invoke(this, e); }

        /// <summary>
        /// Fires once IdleTimeout passes with no Ping. Unlike Ping, it passes no callback, so the
        /// timer is not re-armed and the state stays Idle until the next Ping.
        /// </summary>
        private void IdleTimeout_Elapsed(object state) { ChangeEvent.Report(ref _State, ServiceState.Idle, OnStateChanging, OnStateChanged); }

        /// <summary>
        /// Dispatch inspector that treats every received message as activity. It keeps no
        /// correlation state, so it returns null and BeforeSendReply does nothing.
        /// </summary>
        private sealed class IdleTimeoutHanlder : IDispatchMessageInspector
        {
            private readonly EmbeddedServiceFactoryContainer _Owner;

            public IdleTimeoutHanlder(EmbeddedServiceFactoryContainer objOwner) { _Owner = objOwner; }

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                _Owner.Ping();
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState) { }
        }

        /// <summary>
        /// The changed flag is ignored, so every Ping restarts the one-shot countdown. For example,
        /// with a 60 s IdleTimeout, requests at 0 s and 50 s make the timer fire at 110 s. Returns
        /// early once Unload has nulled the timer.
        /// </summary>
        private void CalculateIdleTimeout(bool changed)
        {
            lock (_IdleTimeoutTimerAccessSync)
            {
                var objIdleTimeoutTimer = _IdleTimeoutTimer;
                if (objIdleTimeoutTimer == null) return;
                objIdleTimeoutTimer.Change(ServiceCfg.Loader.IdleTimeout, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
