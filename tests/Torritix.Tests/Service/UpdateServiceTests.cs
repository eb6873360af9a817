using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;
using Torritix.Tests.Shell;
using Torritix.Tests.Telemetry;
using Xunit;

namespace Torritix.Tests.Service
{
    /// <summary>
    /// The update module as the shell hosts it: the signed module registers with the module container and serves
    /// IUpdate; a client reaches it through UpdateClient, which registers the module when the shell has not loaded it.
    /// </summary>
    public class UpdateServiceTests : IClassFixture<UpdateServiceTests.RunningShell>
    {
        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(90);

        private readonly RunningShell _Shell;

        public UpdateServiceTests(RunningShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void UpdateClientRegistersTheModuleWithTheRunningShellAndCallsTheService()
        {
            Assert.DoesNotContain("Torritix.Obviria.Update.dll' is registered", _Shell.StartLog);

            var answers = _Shell.CallClient(nameof(ClientCaller.Call));

            Assert.Equal("GetLastCheck:" + DateTime.MinValue.ToString("o"), answers[0]);
            Assert.Equal("GetInstalledComponentList:0", answers[1]);
            Assert.Equal("GetPendingInstallUpdates:null", answers[2]);
            Assert.Equal("GetActivityLog:Torritix.Tests:True", answers[3]);
            Assert.Contains("Torritix.Obviria.Update.dll' is registered", ReadLog(_Shell.ServiceLog));
        }

        [Fact]
        public void OperationsOtherThanScheduledOnesAreRefusedDuringAScheduledAction()
        {
            var answers = _Shell.CallClient(nameof(ClientCaller.CallDuringScheduledAction));

            Assert.Equal("during:ServiceBusyException", answers[0]);
            Assert.Equal("scheduled:ExtendedApplicableUpdatesData", answers[1]);
            Assert.Equal("after:ExtendedApplicableUpdatesData", answers[2]);
        }

        /// <summary>
        /// The shell started as the README starts it (mono-service), with the signed update module in its Service folder.
        /// </summary>
        public sealed class RunningShell : IDisposable
        {
            private readonly LoopbackTelemetryServer _Telemetry = new LoopbackTelemetryServer();
            private readonly Process _Process;

            public RunningShell()
            {
                var root = ShellTestFiles.NewFolder();
                Install = Path.Combine(root, "install");
                var data = Path.Combine(root, "data");
                Directory.CreateDirectory(Install);
                foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory)
                                              .Where(file => file.EndsWith(".dll") || file.EndsWith(".exe")))
                {
                    File.Copy(file, Path.Combine(Install, Path.GetFileName(file)));
                }
                InstallSignedModule(Path.Combine(Install, "Service"));

                // telemetry of the service goes to this machine
                File.WriteAllText(Path.Combine(Install, "ServiceShell.exe.config"),
                    "<?xml version=\"1.0\"?><configuration><appSettings>" +
                    $"<add key=\"PlatinumConnectionUrl\" value=\"{_Telemetry.Url}\" />" +
                    "</appSettings></configuration>");

                Port = GetFreePort();
                var monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
                var startInfo = new ProcessStartInfo("mono", $"\"{monoService}\" -l:\"{Path.Combine(root, "shell.lock")}\" -d:\"{Install}\" ServiceShell.exe")
                {
                    UseShellExecute = false,
                    WorkingDirectory = Install,
                };
                startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
                startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = data;
                startInfo.EnvironmentVariables["TORRITIX_NETTCP_PORT"] = Port.ToString();
                ServiceLog = Path.Combine(data, "Torritix", "UpdateService", "Log", "Service.log");

                _Process = Process.Start(startInfo);
                if (!WaitForLog(ServiceLog, "ServiceShell started", _Process))
                {
                    var log = ReadLog(ServiceLog);
                    Dispose();
                    throw new InvalidOperationException("The shell did not start: " + log);
                }
                StartLog = ReadLog(ServiceLog);
            }

            public string Install { get; }

            public int Port { get; }

            public string ServiceLog { get; }

            public string StartLog { get; }

