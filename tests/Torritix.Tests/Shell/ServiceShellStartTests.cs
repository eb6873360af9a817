using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Torritix.Obviria.ServiceShell.Core;
using Xunit;

namespace Torritix.Tests.Shell
{
    /// <summary>
    /// The shell as mono-service runs it: Program.Main and Main.OnStart configure logging, settings, folders and
    /// registry keys, register the signed modules of the Service folder and host the module container over WCF
    /// (net.tcp on 127.0.0.1); SIGTERM runs OnStop.
    /// </summary>
    public class ServiceShellStartTests
    {
        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(90);
        private static readonly Guid MODULE_GUID = new Guid("6D1B3C1E-7A52-4C1F-9B8E-2F4C7B0A5E11");

        [ServiceContract(Name = "IEcho", Namespace = "http://torritix.com/tests/shellmodule")]
        public interface IEcho
        {
            [OperationContract]
            string Echo(string text);
        }

        [Fact]
        public void StartsServesTheModuleContainerAndStops()
        {
            var root = ShellTestFiles.NewFolder();
            var install = Path.Combine(root, "install");
            var data = Path.Combine(root, "data");
            var registry = Path.Combine(root, "registry");
            Directory.CreateDirectory(Path.Combine(install, "Service"));
            foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory)
                                          .Where(file => file.EndsWith(".dll") || file.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
            }

            var module = ShellTestFiles.CompileTestModule(root);
            var signed = Path.Combine(install, "Service", Path.GetFileName(module));
            ShellTestFiles.Sign(module, signed);
            File.Copy(module, Path.Combine(install, "Service", "Unsigned.dll"));
            var foreign = Path.Combine(root, "foreign.dll");
            ShellTestFiles.Sign(module, foreign, byMaker: false);
            var notModule = Path.Combine(root, "notmodule.dll");
            ShellTestFiles.Sign(ShellTestFiles.CompileTestModule(ShellTestFiles.NewFolder(), asModule: false), notModule);

            var port = GetFreePort();
            var monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            var startInfo = new ProcessStartInfo("mono", $"\"{monoService}\" -l:\"{Path.Combine(root, "shell.lock")}\" -d:\"{install}\" ServiceShell.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = install,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = data;
            startInfo.EnvironmentVariables["TORRITIX_NETTCP_PORT"] = port.ToString();

            var serviceLog = Path.Combine(data, "Torritix", "UpdateService", "Log", "Service.log");
            var startLog = Path.Combine(data, "Torritix", "UpdateService", "Log", "ServiceStart.log");

            using (var shell = Process.Start(startInfo))
            {
                try
                {
                    Assert.True(WaitForLog(serviceLog, "ServiceShell started with NetTcp", shell), ReadLog(serviceLog) + ReadLog(startLog));

                    // start sequence: settings, registry keys, main log, modules of the Service folder
                    var start = ReadLog(startLog);
                    Assert.Contains("Initialized settings", start);
                    Assert.Contains(@"Service registry key created successfully HKLM\SOFTWARE\TORRITIX\UpdateService\Service", start);
                    Assert.True(Directory.Exists(Path.Combine(registry, "LocalMachine", "software", "torritix", "updateservice", "service")));
                    var log = ReadLog(serviceLog);
                    Assert.Contains("Torritix.Tests.ShellModule.dll' is registered", log);
                    Assert.Contains("Unsigned.dll' cannot be registered because the signature is not valid", log);

                    var binding = new NetTcpBinding(SecurityMode.None);
                    var address = new EndpointAddress($"net.tcp://127.0.0.1:{port}/Torritix/ModuleContainer");
                    using (var factory = new ChannelFactory<IModuleContainer>(binding, address))
                    {
                        var container = factory.CreateChannel();
                        Assert.Null(container.Request(Guid.NewGuid()));
                        Assert.Null(container.Request("NoSuchModule"));

                        // unsigned (at start), signed by another vendor, signed but not a module, missing: refused
                        Assert.Null(container.Register(Path.Combine(install, "ServiceShell.exe"), true, 30));
                        Assert.Null(container.Register(foreign, false, 30));
                        Assert.Null(container.Register(notModule, false, 30));
                        Assert.Null(container.Register(Path.Combine(root, "missing.dll"), false, 30));

                        // the signed module of the Service folder is found by GUID and name, its service answers
                        // from the module's AppDomain
                        var registered = container.Request(MODULE_GUID);
                        Assert.NotNull(registered);
                        Assert.Equal(registered.Token, container.Request("Torritix.Tests.ShellModule").Token);
                        var echoAddress = registered.TypeToEndpointMap["Torritix.Tests.ShellModule.IEcho"];
                        using (var echoFactory = new ChannelFactory<IEcho>(binding, new EndpointAddress(echoAddress)))
                        {
                            var echo = echoFactory.CreateChannel();
                            Assert.StartsWith("echo: ping from Torritix.Tests.ShellModule", echo.Echo("ping"));
                            ((IClientChannel)echo).Close();
                        }

                        // a second registration adds a reference; the last one unloads it
                        Assert.Null(container.Register(signed, false, 60));
                        Assert.True(container.Unregister(registered.Token));
                        Assert.NotNull(container.Request(MODULE_GUID));
                        Assert.True(container.Unregister(registered.Token));
                        Assert.Null(container.Request(MODULE_GUID));
                        ((IClientChannel)container).Close();
                    }

                    ShellTestFiles.Run("kill", "-TERM " + shell.Id);
                    Assert.True(shell.WaitForExit(60000), "the shell did not stop");
                    log = ReadLog(serviceLog);
                    Assert.Contains("Torritix.Tests.ShellModule.dll' is unregistered", log);
                    Assert.Contains("ServiceShell stopped", log);
                }
                finally
                {
                    if (!shell.HasExited)
                    {
                        shell.Kill();
                    }
                }
            }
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
