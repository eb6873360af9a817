using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Client side of the module container: finds a registered module by name and makes channels to its services.
    /// </summary>
    public static partial class ServiceFactoryPool
    {
        private static readonly Dictionary<string, ServiceFactory> _Factories =
            new Dictionary<string, ServiceFactory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Channel factory of the registered module of that name (asks the shell's module container once a name).
        /// Throws when the shell cannot be reached or the module is not registered.
        /// </summary>
        public static ServiceFactory Get(string moduleName)
        {
            lock (_Factories)
            {
                if (_Factories.TryGetValue(moduleName, out var factory))
                {
                    return factory;
                }
            }

            ServiceFactoryDescriptor descriptor;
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
                    descriptor = moduleContainer.Request(moduleName);
                    ((IClientChannel)moduleContainer).Close();
                }
                catch (Exception)
                {
                    ((IClientChannel)moduleContainer).Abort();
                    throw;
                }
            }

            if (descriptor == null)
            {
                throw new InvalidOperationException($"Module '{moduleName}' is not registered");
            }

            var created = new ServiceFactory(descriptor);
            lock (_Factories)
            {
                _Factories[moduleName] = created;
            }

            return created;
        }
    }

    /// <summary>
    /// Makes channels to the services of a registered module.
    /// </summary>
    public sealed partial class ServiceFactory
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
