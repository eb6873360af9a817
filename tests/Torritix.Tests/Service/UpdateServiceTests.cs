using System;
using System.Collections.Generic;
using System.Threading;
using Torritix.Obviria.ServiceShell;
using Torritix.Obviria.Update;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Service
{
    /// <summary>
    /// The update module as the shell hosts it: the signed module registers with the module container and serves
    /// IUpdate; a client reaches it through UpdateClient, which registers the module when the shell has not loaded it.
    /// </summary>
    public class UpdateServiceTests : IClassFixture<UpdateServiceTests.RunningShell>
    {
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

            Assert.Equal("GetInstalledComponentList:0", answers[0]);
            Assert.Equal("GetPendingInstallUpdates:null", answers[1]);
            Assert.Contains("Torritix.Obviria.Update.dll' is registered", TestShell.ReadShared(_Shell.ServiceLog));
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
            private readonly TestShell _Shell = new TestShell();

            public RunningShell()
            {
                _Shell.InstallUpdateModule();
                // telemetry of the service goes to this machine
                _Shell.UseTelemetryServer();
                _Shell.Start();
                StartLog = TestShell.ReadShared(ServiceLog);
            }

            public string Install => _Shell.Install;

            public int Port => _Shell.Port;

            public string ServiceLog => _Shell.ServiceLog;

            public string StartLog { get; }

            /// <summary>
            /// Runs a method of <see cref="ClientCaller"/> in an AppDomain whose settings point the client at this shell.
            /// </summary>
            public string[] CallClient(string method)
            {
                var domain = TestShell.NewDomain("update-client");
                try
                {
                    var caller = TestShell.CreateIn<ClientCaller>(domain);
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
                _Shell.Dispose();
            }
        }

        /// <summary>
        /// Runs the client in an AppDomain of its own: its settings point it at the shell under test.
        /// </summary>
        public class ClientCaller : ShellClient
        {
            public string[] CallDuringScheduledAction()
            {
                var answers = new List<string>();
                using (var client = new Torritix.Obviria.UpdateClient.UpdateClient(new ApplicationInfo("Torritix.Tests", "1.0")))
                {
                    CallService(service =>
                    {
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
                        }
                        return answers;
                    });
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

            public string[] Call()
            {
                var answers = new List<string>();
                var application = new ApplicationInfo("Torritix.Tests", "1.0");
                using (var client = new Torritix.Obviria.UpdateClient.UpdateClient(application))
                {
                    answers.Add("GetInstalledComponentList:" + client.GetInstalledComponentList().Count);
                    answers.Add("GetPendingInstallUpdates:" + (CallService(service => service.GetPendingInstallUpdates(application)) == null ? "null" : "data"));
                }
                return answers.ToArray();
            }
        }
    }
}
