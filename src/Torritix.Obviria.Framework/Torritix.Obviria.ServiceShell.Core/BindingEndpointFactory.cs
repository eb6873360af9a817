using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Binding and address of a named endpoint, by <see cref="CommonCfg.BindingMode"/>: named pipes
    /// (net.pipe://localhost/Torritix/{name}) or TCP on <see cref="CommonCfg.NetTcpHost"/>
    /// (net.tcp://host:port/Torritix/{name}). The module container ("ModuleContainer") listens on
    /// <see cref="CommonCfg.NetTcpPort"/>; other endpoints (those of modules, each in an AppDomain of its own)
    /// take a free port each.
    /// </summary>
    public static class BindingEndpointFactory
    {
        /// <summary>
        /// Name of the shell's module container endpoint.
        /// </summary>
        public const string MODULE_CONTAINER = "ModuleContainer";

        private const string PATH_ROOT = "Torritix";

        /// <summary>
        /// Binding and address of a named endpoint.
        /// </summary>
        /// <param name="name">Endpoint name (the last part of the address)</param>
        /// <param name="bindingBehavior">What the contract declares for its binding, or null</param>
        /// <param name="configure">Sets the timeouts of the binding, or null</param>
        public static BindingEndpoint Create(string name, BindingBehaviorAttribute bindingBehavior, Action<Binding> configure)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Binding binding;
            Uri address;
            var transferMode = bindingBehavior?.TransferMode ?? TransferMode.Buffered;

            switch ((BindingMode)CommonCfg.BindingMode)
            {
                case BindingMode.NamedPipe:
                    binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                    {
                        MaxReceivedMessageSize = int.MaxValue,
                        MaxBufferPoolSize = int.MaxValue,
                        ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                        TransferMode = transferMode,
                    };
                    address = new Uri($"net.pipe://localhost/{PATH_ROOT}/{name}");
                    break;

                case BindingMode.NetTcp:
                    binding = new NetTcpBinding(SecurityMode.None)
                    {
                        MaxReceivedMessageSize = int.MaxValue,
                        MaxBufferPoolSize = int.MaxValue,
                        ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                        TransferMode = transferMode,
                    };
                    var host = (string)CommonCfg.NetTcpHost;
                    var port = name == MODULE_CONTAINER ? (int)CommonCfg.NetTcpPort : GetFreePort(host);
                    address = new Uri($"net.tcp://{host}:{port}/{PATH_ROOT}/{name}");
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(CommonCfg.BindingMode), CommonCfg.BindingMode.Value, null);
            }

            configure?.Invoke(binding);

            return new BindingEndpoint(binding, address);
        }

        private static int GetFreePort(string host)
        {
            var listener = new TcpListener(IPAddress.TryParse(host, out var address) ? address : IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }
    }

    /// <summary>
    /// A binding and the address to use it at.
    /// </summary>
    public sealed class BindingEndpoint
    {
        public BindingEndpoint(Binding binding, Uri endpointAddress)
        {
            Binding = binding;
            EndpointAddress = endpointAddress;
        }

        public Binding Binding { get; }

        public Uri EndpointAddress { get; }
    }
}
