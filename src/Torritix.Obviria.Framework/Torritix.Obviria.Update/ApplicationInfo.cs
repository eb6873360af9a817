using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Identifies the client application calling the update service (name and version) and its telemetry consent.
    /// Two infos are the same application when name (ignoring case) and version are equal.
    /// </summary>
    [DataContract(Name = "ApplicationInfo")]
    [Serializable]
    public class ApplicationInfo : IEquatable<ApplicationInfo>
    {
        public ApplicationInfo() { }

        public ApplicationInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Version")]
        public string Version { get; set; }

        /// <summary>The client's telemetry consent; null when the client leaves it to the settings.</summary>
        [DataMember(Name = "TelemetryConsent", IsRequired = false)]
        public bool? TelemetryConsent { get; set; }

        public bool Equals(ApplicationInfo other)
        {
            return other is not null
                && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Version, other.Version, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ApplicationInfo);
        }

        public override int GetHashCode()
        {
            return TorritixUpdatePackageInfo.CombineHashCode(Name?.ToUpperInvariant(), Version?.ToUpperInvariant());
        }

        public override string ToString()
        {
            return $"{Name} {Version}";
        }
    }
}
