using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.ServiceJobs
{
    /// <summary>
    /// The service shell started under mono-service from a copy of the build, with the signed update module in its
    /// Service folder, its own registry and data folder; clients run in an AppDomain of their own pointed at it.
    /// </summary>
    public sealed class RunningShell : IDisposable
    {
        /// <summary>The test classes that share one running shell.</summary>
        public const string COLLECTION = "Service jobs running shell";

        /// <summary>System ID the inventory collector reports (the test system of Data/Domain/Catalog.xml).</summary>
        public const string SYSTEM_ID = "0A1B";

        private readonly TestShell _Shell = new TestShell(withConfigs: true);
        private readonly string _PreviousDataPath = Environment.GetEnvironmentVariable("TORRITIX_DATA_PATH");
        private readonly TcpListener _SilentServer = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<Socket> _Held = new List<Socket>();

        public RunningShell()
        {
            _Shell.InstallUpdateModule();
            // the inventory collector stand-in, signed, where the module looks for it
            _Shell.InstallCollector(_Shell.Service, _Shell.Install);
            _Shell.UseTelemetryServer();
            _Shell.Variables["INVCOLPC_SYSTEM_ID"] = SYSTEM_ID;
            // the online base location: a server on this machine that takes each connection and never answers
            _SilentServer.Start();
            new Thread(HoldConnections) { IsBackground = true }.Start();
            OnlineBase = new Uri($"http://127.0.0.1:{((IPEndPoint)_SilentServer.LocalEndpoint).Port}/");
            _Shell.RunSettingsScript(
                "using Torritix.Obviria.ServiceShell.Configuration;\nusing Torritix.Obviria.ServiceShell.Core.Configuration;\n" +
                "ConfigureConfiguration.Default();\n" +
                $"GlobalCfg.OnlineBaseLocations = new[] {{ \"{OnlineBase}\" }};\n");
            _Shell.Start();

            // the client-side state monitor reads the service's state from the data folder
            Environment.SetEnvironmentVariable("TORRITIX_DATA_PATH", Data);
            Client = _Shell.CreateInDomain<ClientSide>("jobs7-client");
            Service = _Shell.CreateInDomain<ServiceSide>("jobs7-service-side");
        }

        /// <summary>The module's code run beside the shell on its data folder.</summary>
        public ServiceSide Service { get; }

        /// <summary>Calls made from the client's AppDomain.</summary>
        public ClientSide Client { get; }

        /// <summary>The shell's online base location (GlobalCfg.OnlineBaseLocations), a server that never answers.</summary>
        public Uri OnlineBase { get; }

        /// <summary>The service's data folder (TORRITIX_DATA_PATH of the shell).</summary>
        public string Data => _Shell.Data;

        public string ServiceLog => TestShell.ReadShared(_Shell.ServiceLog);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TORRITIX_DATA_PATH", _PreviousDataPath);
            _Shell.Dispose();
            _SilentServer.Stop();
            lock (_Held)
            {
                _Held.ForEach(socket => socket.Close());
            }
        }

        private void HoldConnections()
        {
            try
            {
                while (true)
                {
                    var socket = _SilentServer.AcceptSocket();
                    lock (_Held)
                    {
                        _Held.Add(socket);
                    }
                }
            }
            catch (SocketException)
            {
            }
        }

        [CollectionDefinition(COLLECTION)]
        public class Collection : ICollectionFixture<RunningShell>
        {
        }
    }
}
