// Stand-in for the maker's Platinum client SDK plugin of the Unified Agent (plugin {42634013-56b7-49ee-a4d6-15f8b83185bb},
// publishing IPlatinumClientSdk). The maker's plugin sends each logged event to its telemetry service; this one only
// records the events it is given (one line each in PlatinumClientSdk.events.log beside it) and reports
// them as transmitted by "Recorder".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.DTM.Client.Platinum
{
    /// <summary>The Platinum client SDK as other plugins use it.</summary>
    public interface IPlatinumClientSdk
    {
        event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        Task InitializeAsync(ClientAppId clientAppId);

        Task<TransmissionId> LogEventAsync(string eventTag, Dictionary<string, string> eventInfo, DataClassificationId dataClassification);

        Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId);

        Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId);
    }

    [Plugin("{42634013-56b7-49ee-a4d6-15f8b83185bb}", "PlatinumClientSdk", Description = "Platinum client SDK (stand-in)")]
    [PublishedInterface(typeof(IPlatinumClientSdk))]
    public class PlatinumClientSdkPlugin : IPlatinumClientSdk, IBase, IFrameworkPlugin, IAgentPlugin
    {
        private const string Transmitter = "Recorder";
        private static readonly object _Lock = new object();
        private readonly Dictionary<TransmissionId, TransmissionStatus> _Status = new Dictionary<TransmissionId, TransmissionStatus>();
        private ClientAppId _ClientAppId;

        public PlatinumClientSdkPlugin()
        {
        }

        public PlatinumClientSdkPlugin(IAgent agent)
        {
        }

        /// <summary>The file each recorded event is written to.</summary>
        public static string RecordFile => Path.Combine(Path.GetDirectoryName(new Uri(typeof(PlatinumClientSdkPlugin).Assembly.CodeBase).LocalPath), "PlatinumClientSdk.events.log");

        public event EventHandler<TransmissionUpdatedEventArgs> TransmissionStatusUpdated;

        public Task InitializeAsync(ClientAppId clientAppId)
        {
            _ClientAppId = clientAppId ?? throw new ArgumentNullException(nameof(clientAppId));
            return Task.FromResult(0);
        }

        public Task<TransmissionId> LogEventAsync(string eventTag, Dictionary<string, string> eventInfo, DataClassificationId dataClassification)
        {
            if (_ClientAppId == null)
            {
                throw new InvalidOperationException("The SDK is not initialized.");
            }
            var id = new TransmissionId(Guid.NewGuid());
            var status = new TransmissionStatus { Id = id, State = TransmissionState.Transmitted, Transmitter = Transmitter };
            lock (_Lock)
            {
                _Status[id] = status;
                File.AppendAllText(RecordFile, $"{DateTime.UtcNow:o}\t{id}\t{eventTag}\t{dataClassification}\t" +
                    string.Join(";", (eventInfo ?? new Dictionary<string, string>()).Select(kv => kv.Key + "=" + kv.Value)) + Environment.NewLine);
            }
            return Task.FromResult(id);
        }

        public Task<TransmissionStatus> GetTransmissionStatusAsync(TransmissionId transmissionId)
        {
            lock (_Lock)
            {
                return Task.FromResult(_Status.TryGetValue(transmissionId, out var status)
                    ? status
                    : new TransmissionStatus { Id = transmissionId, State = TransmissionState.Unknown, Transmitter = Transmitter });
            }
        }

        public Task SubscribeToTransmissionUpdatesAsync(TransmissionId transmissionId)
        {
            var status = GetTransmissionStatusAsync(transmissionId).Result;
            TransmissionStatusUpdated?.Invoke(this, new TransmissionUpdatedEventArgs(status));
            return Task.FromResult(0);
        }

        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = "PlatinumClientSdk",
                PluginGuid = new Guid("{42634013-56b7-49ee-a4d6-15f8b83185bb}"),
                PluginVersion = "1.0.0",
                PluginApiVersion = "1.0.0",
                PluginDescription = "Platinum client SDK (stand-in)"
            };
        }

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
        }
    }
}
