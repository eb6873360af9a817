using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Tests.Shell;
using Torritix.Tests.Telemetry;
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

        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(90);

        private readonly LoopbackTelemetryServer _Telemetry = new LoopbackTelemetryServer();
        private readonly Process _Shell;
        private readonly string _Root;
        private readonly AppDomain _Domain;
        private readonly AppDomain _ServiceDomain;
        private readonly string _PreviousDataPath = Environment.GetEnvironmentVariable("TORRITIX_DATA_PATH");

        public RunningShell()
        {
            var root = _Root = ShellTestFiles.NewFolder();
            var install = Path.Combine(root, "install");
            Data = Path.Combine(root, "data");
            Directory.CreateDirectory(install);
            foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory)
                                          .Where(file => file.EndsWith(".dll") || file.EndsWith(".exe") || file.EndsWith(".config")))
            {
                File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
            }
            var service = Path.Combine(install, "Service");
            Directory.CreateDirectory(Path.Combine(service, "Assets"));
            ShellTestFiles.Sign(Path.Combine(install, Torritix.Obviria.UpdateClient.UpdateClient.MODULE_FILE_NAME),
                                Path.Combine(service, Torritix.Obviria.UpdateClient.UpdateClient.MODULE_FILE_NAME));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "LogEntries.xsd"), Path.Combine(service, "Assets", "LogEntries.xsd"));
            // the inventory collector stand-in, signed, where the module looks for it
            var collector = Path.Combine(root, "InvColPC.unsigned.exe");
            ShellTestFiles.Run("mcs", $"-r:System.Xml.Linq.dll -out:\"{collector}\" \"{Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "InvColPC", "Program.cs")}\"");
            ShellTestFiles.Sign(collector, Path.Combine(service, "InvColPC.exe"));
            File.Copy(Path.Combine(service, "InvColPC.exe"), Path.Combine(install, "InvColPC.exe"));
            File.WriteAllText(Path.Combine(install, "ServiceShell.exe.config"),
                "<?xml version=\"1.0\"?><configuration><appSettings>" +
                $"<add key=\"PlatinumConnectionUrl\" value=\"{_Telemetry.Url}\" />" +
                "</appSettings></configuration>");

            var port = GetFreePort();
            var monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            var startInfo = new ProcessStartInfo("mono", $"\"{monoService}\" -l:\"{Path.Combine(root, "shell.lock")}\" -d:\"{install}\" ServiceShell.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = install,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
            startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = Data;
            startInfo.EnvironmentVariables["TORRITIX_NETTCP_PORT"] = port.ToString();
            startInfo.EnvironmentVariables["INVCOLPC_SYSTEM_ID"] = SYSTEM_ID;
            _Shell = Process.Start(startInfo);

            var watch = Stopwatch.StartNew();
            while (!ServiceLog.Contains("ServiceShell started"))
            {
                if (watch.Elapsed > START_TIMEOUT || _Shell.HasExited)
                {
                    Dispose();
                    throw new TimeoutException("The shell did not start: " + ServiceLog);
                }
                Thread.Sleep(250);
            }

            // the client-side state monitor reads the service's state from the data folder
            Environment.SetEnvironmentVariable("TORRITIX_DATA_PATH", Data);
            _Domain = AppDomain.CreateDomain("jobs7-client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            Client = (ClientSide)_Domain.CreateInstanceAndUnwrap(typeof(ClientSide).Assembly.FullName, typeof(ClientSide).FullName);
            Client.Configure(port, install);
            _ServiceDomain = AppDomain.CreateDomain("jobs7-service-side", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            Service = (ServiceSide)_ServiceDomain.CreateInstanceAndUnwrap(typeof(ServiceSide).Assembly.FullName, typeof(ServiceSide).FullName);
        }

        /// <summary>The module's code run beside the shell on its data folder.</summary>
        public ServiceSide Service { get; }

        /// <summary>Calls made from the client's AppDomain.</summary>
        public ClientSide Client { get; }

        /// <summary>The service's data folder (TORRITIX_DATA_PATH of the shell).</summary>
        public string Data { get; }

        public string ServiceLog => ReadShared(Path.Combine(Data, "Torritix", "UpdateService", "Log", "Service.log"));

        public void Dispose()
        {
            if (_Domain != null)
            {
                AppDomain.Unload(_Domain);
            }
            if (_ServiceDomain != null)
            {
                AppDomain.Unload(_ServiceDomain);
            }
            Environment.SetEnvironmentVariable("TORRITIX_DATA_PATH", _PreviousDataPath);
            if (!_Shell.HasExited)
            {
                ShellTestFiles.Run("kill", "-TERM " + _Shell.Id);
                if (!_Shell.WaitForExit(60000))
                {
                    _Shell.Kill();
                }
            }
            _Shell.Dispose();
            _Telemetry.Dispose();
            Directory.Delete(_Root, true);
        }

        private static string ReadShared(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        [CollectionDefinition(COLLECTION)]
        public class Collection : ICollectionFixture<RunningShell>
        {
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
