using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Tests.ScanApply;
using Torritix.Tests.Shell;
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

        /// <summary>A new application of the service (its name holds a ';').</summary>
        private const string APP = "Bradbury;Answers";

        [Fact]
        public void ServiceAnswersTheCallsAndItsTelemetryReachesThePlatinumSdk()
        {
            // the first call of the application: none before the other test's scan, else the time of that scan
            var lastCheck = Caller.GetLastCheck(APP);
            Assert.True(lastCheck == DateTime.MinValue || lastCheck > DateTime.Now.AddMinutes(-10), lastCheck.ToString("o"));
            // nothing of this application runs: the service takes the cancel
            Assert.Equal("none", Caller.Cancel(APP));
            // admin-only calls: the service sees no Windows identity over NetTcp (as for a non-administrator)
            Assert.Equal("AccessDeniedException", Caller.RegisterForSelfUpdate(APP));
            Assert.Equal("AccessDeniedException", Caller.UnRegisterForSelfUpdate(APP));

            // the service's one-time ping for the new application, relayed as a DTPTelemetryEvent notification
            // (its payload holds the ';' that also separates the notification's name from it)
            string[] events = null;
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 20; Thread.Sleep(200))
            {
                events = Caller.PlatinumEvents();
                if (events.Any(e => e.StartsWith("ApplicationOneTimePing|") && e.Contains("AppName=" + APP + ";")))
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

        /// <summary>
        /// Each job runs on the service and ends with one final event carrying its result, after progress events:
        /// the scan of this machine's catalog (ScanApplyShell), the download and the apply of what it found; the
        /// service's last check and installed components follow them.
        /// </summary>
        [Fact]
        public void ScanDownloadAndApplyEndWithTheirResults()
        {
            Assert.StartsWith("True|Idle|", Caller.CheckServiceState());

            var scan = Caller.Run("scan", ScanApplyClient.APPLICATION);
            Assert.Contains(scan, line => line.StartsWith("progress|") && line.EndsWith("|GetApplicableUpdatesData"));
            Assert.Equal("final||code=0 updates=SABIOS,SADRVA,SADRVB,SADRVC failed=", scan.Last());
            Assert.True(Caller.GetLastCheck(ScanApplyClient.APPLICATION) > DateTime.Now.AddMinutes(-10));

            var download = Caller.Run("download", ScanApplyClient.APPLICATION);
            Assert.Contains(download, line => line.StartsWith("progress|") && line.EndsWith("|DownloadUpdates"));
            Assert.Equal("final||SABIOS=NoError,SADRVA=NoError,SADRVB=NoError,SADRVC=FileContentInvalid", download.Last());

            var apply = Caller.Run("apply", ScanApplyClient.APPLICATION);
            Assert.Contains(apply, line => line.StartsWith("progress|") && line.EndsWith("|ApplyUpdates"));
            Assert.Equal("final||SABIOS=Success,SADRVA=Success,SADRVB=SuccessReboot,SADRVC=HashValidationFailedError", apply.Last());
            Assert.Equal(new[] { "SADRVA", "SADRVB" }, Caller.GetInstalledComponentList(ScanApplyClient.APPLICATION).OrderBy(id => id));
        }

        /// <summary>The shell under mono-service with this machine's catalog, and the caller's AppDomain pointed at it.</summary>
        public sealed class SubAgent : IDisposable
        {
            private static readonly string[] VARIABLES = { "MONO_REGISTRY_PATH", "TORRITIX_DATA_PATH", "TORRITIX_NETTCP_PORT" };

            private readonly ScanApplyShell _Shell = new ScanApplyShell();
            private readonly string[] _Previous = VARIABLES.Select(Environment.GetEnvironmentVariable).ToArray();
            private readonly AppDomain _Domain;

            public SubAgent()
            {
                var shell = _Shell.Host;
                // the same registry, data folder and port as the shell, read by the caller's domain when it first needs them
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", shell.Registry);
                Environment.SetEnvironmentVariable("TORRITIX_DATA_PATH", shell.Data);
                Environment.SetEnvironmentVariable("TORRITIX_NETTCP_PORT", shell.Port.ToString());
                _Domain = TestShell.NewDomain("bradbury-caller");
                Caller = TestShell.CreateIn<BradburyCaller>(_Domain);
                Caller.Start(shell.Install);
                Caller.GiveTelemetryConsent();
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
