// Stand-in for the maker's Platinum client SDK (Torritix.DTM.Client.Platinum, Torritix.TechHub.*): the contract types
// the Bradbury plugin calls.
using System;

namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    /// <summary>The id of a client application registered with the telemetry service.</summary>
    public sealed class ClientAppId
    {
        public ClientAppId(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public override string ToString() => Id.ToString();
    }

    /// <summary>The id of one transmission (one logged event).</summary>
    public sealed class TransmissionId
    {
        public TransmissionId(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public override bool Equals(object obj) => obj is TransmissionId other && other.Id == Id;

        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString() => Id.ToString();
    }

    /// <summary>How the data of an event is classified.</summary>
    public enum DataClassificationId
    {
        Unknown = 0,
        UserKnown,
        UserAnonymous,
        SystemKnown
    }
}

namespace Torritix.TechHub.Common
{
    /// <summary>The state of a transmission.</summary>
    public enum TransmissionState
    {
        Unknown = 0,
        Queued,
        Transmitted,
        Failed
    }
}

namespace Torritix.TechHub.Common.PluginInterfaces.Transmission
{
    using Torritix.TechHub.Common;
    using Torritix.TechHub.Sdk.Common.Identifiers;

    /// <summary>Where a transmission stands.</summary>
    public sealed class TransmissionStatus
    {
        public TransmissionId Id { get; set; }

        public TransmissionState State { get; set; }

        public string Transmitter { get; set; }
    }

    /// <summary>Raised when a transmission's state changes.</summary>
    public sealed class TransmissionUpdatedEventArgs : EventArgs
    {
        public TransmissionUpdatedEventArgs(TransmissionStatus status)
        {
            Status = status;
        }

        public TransmissionStatus Status { get; }
    }
}
