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
using Torritix.Obviria.ServiceShell;
using Torritix.Obviria.ServiceShell.Configuration;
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
    public class UpdateServiceTests
    {
        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(90);

        [Fact]
        public void SignedUpdateModuleRegistersAndServesTheUpdateContract()
        {
            var service = Path.Combine(ShellTestFiles.NewFolder(), "Service");
            var module = InstallSignedModule(service);

            var manager = new ModuleManager();
            var descriptor = manager.Register(module, false, 120);
            Assert.NotNull(descriptor);
            try
            {
                Assert.Contains(typeof(IUpdate).FullName, descriptor.TypeToEndpointMap.Keys);
                Assert.Equal(descriptor.Token, manager.Request(Torritix.Obviria.UpdateClient.UpdateClient.MODULE_GUID).Token);
                Assert.Equal(descriptor.Token, manager.Request("Torritix.Obviria.Update").Token);
            }
            finally
            {
                manager.Unregister(descriptor.Token);
            }

            Assert.Null(manager.Request(Torritix.Obviria.UpdateClient.UpdateClient.MODULE_GUID));
        }

        [Fact]
        public void UpdateClientRegistersTheModuleWithTheRunningShellAndCallsTheService()
        {
            var root = ShellTestFiles.NewFolder();
            var install = Path.Combine(root, "install");
            var data = Path.Combine(root, "data");
            Directory.CreateDirectory(install);
            foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory)
                                          .Where(file => file.EndsWith(".dll") || file.EndsWith(".exe") || file.EndsWith(".config")))
            {
                File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
            }
            InstallSignedModule(Path.Combine(install, "Service"));

            using (var telemetry = new LoopbackTelemetryServer())
            {
                // telemetry of the service goes to this machine
                File.WriteAllText(Path.Combine(install, "ServiceShell.exe.config"),
                    "<?xml version=\"1.0\"?><configuration><appSettings>" +
                    $"<add key=\"PlatinumConnectionUrl\" value=\"{telemetry.Url}\" />" +
                    "</appSettings></configuration>");

                var port = GetFreePort();
                var monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
                var startInfo = new ProcessStartInfo("mono", $"\"{monoService}\" -l:\"{Path.Combine(root, "shell.lock")}\" -d:\"{install}\" ServiceShell.exe")
                {
                    UseShellExecute = false,
                    WorkingDirectory = install,
                };
                startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
                startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = data;
                startInfo.EnvironmentVariables["TORRITIX_NETTCP_PORT"] = port.ToString();
                var serviceLog = Path.Combine(data, "Torritix", "UpdateService", "Log", "Service.log");

                using (var shell = Process.Start(startInfo))
                {
                    try
                    {
                        Assert.True(WaitForLog(serviceLog, "ServiceShell started", shell), ReadLog(serviceLog));
                        Assert.DoesNotContain("Torritix.Obviria.Update.dll' is registered", ReadLog(serviceLog));

                        var domain = AppDomain.CreateDomain("update-client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
                        try
                        {
                            var caller = (ClientCaller)domain.CreateInstanceAndUnwrap(typeof(ClientCaller).Assembly.FullName, typeof(ClientCaller).FullName);
                            var answers = caller.Call(port, install);

                            Assert.Equal("GetLastCheck:" + DateTime.MinValue.ToString("o"), answers[0]);
                            Assert.Equal("GetInstalledComponentList:0", answers[1]);
                            Assert.Equal("GetPendingInstallUpdates:null", answers[2]);
                            Assert.Equal("GetCurrentOperationRequest:InvalidOperationException", answers[3]);
                        }
                        finally
                        {
                            AppDomain.Unload(domain);
                        }

                        Assert.Contains("Torritix.Obviria.Update.dll' is registered", ReadLog(serviceLog));
                    }
                    finally
                    {
                        ShellTestFiles.Run("kill", "-TERM " + shell.Id);
                        if (!shell.WaitForExit(60000))
                        {
                            shell.Kill();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the client in an AppDomain of its own: its settings point it at the shell under test.
        /// </summary>
        public class ClientCaller : MarshalByRefObject
        {
            public string[] Call(int port, string installPath)
            {
                ConfigManager.Configure(typeof(CommonCfg), new CacheProvider(new MemoryStorage()));
                ConfigManager.Configure(typeof(ServiceCfg), new CacheProvider(new MemoryStorage()));
                CommonCfg.NetTcpPort = port;
                ServiceCfg.InstallPath = installPath;

                var answers = new List<string>();
                using (var client = new Torritix.Obviria.UpdateClient.UpdateClient(new ApplicationInfo("Torritix.Tests", "1.0")))
                {
                    answers.Add("GetLastCheck:" + client.GetLastCheck().ToString("o"));
                    answers.Add("GetInstalledComponentList:" + client.GetInstalledComponentList().Count);
                    answers.Add("GetPendingInstallUpdates:" + (client.GetPendingInstallUpdates() == null ? "null" : "data"));
                    try
                    {
                        answers.Add("GetCurrentOperationRequest:" + client.GetCurrentOperationRequest());
                    }
                    catch (Exception ex)
                    {
                        answers.Add("GetCurrentOperationRequest:" + ex.GetType().Name);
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
