using System;
using System.IO;
using System.ServiceModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Client side of the module container: finds a module by name and makes channels to its services. A module the
    /// shell has not loaded is registered on request from the shell's Service folder, for the update module's clients
    /// (UpdateClient) and for the modules' own calls alike.
    /// </summary>
    public static class ServiceFactoryPool
    {
        #region Logger

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceFactoryPool));

        #endregion

        #region Constants

        /// <summary>The shell's folder of modules, under its install folder.</summary>
        public const string SERVICE_FOLDER = "Service";

        /// <summary>Seconds the shell may take to load a module registered on request.</summary>
        private const int MODULE_REGISTRATION_TIME = 60;

        #endregion

        #region Methods

        /// <summary>
        /// Channel factory of the module of that name (see <see cref="Request"/>). Throws when the shell cannot be
        /// reached or the module is not registered.
        /// </summary>
        public static ServiceFactory Get(string moduleName)
        {
            var descriptor = Request(moduleName);
            if (descriptor == null)
            {
                throw new InvalidOperationException($"Module '{moduleName}' is not registered");
            }

            return new ServiceFactory(descriptor);
        }

        /// <summary>
        /// Asks the shell's module container for the module of that name (its file name without extension); when the
        /// shell has not loaded it, registers <see cref="GetModulePathName"/> (unregistered by the shell once idle).
        /// Null when the module cannot be registered; throws when the shell cannot be reached.
        /// </summary>
        public static ServiceFactoryDescriptor Request(string moduleName)
        {
            var endpoint = BindingEndpointFactory.Create(BindingEndpointFactory.MODULE_CONTAINER, null, binding =>
            {
                binding.OpenTimeout = ServiceCfg.ModuleContainer.OpenTimeout;
                binding.CloseTimeout = ServiceCfg.ModuleContainer.CloseTimeout;
                binding.ReceiveTimeout = ServiceCfg.ModuleContainer.ReceiveTimeout;
                binding.SendTimeout = ServiceCfg.ModuleContainer.SendTimeout;
            });
            using (var channelFactory = new ChannelFactory<IModuleContainer>(endpoint.Binding, new EndpointAddress(endpoint.EndpointAddress)))
            {
                var moduleContainer = channelFactory.CreateChannel();
                try
                {
                    var descriptor = moduleContainer.Request(moduleName);
                    if (descriptor == null)
                    {
                        var modulePathName = GetModulePathName(moduleName);
                        _Logger.Info($"Registering the module '{modulePathName}'");
                        descriptor = moduleContainer.Register(modulePathName, true, MODULE_REGISTRATION_TIME)
                                     ?? moduleContainer.Request(moduleName);
                    }
                    ((IClientChannel)moduleContainer).Close();
                    return descriptor;
                }
                catch (Exception)
                {
                    ((IClientChannel)moduleContainer).Abort();
                    throw;
                }
            }
        }

        /// <summary>
        /// The module's file in the shell's Service folder: &lt;InstallPath&gt;/Service/&lt;moduleName&gt;.dll, under
        /// <see cref="ServiceCfg.InstallPath"/> or, when that is not set, under this assembly's folder (the shell's).
        /// </summary>
        public static string GetModulePathName(string moduleName)
        {
            string installPath = ServiceCfg.InstallPath;
            if (string.IsNullOrWhiteSpace(installPath))
            {
                installPath = Path.GetDirectoryName(typeof(ServiceFactoryPool).Assembly.Location);
            }
            return Path.Combine(installPath, SERVICE_FOLDER, moduleName + ".dll");
        }

        #endregion
    }

    /// <summary>
    /// Makes channels to the services of a registered module.
    /// </summary>
    public sealed class ServiceFactory
    {
        public ServiceFactory(ServiceFactoryDescriptor descriptor)
        {
            Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
        }

        public ServiceFactoryDescriptor Descriptor { get; }

        /// <summary>
        /// Opens a channel to the module's service of contract T; disposing the result closes it.
        /// </summary>
        public IDisposable Create<T>(out T channel)
        {
            if (!Descriptor.TypeToEndpointMap.TryGetValue(typeof(T).FullName, out var address))
            {
                throw new InvalidOperationException($"The module does not serve '{typeof(T).FullName}'");
            }

            var endpoint = BindingEndpointFactory.Create(BindingEndpointFactory.MODULE_CONTAINER, null, binding =>
            {
                binding.OpenTimeout = ServiceCfg.Service.OpenTimeout;
                binding.CloseTimeout = ServiceCfg.Service.CloseTimeout;
                binding.ReceiveTimeout = ServiceCfg.Service.ReceiveTimeout;
                binding.SendTimeout = ServiceCfg.Service.SendTimeout;
            });
            var channelFactory = new ChannelFactory<T>(endpoint.Binding, new EndpointAddress(address));
            channel = channelFactory.CreateChannel();
            return new ChannelLease(channelFactory, (IClientChannel)channel);
        }

        private sealed class ChannelLease : IDisposable
        {
            private readonly ChannelFactory _Factory;

            private readonly IClientChannel _Channel;

            public ChannelLease(ChannelFactory factory, IClientChannel channel)
            {
                _Factory = factory;
                _Channel = channel;
            }

            public void Dispose()
            {
                try
                {
                    _Channel.Close();
                    _Factory.Close();
                }
                catch (Exception)
                {
                    _Channel.Abort();
                    _Factory.Abort();
                }
            }
        }
    }
}
