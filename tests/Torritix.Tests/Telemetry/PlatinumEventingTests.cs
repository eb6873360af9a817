using System;
using System.IO;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Xunit;

namespace Torritix.Tests.Telemetry
{
    /// <summary>
    /// PlatinumEventing as the update operation calls it: each Send* checks the user's consent, then goes through
    /// PlatinumProvider and SDKMessageClientProxy into the message client, which posts to the server address of the
    /// PlatinumConnectionUrl setting (here a listener on 127.0.0.1). Each case runs in an AppDomain whose
    /// configuration file carries that setting.
    /// </summary>
    public class PlatinumEventingTests : IDisposable
    {
        private readonly LoopbackTelemetryServer _Server = new LoopbackTelemetryServer();
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "telemetry-tests-" + Guid.NewGuid().ToString("N"));
        private readonly AppDomain _Domain;
        private readonly Sender _Sender;

        public PlatinumEventingTests()
        {
            Directory.CreateDirectory(_Folder);
            var configFile = Path.Combine(_Folder, "telemetry.config");
            File.WriteAllText(configFile,
                "<?xml version=\"1.0\"?><configuration><appSettings>" +
                $"<add key=\"PlatinumConnectionUrl\" value=\"{_Server.Url}\" />" +
                "</appSettings></configuration>");
            _Domain = AppDomain.CreateDomain("telemetry", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = configFile
            });
            _Sender = (Sender)_Domain.CreateInstanceAndUnwrap(typeof(Sender).Assembly.FullName, typeof(Sender).FullName);
        }

        [Fact]
        public void NoEventLeavesWithoutUserConsent()
        {
            _Sender.SendUpdateStarted(false, _Folder);

            Assert.False(_Server.Requests.TryTake(out var request, TimeSpan.FromSeconds(3)), "sent without consent: " + request);
        }

        [Fact]
        public void UpdateStartedReachesTheServerWithConsent()
        {
            _Sender.SendUpdateStarted(true, _Folder);

            Assert.True(_Server.Requests.TryTake(out var request, TimeSpan.FromSeconds(20)), "no event reached the server");
            Assert.StartsWith("/api/events\n", request);
            Assert.Contains("\"EventTag\":\"UpdateStarted\"", request);
            Assert.Contains("\"ReleaseId\":\"REL-1\"", request);
        }

        public void Dispose()
        {
            AppDomain.Unload(_Domain);
            _Server.Dispose();
            try
            {
                Directory.Delete(_Folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Runs in the test's AppDomain: sends one UpdateStarted event as the update operation does.</summary>
        public class Sender : MarshalByRefObject
        {
            public void SendUpdateStarted(bool userConsent, string telemetryPath)
            {
                using (var eventing = new PlatinumEventing("Tests", "1.0.0", telemetryPath, null, userConsent, 10))
                {
                    eventing.SendUpdateStartedEvent("N/A", "BIOS", "REL-1", "N/A", "No", "SYSTEM-1", "No");
                }
            }
        }
    }
}
