using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Agent;
using Torritix.DCF.UA.Bradbury.API.Interfaces;
using Torritix.DCF.UA.Bradbury.API.Models;
using Torritix.DCF.UA.Bradbury.API.SubAgent;
using Torritix.DTM.Client.Platinum;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Xunit;

namespace Torritix.Tests.Bradbury
{
    /// <summary>
    /// The Bradbury API as a caller on this machine uses it: the sub-agent is started as the starter starts it, the
    /// caller finds IBradburyAPIs through the (stand-in) agent and follows the progress events of its request.
    /// Not run beside other tests: the state monitor the plugin listens to is a process-wide singleton that other tests dispose.
    /// </summary>
    [Collection(nameof(BradburyPluginTests))]
    public class BradburyPluginTests : IDisposable
    {
        private readonly Thread _AgentThread = new Thread(BradburyAPISubAgent.StartSubAgent) { IsBackground = true };
        private readonly IBradburyAPIs _Api;
        private readonly BlockingCollection<OperationProgressChangedEventArgs> _Progress = new BlockingCollection<OperationProgressChangedEventArgs>();

        public BradburyPluginTests()
        {
            _AgentThread.Start();
            _Api = (IBradburyAPIs)Agent.FindPublishedInterface(typeof(IBradburyAPIs), TimeSpan.FromSeconds(60));
            Assert.NotNull(_Api);
            _Api.RaiseProgressChangedEvent += (sender, e) => _Progress.Add(e);
        }

        [Fact]
        public void ScanWithoutApplicationNameEndsWithThePrecheckError()
        {
            _Api.GetApplicableUpdatesDataAsync("request-1", new ApplicationInfo { Name = " ", Version = "1.0" }).Wait(TimeSpan.FromSeconds(60));

            Assert.True(_Progress.TryTake(out var final, TimeSpan.FromSeconds(10)), "no progress event");
            Assert.True(final.IsFinalResponse);
            Assert.Equal("request-1", final.ClientRequestID);
            Assert.Equal(typeof(ArgumentException).FullName, final.ErrorInfo?.Code);
            Assert.True(final.ErrorInfo.IsRecoverable);
            Assert.Null(final.ExtendedApplicableUpdatesData);
        }

        [Fact]
        public void TelemetryEventOfTheServiceReachesThePlatinumSdk()
        {
            var releaseId = Guid.NewGuid().ToString();
            var telemetryEvent = new DTPTelemetryEvents
            {
                EventTag = "UpdateCompleted",
                EventInfo = new Dictionary<string, string> { { "ReleaseId", releaseId }, { "ArgList", "/s;/f" } },
                TelemetryType = TelemetryType.Complex
            };

            Assert.True(telemetryEvent.TriggerDTPTelemetryEvent());

            RecordedEvent recorded = null;
            for (var deadline = DateTime.UtcNow.AddSeconds(20); recorded == null && DateTime.UtcNow < deadline; Thread.Sleep(100))
            {
                recorded = PlatinumClientSdkPlugin.RecordedEvents.FirstOrDefault(e => e.EventInfo.TryGetValue("ReleaseId", out var id) && id == releaseId);
            }
            Assert.NotNull(recorded);
            Assert.Equal("UpdateCompleted", recorded.EventTag);
            Assert.Equal("/s;/f", recorded.EventInfo["ArgList"]);
            Assert.Equal(DataClassificationId.UserKnown, recorded.DataClassification);
        }

        public void Dispose()
        {
            BradburyAPISubAgent.StoptSubAgent();
            _AgentThread.Join(TimeSpan.FromSeconds(30));
        }
    }

    [CollectionDefinition(nameof(BradburyPluginTests), DisableParallelization = true)]
    public class BradburyPluginTestsCollection
    {
    }
}
