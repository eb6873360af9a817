using System;
using System.IO;
using System.ServiceModel;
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
            using (var shell = new TestShell())
            {
                var root = shell.Root;
                var install = shell.Install;
                var module = ShellTestFiles.CompileTestModule(root);
                var signed = Path.Combine(shell.Service, Path.GetFileName(module));
                ShellTestFiles.Sign(module, signed);
                File.Copy(module, Path.Combine(shell.Service, "Unsigned.dll"));
                var foreign = Path.Combine(root, "foreign.dll");
                ShellTestFiles.Sign(module, foreign, byMaker: false);
                var notModule = Path.Combine(root, "notmodule.dll");
                ShellTestFiles.Sign(ShellTestFiles.CompileTestModule(ShellTestFiles.NewFolder(), asModule: false), notModule);

                shell.Start("ServiceShell started with NetTcp");

                // start sequence: settings, registry keys, main log, modules of the Service folder
                var start = TestShell.ReadShared(shell.ServiceStartLog);
                Assert.Contains("Initialized settings", start);
                Assert.Contains(@"Service registry key created successfully HKLM\SOFTWARE\TORRITIX\UpdateService\Service", start);
                Assert.True(Directory.Exists(Path.Combine(shell.Registry, "LocalMachine", "software", "torritix", "updateservice", "service")));
                var log = TestShell.ReadShared(shell.ServiceLog);
                Assert.Contains("Torritix.Tests.ShellModule.dll' is registered", log);
                Assert.Contains("Unsigned.dll' cannot be registered because the signature is not valid", log);

                var binding = new NetTcpBinding(SecurityMode.None);
                var address = new EndpointAddress($"net.tcp://127.0.0.1:{shell.Port}/Torritix/ModuleContainer");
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

                    // a second registration adds a reference; the last one unloads it, and its singleton service is disposed
                    Assert.Equal(registered.Token, container.Register(signed, false, 60).Token);
                    Assert.True(container.Unregister(registered.Token));
                    Assert.NotNull(container.Request(MODULE_GUID));
                    Assert.True(container.Unregister(registered.Token));
                    Assert.Null(container.Request(MODULE_GUID));
                    Assert.True(File.Exists(Path.Combine(install, "EchoService.disposed")), "the module's service was not disposed");
                    ((IClientChannel)container).Close();
                }

                Assert.True(shell.Stop(), "the shell did not stop");
                log = TestShell.ReadShared(shell.ServiceLog);
                Assert.Contains("Torritix.Tests.ShellModule.dll' is unregistered", log);
                Assert.Contains("ServiceShell stopped", log);
            }
        }
    }
}
