using System;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Jobs7
{
    /// <summary>
    /// The service shell started under mono-service from a copy of the build, with the signed update module in its
    /// Service folder, its own registry and data folder; clients run in an AppDomain of their own pointed at it.
    /// </summary>
    public sealed class RunningShell : IDisposable
    {
        /// <summary>The test classes that share one running shell.</summary>
        public const string COLLECTION = "Jobs7 running shell";

        /// <summary>System ID the inventory collector reports (the test system of Data/Domain/Catalog.xml).</summary>
        public const string SYSTEM_ID = "0A1B";

        private readonly TestShell _Shell = new TestShell(withConfigs: true);
        private readonly string _PreviousDataPath = Environment.GetEnvironmentVariable("TORRITIX_DATA_PATH");

        public RunningShell()
        {
            _Shell.InstallUpdateModule();
            // the inventory collector stand-in, signed, where the module looks for it
            _Shell.InstallCollector(_Shell.Service, _Shell.Install);
            _Shell.UseTelemetryServer();
            _Shell.Variables["INVCOLPC_SYSTEM_ID"] = SYSTEM_ID;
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

        /// <summary>The service's data folder (TORRITIX_DATA_PATH of the shell).</summary>
        public string Data => _Shell.Data;

        public string ServiceLog => TestShell.ReadShared(_Shell.ServiceLog);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TORRITIX_DATA_PATH", _PreviousDataPath);
            _Shell.Dispose();
        }

        [CollectionDefinition(COLLECTION)]
        public class Collection : ICollectionFixture<RunningShell>
        {
        }
    }
}
