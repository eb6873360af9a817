using System.Runtime.Serialization;
using System.ServiceModel;

// The service contracts of the "WindowsManagement.Principal" module that the update module reads (WmiQuery):
// Win32_OperatingSystem and Win32_ComputerSystem. The client (025_Client) declares the same partial contracts for
// itself, in its own assembly; the members declared by both stand here only in the update module's build
// (UPDATE_MODULE), so that a probe compiling both folders into one assembly sees each member once.
// The members only the update module reads stand for both.
// Proposed: one copy in the framework (021), used by both.
namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>Win32_ComputerSystem.</summary>
#if UPDATE_MODULE
    [ServiceContract]
#endif
    public partial interface IComputerSystem
    {
#if UPDATE_MODULE
        [OperationContract]
        ComputerSystemModel Get();
#endif
    }

    /// <summary>Win32_OperatingSystem.</summary>
#if UPDATE_MODULE
    [ServiceContract]
#endif
    public partial interface IWin32_OperatingSystem
    {
#if UPDATE_MODULE
        [OperationContract]
        Win32_OperatingSystemModel Get();
#endif
    }

#if UPDATE_MODULE
    [DataContract]
    public partial class ComputerSystemModel
    {
        [DataMember] public string Manufacturer { get; set; }
        [DataMember] public string Model { get; set; }
    }

    [DataContract]
    public partial class Win32_OperatingSystemModel
    {
        [DataMember] public string Caption { get; set; }
        [DataMember] public string OSArchitecture { get; set; }
        [DataMember] public string Version { get; set; }
    }
#endif

    /// <summary>Win32_ComputerSystem: the members the update module reads besides the client's.</summary>
    public partial class ComputerSystemModel
    {
        /// <summary>The system SKU (the system ID of the catalogs).</summary>
        [DataMember] public string SystemSKUNumber { get; set; }
    }

    /// <summary>Win32_OperatingSystem: the members the update module reads besides the client's.</summary>
    public partial class Win32_OperatingSystemModel
    {
        /// <summary>The operating system's maker.</summary>
        [DataMember] public string Manufacturer { get; set; }

        /// <summary>The operating system's name ("caption|windows folder|partition").</summary>
        [DataMember] public string Name { get; set; }
    }
}