            /// <summary>
            /// Runs a method of <see cref="ClientCaller"/> in an AppDomain whose settings point the client at this shell.
            /// </summary>
            public string[] CallClient(string method)
            {
                var domain = AppDomain.CreateDomain("update-client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
                try
                {
                    var caller = (ClientCaller)domain.CreateInstanceAndUnwrap(typeof(ClientCaller).Assembly.FullName, typeof(ClientCaller).FullName);
                    caller.Configure(Port, Install);
                    return (string[])typeof(ClientCaller).GetMethod(method).Invoke(caller, null);
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }

            public void Dispose()
            {
                try
                {
                    ShellTestFiles.Run("kill", "-TERM " + _Process.Id);
                    if (!_Process.WaitForExit(60000))
                    {
                        _Process.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                }
                _Process.Dispose();
                _Telemetry.Dispose();
            }
        }

        /// <summary>
        /// Runs the client in an AppDomain of its own: its settings point it at the shell under test.
        /// </summary>
        public class ClientCaller : MarshalByRefObject
        {
            public void Configure(int port, string installPath)
            {
                ConfigManager.Configure(typeof(CommonCfg), new CacheProvider(new MemoryStorage()));
                ConfigManager.Configure(typeof(ServiceCfg), new CacheProvider(new MemoryStorage()));
                CommonCfg.NetTcpPort = port;
                ServiceCfg.InstallPath = installPath;
            }

            public string[] CallDuringScheduledAction()
            {
                var answers = new List<string>();
                using (var client = new Torritix.Obviria.UpdateClient.UpdateClient(new ApplicationInfo("Torritix.Tests", "1.0")))
                {
                    client.GetLastCheck();
                    var service = OpenUpdateService();
                    service.SetScheduledActionState(true);
                    try
                    {
                        answers.Add("during:" + Run(() => client.GetInventoryDataAsync(CancellationToken.None, null).Result));
                        answers.Add("scheduled:" + Run(() => client.GetApplicableUpdatesDataAsync(CancellationToken.None, null, null, null, null,
                                                                  new Dictionary<string, object> { { "IS_SCHEDULED_ACTION", true } }).Result));
                    }
                    finally
                    {
                        service.SetScheduledActionState(false);
                        ((System.ServiceModel.IClientChannel)service).Close();
                    }
                    answers.Add("after:" + Run(() => client.GetInventoryDataAsync(CancellationToken.None, null).Result));
                }
                return answers.ToArray();
            }

            private static string Run(Func<OperationResult> operation)
            {
                try
                {
                    return operation()?.GetType().Name ?? "null";
                }
                catch (Exception ex)
                {
                    return ex.GetBaseException().GetType().Name;
                }
            }

            /// <summary>
            /// A plain channel to the update service (for the calls UpdateClient does not make).
            /// </summary>
            private static IUpdate OpenUpdateService()
            {
                var endpoint = BindingEndpointFactory.Create(BindingEndpointFactory.MODULE_CONTAINER, null, null);
                var container = new System.ServiceModel.ChannelFactory<IModuleContainer>(endpoint.Binding, new System.ServiceModel.EndpointAddress(endpoint.EndpointAddress)).CreateChannel();
                var address = container.Request(Torritix.Obviria.UpdateClient.UpdateClient.MODULE_GUID).TypeToEndpointMap[typeof(IUpdate).FullName];
                return new System.ServiceModel.ChannelFactory<IUpdate>(endpoint.Binding, new System.ServiceModel.EndpointAddress(address)).CreateChannel();
            }

            public string[] Call()
            {
                var answers = new List<string>();
                using (var client = new Torritix.Obviria.UpdateClient.UpdateClient(new ApplicationInfo("Torritix.Tests", "1.0")))
                {
                    answers.Add("GetLastCheck:" + client.GetLastCheck().ToString("o"));
                    answers.Add("GetInstalledComponentList:" + client.GetInstalledComponentList().Count);
                    answers.Add("GetPendingInstallUpdates:" + (client.GetPendingInstallUpdates() == null ? "null" : "data"));

                    using (var other = new Torritix.Obviria.UpdateClient.UpdateClient(new ApplicationInfo("Torritix.Tests.Other", "1.0")))
                    {
                        other.GetLastUpdate();
                    }

                    // the activity log of the last hour: this application's entries only
                    using (var stream = client.GetActivityLog(TimeRange.Last(TimeSpan.FromHours(1)), Language.English))
                    {
                        var entries = XDocument.Load(stream).Root.Elements("LogEntry").ToList();
                        answers.Add("GetActivityLog:" + string.Join("|", entries.Select(entry => (string)entry.Element("appname")).Distinct())
                                    + ":" + entries.Any(entry => (string)entry.Element("message") == "Getting list of installed components..."));
                    }
                }
                return answers.ToArray();
            }
        }

        /// <summary>
        /// Signs a copy of the built update module into the folder, with the schema it ships with.
        /// </summary>
        private static string InstallSignedModule(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Assets"));
            var built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Torritix.Obviria.UpdateClient.UpdateClient.MODULE_FILE_NAME);
            var module = Path.Combine(folder, Path.GetFileName(built));
            ShellTestFiles.Sign(built, module);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "LogEntries.xsd"), Path.Combine(folder, "Assets", "LogEntries.xsd"));
            return module;
        }

        private static bool WaitForLog(string path, string text, Process process)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < START_TIMEOUT && !process.HasExited)
            {
                if (ReadLog(path).Contains(text))
                {
                    return true;
                }

                Thread.Sleep(250);
            }

            return ReadLog(path).Contains(text);
        }

        private static string ReadLog(string path)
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
