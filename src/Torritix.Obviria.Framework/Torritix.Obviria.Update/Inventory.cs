using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The inventory of this system as the inventory collector reported it: OS, system ID and devices.
    /// </summary>
    [DataContract(Name = "Inventory")]
    [Serializable]
    public class Inventory
    {
        public Inventory() { }

        public Inventory(DateTime timeStamp, InventoryOperatingSystem operatingSystem, InventorySystem system, List<InventoryDevice> deviceList)
        {
            TimeStamp = timeStamp;
            OperatingSystem = operatingSystem;
            System = system;
            DeviceList = deviceList ?? new List<InventoryDevice>();
        }

        [DataMember] public DateTime TimeStamp { get; private set; }
        [DataMember] public InventoryOperatingSystem OperatingSystem { get; private set; }
        [DataMember] public InventorySystem System { get; private set; }
        [DataMember] public List<InventoryDevice> DeviceList { get; private set; }
    }

    /// <summary>
    /// The system model: its system ID (hexadecimal in the inventory, e.g. "0BC3").
    /// </summary>
    [DataContract(Name = "InventorySystem")]
    [Serializable]
    public class InventorySystem
    {
        public InventorySystem() { }

        public InventorySystem(string systemId)
        {
            uint.TryParse(systemId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var id);
            SystemId = id;
        }

        [DataMember] public uint SystemId { get; private set; }
    }

    /// <summary>
    /// Architecture of the operating system.
    /// </summary>
    [DataContract(Name = "InventoryArchitecture")]
    public enum InventoryArchitecture
    {
        [EnumMember] x86 = 0,
        [EnumMember] x64 = 1,
        [EnumMember] arm64 = 2
    }

    /// <summary>
    /// The operating system: vendor, architecture, "major.minor.build" and service pack.
    /// </summary>
    [DataContract(Name = "InventoryOperatingSystem")]
    [Serializable]
    public class InventoryOperatingSystem
    {
        public InventoryOperatingSystem() { }

        public InventoryOperatingSystem(string vendor, InventoryArchitecture architecture, string version, string spVersion)
        {
            Vendor = vendor;
            Architecture = architecture;
            Version = version;
            SpVersion = spVersion;
        }

        [DataMember] public string Vendor { get; private set; }
        [DataMember] public InventoryArchitecture Architecture { get; private set; }
        [DataMember] public string Version { get; private set; }
        [DataMember] public string SpVersion { get; private set; }
    }

    /// <summary>
    /// Software installed for a device (driver, firmware, BIOS, application).
    /// </summary>
    [DataContract(Name = "InventoryApplication")]
    [Serializable]
    public class InventoryApplication
    {
        public InventoryApplication() { }

        public InventoryApplication(ComponentType componentType, string version, string packageVersion, string display, string inboxDriver)
        {
            ComponentType = componentType;
            Version = version;
            PackageVersion = packageVersion;
            Display = display;
            InboxDriver = inboxDriver;
        }

        [DataMember] public ComponentType ComponentType { get; private set; }
        [DataMember] public string Version { get; private set; }
        [DataMember] public string PackageVersion { get; private set; }
        [DataMember] public string Display { get; private set; }
        [DataMember] public string InboxDriver { get; private set; }
    }

    /// <summary>
    /// A device of the inventory; the subclasses say how it is identified.
    /// </summary>
    [DataContract(Name = "InventoryDevice")]
    [KnownType(typeof(InventoryComponentDevice))]
    [KnownType(typeof(InventoryPciDevice))]
    [KnownType(typeof(InventoryAcpiPnpDevice))]
    [KnownType(typeof(InventorySoftwareComponentDevice))]
    [KnownType(typeof(InventoryApplicationComponentDevice))]
    [KnownType(typeof(InventoryExtensionDevice))]
    [Serializable]
    public abstract class InventoryDevice
    {
        protected InventoryDevice() { Application = new List<InventoryApplication>(); }

        protected InventoryDevice(string description, List<InventoryApplication> application)
        {
            Description = description;
            Application = application ?? new List<InventoryApplication>();
        }

        [DataMember] public string Description { get; private set; }
        [DataMember] public List<InventoryApplication> Application { get; private set; }
    }

    /// <summary>A system component identified by its component ID (BIOS, embedded controller...).</summary>
    [DataContract(Name = "InventoryComponentDevice")]
    [Serializable]
    public class InventoryComponentDevice : InventoryDevice
    {
        public InventoryComponentDevice() { }

        public InventoryComponentDevice(uint componentId, string description, List<InventoryApplication> application, string serviceTag)
            : base(description, application)
        {
            ComponentId = componentId;
            ServiceTag = serviceTag;
        }

        [DataMember] public uint ComponentId { get; private set; }
        [DataMember] public string ServiceTag { get; private set; }
    }

    /// <summary>A PCI device (vendor/device and sub-IDs, bus location).</summary>
    [DataContract(Name = "InventoryPciDevice")]
    [Serializable]
    public class InventoryPciDevice : InventoryDevice
    {
        public InventoryPciDevice() { }

        public InventoryPciDevice(string vendorId, string subVendorId, string deviceId, string subDeviceId,
            string bus, string device, string function, string description, List<InventoryApplication> application)
            : base(description, application)
        {
            VendorId = vendorId;
            SubVendorId = subVendorId;
            DeviceId = deviceId;
            SubDeviceId = subDeviceId;
            Bus = bus;
            Device = device;
            Function = function;
        }

        [DataMember] public string VendorId { get; private set; }
        [DataMember] public string SubVendorId { get; private set; }
        [DataMember] public string DeviceId { get; private set; }
        [DataMember] public string SubDeviceId { get; private set; }
        [DataMember] public string Bus { get; private set; }
        [DataMember] public string Device { get; private set; }
        [DataMember] public string Function { get; private set; }
    }

    /// <summary>An ACPI/PnP device.</summary>
    [DataContract(Name = "InventoryAcpiPnpDevice")]
    [Serializable]
    public class InventoryAcpiPnpDevice : InventoryDevice
    {
        public InventoryAcpiPnpDevice() { }

        public InventoryAcpiPnpDevice(uint componentId, string acpiId, string pnpId, string pnpProductId, string hardwareId,
            string description, List<InventoryApplication> application)
            : base(description, application)
        {
            ComponentId = componentId;
            AcpiId = acpiId;
            PnpId = pnpId;
            PnpProductId = pnpProductId;
            HardwareId = hardwareId;
        }

        [DataMember] public uint ComponentId { get; private set; }
        [DataMember] public string AcpiId { get; private set; }
        [DataMember] public string PnpId { get; private set; }
        [DataMember] public string PnpProductId { get; private set; }
        [DataMember] public string HardwareId { get; private set; }
    }

    /// <summary>A DCH software component (softwareComponentClassID).</summary>
    [DataContract(Name = "InventorySoftwareComponentDevice")]
    [Serializable]
    public class InventorySoftwareComponentDevice : InventoryDevice
    {
        public InventorySoftwareComponentDevice() { }

        public InventorySoftwareComponentDevice(string softwareComponentClassID, string description, List<InventoryApplication> application)
            : base(description, application)
        {
            SoftwareComponentClassID = softwareComponentClassID;
        }

        [DataMember] public string SoftwareComponentClassID { get; private set; }
    }

    /// <summary>A DCH hardware support app (packageFamilyName).</summary>
    [DataContract(Name = "InventoryApplicationComponentDevice")]
    [Serializable]
    public class InventoryApplicationComponentDevice : InventoryDevice
    {
        public InventoryApplicationComponentDevice() { }

        public InventoryApplicationComponentDevice(string packageFamilyName, string description, List<InventoryApplication> application)
            : base(description, application)
        {
            PackageFamilyName = packageFamilyName;
        }

        [DataMember] public string PackageFamilyName { get; private set; }
    }

    /// <summary>A DCH extension driver (extensionID).</summary>
    [DataContract(Name = "InventoryExtensionDevice")]
    [Serializable]
    public class InventoryExtensionDevice : InventoryDevice
    {
        public InventoryExtensionDevice() { }

        public InventoryExtensionDevice(string extensionID, string description, List<InventoryApplication> application, List<string> hardwareIds)
            : base(description, application)
        {
            ExtensionID = extensionID;
            HardwareIds = hardwareIds;
        }

        [DataMember] public string ExtensionID { get; private set; }
        [DataMember] public List<string> HardwareIds { get; private set; }
    }
}
