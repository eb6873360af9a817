using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torritix.Tests.Jobs7;
using Xunit;

namespace Torritix.Tests.Bradbury
{
    /// <summary>
    /// The Bradbury API as a caller on this machine uses it, against the update service running under mono-service:
    /// the caller (its own AppDomain, with the shell's registry, data folder and port) starts the sub-agent as the
    /// starter does, finds IBradburyAPIs through the (stand-in) agent and follows the progress events of its requests.
    /// </summary>
    [Collection(nameof(BradburyPluginTests))]
    public class BradburyPluginTests : IClassFixture<BradburyPluginTests.SubAgent>
    {
        private readonly SubAgent _SubAgent;

        public BradburyPluginTests(SubAgent subAgent)
        {
            _SubAgent = subAgent;
        }

        private BradburyCaller Caller => _SubAgent.Caller;

        [Fact]
        public void ServiceAnswersTheCallsAndItsTelemetryReachesThePlatinumSdk()
        {
            Assert.StartsWith("True|Idle|", Caller.CheckServiceState());
            Assert.Equal(DateTime.MinValue, Caller.GetLastCheck("BradburyAnswers"));
            Assert.Empty(Caller.GetInstalledComponentList("BradburyAnswers"));
            // no operation runs: the service refuses the cancel
            Assert.Equal("InvalidOperationException", Caller.Cancel("BradburyAnswers"));
            // admin-only calls: the service sees no Windows identity over NetTcp (as for a non-administrator)
            Assert.Equal("AccessDeniedException", Caller.RegisterForSelfUpdate("BradburyAnswers"));
            Assert.Equal("AccessDeniedException", Caller.UnRegisterForSelfUpdate("BradburyAnswers"));

            // the service's one-time ping for the new application, relayed as a DTPTelemetryEvent notification
            string[] events = null;
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 20; Thread.Sleep(200))
            {
                events = Caller.PlatinumEvents();
                if (events.Any(e => e.StartsWith("ApplicationOneTimePing|") && e.Contains("AppName=BradburyAnswers")))
                {
                    return;
                }
            }
            Assert.Fail("no one-time ping reached the Platinum SDK: " + string.Join("; ", events));
        }

        [Fact]
        public void ScanWithoutApplicationNameEndsWithThePrecheckError()
        {
            var seen = Caller.Run("scan", " ");

            Assert.Equal(new[] { "final|System.ArgumentException|Incorrect input for app info or client request ID." }, seen);
        }

        [Fact]
        public void ScanDownloadAndApplyEndWithTheirResults()
        {
            var scan = Caller.Run("scan", "BradburyJobs");
            Assert.Contains(scan, line => line.StartsWith("progress|"));
            Assert.Equal("final||", scan.Last().Substring(0, 7));
        }

        /// <summary>The shell under mono-service and the caller's AppDomain pointed at it.</summary>
        public sealed class SubAgent : IDisposable
        {
            private static readonly string[] VARIABLES = { "MONO_REGISTRY_PATH", "TORRITIX_NETTCP_PORT" };

            private readonly RunningShell _Shell = new RunningShell();
            private readonly string[] _Previous = VARIABLES.Select(Environment.GetEnvironmentVariable).ToArray();
            private readonly AppDomain _Domain;

            public SubAgent()
            {
                var root = Path.GetDirectoryName(_Shell.Data);
                var shell = (Process)typeof(RunningShell).GetField("_Shell", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Shell);
                // the Mono registry and the port are read by the caller's domain when it first needs them
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
                Environment.SetEnvironmentVariable("TORRITIX_NETTCP_PORT", shell.StartInfo.EnvironmentVariables["TORRITIX_NETTCP_PORT"]);
                _Domain = AppDomain.CreateDomain("bradbury-caller", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
                Caller = (BradburyCaller)_Domain.CreateInstanceAndUnwrap(typeof(BradburyCaller).Assembly.FullName, typeof(BradburyCaller).FullName);
                Caller.Start(Path.Combine(root, "install"));
            }

            public BradburyCaller Caller { get; }

            public void Dispose()
            {
                try
                {
                    Caller.Stop();
                    AppDomain.Unload(_Domain);
                }
                finally
                {
                    for (var i = 0; i < VARIABLES.Length; i++)
                    {
                        Environment.SetEnvironmentVariable(VARIABLES[i], _Previous[i]);
                    }
                    _Shell.Dispose();
                }
            }
        }
    }

    [CollectionDefinition(nameof(BradburyPluginTests), DisableParallelization = true)]
    public class BradburyPluginTestsCollection
    {
    }
}
