using System.Reflection;
using System.Runtime.InteropServices;

// The update module: loaded by the service shell when a client registers it (ModuleScanner reads the GUID and
// the provider role; the UpdateProvider role keeps it out of the shell's start-up registration).
[assembly: AssemblyTitle("Torritix.Obviria.Update")]
[assembly: AssemblyDescription("Torritix update service module: catalogs, inventory, scan, download, apply, driver restore")]
[assembly: AssemblyCompany("Torritix")]
[assembly: AssemblyProduct("Torritix Obviria Update Service")]
[assembly: AssemblyVersion("5.6.0.0")]
[assembly: AssemblyFileVersion("5.6.0.0")]
[assembly: ComVisible(false)]
[assembly: Guid("6f1d3f0e-2b1c-4b59-9a8e-3c4d2a7e5b10")]
[assembly: AssemblyMetadata("ModuleType", "UpdateProvider")]
