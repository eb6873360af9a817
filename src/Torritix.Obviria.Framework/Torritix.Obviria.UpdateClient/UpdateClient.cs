using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Serialize.Linq.Extensions;
using Serialize.Linq.Nodes;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations.Requests;

namespace Torritix.Obviria.UpdateClient
{
    /// <summary>
    /// Client of the update service (<see cref="IUpdate"/>) for one application.
    /// </summary>
    /// <remarks>
    /// Finds the update module through the service shell's module container (<see cref="ServiceFactoryPool.Request"/>:
    /// by its name, registering the module file when the shell has not loaded it yet, auto-unregistered by the shell
    /// once idle), and calls
    /// the service over the binding the shell uses (<see cref="BindingEndpointFactory"/>). The operations start
    /// on the service and are followed by polling their progress until they end; the result is then fetched.
    /// </remarks>
    public class UpdateClient : IDisposable
    {
        #region Logger

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdateClient));

        #endregion

        #region Constants

        /// <summary>Name of the update module (its file name without extension).</summary>
        public const string MODULE_NAME = "Torritix.Obviria.Update";

        /// <summary>Interval between two progress polls of a running operation.</summary>
        private static readonly TimeSpan POLL_INTERVAL = TimeSpan.FromMilliseconds(500);

        #endregion

        #region Fields

        private readonly ApplicationInfo _ApplicationInfo;
        private readonly object _ChannelSync = new object();
        private ChannelFactory<IUpdate> _ChannelFactory;
        private IUpdate _Channel;
        private bool _Disposed;

        #endregion

        #region Constructors

        public UpdateClient(ApplicationInfo applicationInfo)
        {
            _ApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
        }

        #endregion

        #region Logs and state

        public DateTime GetLastCheck()
        {
            return Call(service => service.GetLastCheck(_ApplicationInfo));
        }

        public DateTime GetLastUpdate()
        {
            return Call(service => service.GetLastUpdate(_ApplicationInfo));
        }

        public List<string> GetInstalledComponentList()
        {
            return Call(service => service.GetInstalledComponentList(_ApplicationInfo));
        }

        /// <summary>
        /// The activity log entries of this application in the time range (UTF-16 XML).
        /// </summary>
        public Stream GetActivityLog(TimeRange timeRange, Language language, LogFormat logFormat = default(LogFormat), PackageType packageType = default(PackageType))
        {
            return Call(service => service.GetActivityLog(_ApplicationInfo, timeRange, language, logFormat, packageType));
        }

        /// <summary>
        /// The successful installations recorded in the activity log for this application (UTF-16 XML).
        /// </summary>
        public Stream GetUpdateHistory()
        {
            return Call(service => service.GetUpdateHistory(_ApplicationInfo));
        }

        public CustomNotificationXML GetCustomNotificationDetails()
        {
            return Call(service => service.GetCustomNotificationDetails());
        }

        public bool RegisterForSelfUpdate(SelfUpdateClient client)
        {
            return Call(service => service.RegisterForSelfUpdate(_ApplicationInfo, client));
        }

        public bool UnRegisterForSelfUpdate(string componentId)
        {
            return Call(service => service.UnRegisterForSelfUpdate(_ApplicationInfo, componentId));
        }

        #endregion

        #region Operations

        /// <summary>
        /// Scans the system for applicable updates, filtered by <paramref name="filter"/> when given.
        /// </summary>
        public Task<ExtendedApplicableUpdatesData> GetApplicableUpdatesDataAsync(
                CancellationToken cancellationToken,
                IProgress<OperationProgress> progress,
                Expression<Predicate<SoftwareComponentFilter>> filter = null,
                ProxyInfo proxyInfo = null,
                Uri catalogLocation = null,
                Dictionary<string, object> extendedParameters = null,
                bool overrideState = false)
        {
            ExpressionNode filterNode = filter?.ToExpressionNode();
            return RunOperationAsync<ExtendedApplicableUpdatesData>(
                service => service.GetApplicableUpdatesData(_ApplicationInfo, filterNode, proxyInfo, catalogLocation, extendedParameters, true, overrideState),
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Downloads and installs the updates.
        /// </summary>
        public Task<ExtendedUpdatesApplyResult> ApplyUpdatesAsync(
                List<TorritixUpdatePackageInfo> updateComponents,
                CancellationToken cancellationToken,
                bool rebootConsent,
                IProgress<OperationProgress> progress,
                ProxyInfo proxyInfo = null,
                Uri catalogLocation = null,
                Dictionary<string, object> extendedParameters = null,
                bool overrideState = false)
        {
            return RunOperationAsync<ExtendedUpdatesApplyResult>(
                service => service.ApplyUpdates(_ApplicationInfo, updateComponents, rebootConsent, proxyInfo, catalogLocation, extendedParameters, overrideState, true),
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Downloads the updates without installing them.
        /// </summary>
        public Task<UpdatesDownloadResult> DownloadUpdatesAsync(
                List<TorritixUpdatePackageInfo> updateComponents,
                CancellationToken cancellationToken,
                IProgress<OperationProgress> progress,
                ProxyInfo proxyInfo = null,
                Uri catalogLocation = null,
                Dictionary<string, object> extendedParameters = null)
        {
            return RunOperationAsync<UpdatesDownloadResult>(
                service => service.DownloadUpdates(_ApplicationInfo, updateComponents, proxyInfo, catalogLocation, extendedParameters),
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Reinstalls the system's drivers from its driver library (Advanced Driver Restore).
        /// </summary>
        public Task<DriverRestoreApplyResult> ApplyDriverRestoreAsync(
                CancellationToken cancellationToken,
                IProgress<OperationProgress> progress,
                bool rebootConsent,
                ProxyInfo proxyInfo = null,
                Uri cabFilePath = null,
                Dictionary<string, object> extendedParameters = null)
        {
            return RunOperationAsync<DriverRestoreApplyResult>(
                service => extendedParameters == null
                    ? service.ApplyDriverRestore(_ApplicationInfo, rebootConsent, proxyInfo, cabFilePath)
                    : service.ApplyDriverRestoreExtParams(_ApplicationInfo, rebootConsent, proxyInfo, cabFilePath, extendedParameters),
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Collects the system inventory: an <see cref="InventoryData"/>, or the <see cref="ExtendedApplicableUpdatesData"/>
        /// that tells why the inventory could not be collected.
        /// </summary>
        public Task<OperationResult> GetInventoryDataAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress)
        {
            return RunOperationAsync<OperationResult>(
                service => service.GetInventoryData(_ApplicationInfo),
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Follows the operation the service is running (whoever started it) until it ends and returns its result
        /// (null when the service runs no operation or the result is not a <typeparamref name="T"/>).
        /// Canceling the token stops the following, not the operation.
        /// </summary>
        public async Task<T> MonitorCurrentOperationProgressAsync<T>(IProgress<OperationProgress> progress, CancellationToken cancellationToken)
            where T : OperationResult
        {
            var current = Call(service => service.GetCurrentOperationProgress());
            return await MonitorOperationAsync<T>(current.OperationId, progress, cancellationToken, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Cancels the operation this application started.
        /// </summary>
        public void CancelCurrentOperation()
        {
            Call(service => service.CancelCurrentOperation(_ApplicationInfo));
        }

        /// <summary>
        /// The request of the operation the service is running (or ran last).
        /// </summary>
        public OperationRequest GetCurrentOperationRequest()
        {
            return Call(service => service.GetCurrentOperationRequest());
        }

        private async Task<T> RunOperationAsync<T>(Func<IUpdate, Guid> start, IProgress<OperationProgress> progress, CancellationToken cancellationToken)
            where T : OperationResult
        {
            cancellationToken.ThrowIfCancellationRequested();
            var operationId = Call(start);
            _Logger.Debug($"Operation {operationId} started for {_ApplicationInfo.Name}");
            return await MonitorOperationAsync<T>(operationId, progress, cancellationToken, true).ConfigureAwait(false);
        }

        private async Task<T> MonitorOperationAsync<T>(Guid operationId, IProgress<OperationProgress> progress, CancellationToken cancellationToken, bool isOwner)
            where T : OperationResult
        {
            var cancelRequested = false;
            while (true)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    if (!isOwner)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    if (!cancelRequested)
                    {
                        cancelRequested = true;
                        CancelCurrentOperation();
                    }
                }

                var operationProgress = Call(service => service.GetOperationProgress(operationId));
                progress?.Report(operationProgress);

                if (operationProgress.IsCompleted)
                {
                    if (operationProgress.IsCanceled)
                    {
                        throw new UpdateOperationCancellationException($"Operation {operationProgress.InvocationName} [{operationId}] was canceled");
                    }
                    if (operationProgress.IsFaulted)
                    {
                        throw operationProgress.Exception
                              ?? new InvalidOperationException($"Operation {operationProgress.InvocationName} [{operationId}] failed");
                    }
                    var result = Call(service => service.GetOperationResult(operationId));
                    return result as T;
                }

                await Task.Delay(POLL_INTERVAL).ConfigureAwait(false);
            }
        }

        #endregion

        #region Channel

        private TResult Call<TResult>(Func<IUpdate, TResult> call, bool findAgain = true)
        {
            var channel = GetChannel();
            try
            {
                return call(channel);
            }
            catch (Exception ex) when (findAgain && (ex is EndpointNotFoundException || ex is CommunicationObjectFaultedException))
            {
                // the request did not reach the service (the shell unloaded the idle module, or the session ended):
                // find the service again, registering the module when needed, and send the request once more
                _Logger.Info($"The update service is to be found again: {ex.Message}");
                ResetChannel();
                return Call(call, false);
            }
            catch (FaultException<ExceptionDetail> fault)
            {
                throw ToServiceException(fault);
            }
            catch (CommunicationException)
            {
                ResetChannel();
                throw;
            }
            catch (TimeoutException)
            {
                ResetChannel();
                throw;
            }
        }

        private void Call(Action<IUpdate> call)
        {
            Call<object>(service =>
            {
                call(service);
                return null;
            });
        }

        private IUpdate GetChannel()
        {
            lock (_ChannelSync)
            {
                if (_Disposed)
                {
                    throw new ObjectDisposedException(nameof(UpdateClient));
                }

                if (_Channel == null || ((ICommunicationObject)_Channel).State != CommunicationState.Opened
                                     && ((ICommunicationObject)_Channel).State != CommunicationState.Created)
                {
                    CloseChannel();
                    var address = FindServiceAddress();
                    var endpoint = BindingEndpointFactory.Create(
                        BindingEndpointFactory.MODULE_CONTAINER,
                        typeof(IUpdate).GetCustomAttribute<BindingBehaviorAttribute>(false),
                        binding =>
                        {
                            binding.OpenTimeout = ServiceCfg.Service.OpenTimeout;
                            binding.CloseTimeout = ServiceCfg.Service.CloseTimeout;
                            binding.ReceiveTimeout = ServiceCfg.Service.ReceiveTimeout;
                            binding.SendTimeout = ServiceCfg.Service.SendTimeout;
                        });
                    _ChannelFactory = new ChannelFactory<IUpdate>(endpoint.Binding, new EndpointAddress(address));
                    _Channel = _ChannelFactory.CreateChannel();
                }

                return _Channel;
            }
        }

        /// <summary>
        /// Asks the shell for the address of the update service, registering the module when it is not loaded.
        /// </summary>
        private static string FindServiceAddress()
        {
            var descriptor = ServiceFactoryPool.Request(MODULE_NAME);
            string address = null;
            if (descriptor?.TypeToEndpointMap == null
                || !descriptor.TypeToEndpointMap.TryGetValue(typeof(IUpdate).FullName, out address))
            {
                throw new InvalidOperationException("The update service is not available: the update module could not be registered");
            }
            return address;
        }

        /// <summary>
        /// The exception the service threw, as its own type when this side knows it, else the fault itself.
        /// </summary>
        private static Exception ToServiceException(FaultException<ExceptionDetail> fault)
        {
            var detail = fault.Detail;
            while (detail != null)
            {
                var type = AppDomain.CurrentDomain.GetAssemblies()
                                    .Select(assembly => assembly.GetType(detail.Type, false))
                                    .FirstOrDefault(found => found != null);
                if (type != null && typeof(Exception).IsAssignableFrom(type)
                    && type != typeof(Exception) && type != typeof(AggregateException))
                {
                    var ctor = type.GetConstructor(new[] { typeof(string) });
                    if (ctor != null)
                    {
                        return (Exception)ctor.Invoke(new object[] { detail.Message });
                    }
                }
                detail = detail.InnerException;
            }
            return fault;
        }

        private void ResetChannel()
        {
            lock (_ChannelSync)
            {
                CloseChannel();
            }
        }

        private void CloseChannel()
        {
            if (_Channel != null)
            {
                try
                {
                    ((IClientChannel)_Channel).Close();
                }
                catch (Exception)
                {
                    ((IClientChannel)_Channel).Abort();
                }
                _Channel = null;
            }

            if (_ChannelFactory != null)
            {
                try
                {
                    _ChannelFactory.Close();
                }
                catch (Exception)
                {
                    _ChannelFactory.Abort();
                }
                _ChannelFactory = null;
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            lock (_ChannelSync)
            {
                if (!_Disposed)
                {
                    CloseChannel();
                    _Disposed = true;
                }
            }
        }

        #endregion
    }
}
