using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A device of this system with the ISV-certified updates the catalog has for it.
    /// </summary>
    [DataContract(Name = "IsvDevice")]
    [Serializable]
    public class IsvDevice
    {
        public IsvDevice() { }

        public IsvDevice(uint componentId, string name, IsvDriver driver, TorritixUpdatePackageInfo[] updates)
        {
            ComponentId = componentId;
            Name = name;
            Driver = driver;
            Updates = updates;
        }

        [DataMember] public uint ComponentId { get; private set; }
        [DataMember] public string Name { get; private set; }
        [DataMember] public IsvDriver Driver { get; private set; }
        [DataMember] public TorritixUpdatePackageInfo[] Updates { get; private set; }

        /// <summary>
        /// Same device with the same updates (ValidateIsvUpdates intersects the client's devices with a new scan).
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is IsvDevice other && ComponentId == other.ComponentId && Name == other.Name
                   && (Updates ?? new TorritixUpdatePackageInfo[0]).SequenceEqual(other.Updates ?? new TorritixUpdatePackageInfo[0]);
        }

        public override int GetHashCode()
        {
            return TorritixUpdatePackageInfo.CombineHashCode(ComponentId, Name);
        }
    }

    /// <summary>
    /// The driver installed for an ISV device.
    /// </summary>
    [DataContract(Name = "IsvDriver")]
    [Serializable]
    public class IsvDriver
    {
        public IsvDriver() { }

        public IsvDriver(string name, string version)
        {
            Name = name;
            Version = version;
        }

        [DataMember] public string Name { get; private set; }
        [DataMember] public string Version { get; private set; }
    }

    /// <summary>
    /// An ISV-locked component: once an ISV update is applied to it, scans leave it alone until it is unlocked.
    /// </summary>
    [DataContract(Name = "ISVComponent")]
    [Serializable]
    public class ISVComponent
    {
        public ISVComponent() { }

        public ISVComponent(string id, string description)
        {
            Id = id;
            Description = description;
        }

        [DataMember] public string Id { get; set; }
        [DataMember] public string Description { get; set; }

        public override string ToString()
        {
            return $"{Id} {Description}";
        }
    }
}
