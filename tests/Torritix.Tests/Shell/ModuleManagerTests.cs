using System;
using System.IO;
using System.ServiceModel;
using Torritix.Obviria.ServiceShell;
using Xunit;

namespace Torritix.Tests.Shell
{
    /// <summary>
    /// The module container: a signed module is loaded into an AppDomain of its own and its services are reachable
    /// at the endpoints it hands out; unsigned or foreign files are refused; references count down to the unload.
    /// </summary>
    public class ModuleManagerTests
    {
        private const string MODULE_GUID = "6D1B3C1E-7A52-4C1F-9B8E-2F4C7B0A5E11";

        [ServiceContract(Name = "IEcho", Namespace = "http://torritix.com/tests/shellmodule")]
        public interface IEcho
        {
            [OperationContract]
            string Echo(string text);
        }

        [Fact]
        public void RegistersSignedModuleServesItAndUnloadsWithLastReference()
        {
            var folder = ShellTestFiles.NewFolder();
            var module = ShellTestFiles.CompileTestModule(folder);
            var signed = Path.Combine(folder, "Signed", Path.GetFileName(module));
            Directory.CreateDirectory(Path.GetDirectoryName(signed));
            ShellTestFiles.Sign(module, signed);

            var manager = new ModuleManager();
            var descriptor = manager.Register(signed, false, 60);
            Assert.NotNull(descriptor);
            try
            {
                Assert.Equal(descriptor.Token, manager.Request(new Guid(MODULE_GUID)).Token);
                Assert.Equal(descriptor.Token, manager.Request("Torritix.Tests.ShellModule").Token);

                var address = descriptor.TypeToEndpointMap["Torritix.Tests.ShellModule.IEcho"];
                using (var factory = new ChannelFactory<IEcho>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address)))
                {
                    var echo = factory.CreateChannel();
                    var answer = echo.Echo("ping");
                    ((IClientChannel)echo).Close();
                    Assert.StartsWith("echo: ping from Torritix.Tests.ShellModule", answer);
                }

                // a second registration of the same file adds a reference: one unregister leaves it loaded
                Assert.Null(manager.Register(signed, false, 60));
                Assert.True(manager.Unregister(descriptor.Token));
                Assert.NotNull(manager.Request(new Guid(MODULE_GUID)));
            }
            finally
            {
                manager.Unregister(descriptor.Token);
            }

            Assert.Null(manager.Request(new Guid(MODULE_GUID)));
            Assert.False(manager.Unregister(descriptor.Token));

            // once unloaded, the module registers again and is found again
            var again = manager.Register(signed, false, 60);
            Assert.Equal(again.Token, manager.Request(new Guid(MODULE_GUID)).Token);
            Assert.True(manager.Unregister(again.Token));
        }

        [Fact]
        public void RefusesUnsignedForeignSignedAndNonModuleFiles()
        {
            var folder = ShellTestFiles.NewFolder();
            var module = ShellTestFiles.CompileTestModule(folder);
            var foreign = Path.Combine(folder, "foreign.dll");
            ShellTestFiles.Sign(module, foreign, byMaker: false);
            var notModule = Path.Combine(folder, "notmodule.dll");
            ShellTestFiles.Sign(ShellTestFiles.CompileTestModule(ShellTestFiles.NewFolder(), asModule: false), notModule);

            var manager = new ModuleManager();
            Assert.Null(manager.Register(module, false, 30));
            Assert.Null(manager.Register(foreign, false, 30));
            Assert.Null(manager.Register(notModule, false, 30));
            Assert.Null(manager.Register(Path.Combine(folder, "missing.dll"), false, 30));
        }
    }
}
