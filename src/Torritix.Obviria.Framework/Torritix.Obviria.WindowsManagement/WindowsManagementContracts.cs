using System.Runtime.Serialization;
using System.ServiceModel;

// The service contracts of the service's "WindowsManagement.Principal" module (WMI classes read in the service),
// as far as the client and the update module (WmiQuery) call them. They are reached through ServiceFactoryPool/ServiceFactory, which finds the
// endpoint by the contract's full name.
namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>Win32_ComputerSystem.</summary>
    [ServiceContract]
    public interface IComputerSystem
    {
        [OperationContract]
        ComputerSystemModel Get();
    }

    /// <summary>Win32_BIOS.</summary>
    [ServiceContract]
    public interface IWin32_BIOS
    {
        [OperationContract]
        Win32_BIOSModel Get();
    }

    /// <summary>Win32_OperatingSystem.</summary>
    [ServiceContract]
    public interface IWin32_OperatingSystem
    {
        [OperationContract]
        Win32_OperatingSystemModel Get();

        /// <summary>Restarts the system.</summary>
        [OperationContract]
        void Reboot();
    }

    /// <summary>Win32_SystemEnclosure.</summary>
    [ServiceContract]
    public interface IWin32_SystemEnclosure
    {
        [OperationContract]
        Win32_SystemEnclosureModel[] Get();
    }

    [DataContract]
    public class ComputerSystemModel
    {
        [DataMember] public string Manufacturer { get; set; }
        [DataMember] public string Model { get; set; }

        /// <summary>The system SKU (the system ID of the catalogs).</summary>
        [DataMember] public string SystemSKUNumber { get; set; }
    }

    [DataContract]
    public class Win32_BIOSModel
    {
        [DataMember] public string SMBIOSBIOSVersion { get; set; }
        [DataMember] public string SerialNumber { get; set; }
    }

    [DataContract]
    public class Win32_OperatingSystemModel
    {
        [DataMember] public string Caption { get; set; }
        [DataMember] public string OSArchitecture { get; set; }
        [DataMember] public string Version { get; set; }

        /// <summary>The operating system's maker.</summary>
        [DataMember] public string Manufacturer { get; set; }

        /// <summary>The operating system's name ("caption|windows folder|partition").</summary>
        [DataMember] public string Name { get; set; }
    }

    [DataContract]
    public class Win32_SystemEnclosureModel
    {
        /// <summary>SMBIOS chassis types.</summary>
        public enum ChassisTypesValues : ushort
        {
            Other = 1,
            Unknown = 2,
            Desktop = 3,
            LowProfileDesktop = 4,
            PizzaBox = 5,
            MiniTower = 6,
            Tower = 7,
            Portable = 8,
            Laptop = 9,
            Notebook = 10,
            HandHeld = 11,
            DockingStation = 12,
            AllInOne = 13,
            SubNotebook = 14,
            SpaceSaving = 15,
            LunchBox = 16,
            MainSystemChassis = 17
        }

        [DataMember] public ChassisTypesValues[] ChassisTypes { get; set; }
    }
}
