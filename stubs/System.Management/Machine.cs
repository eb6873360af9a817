// Stand-in for the Win32 providers of WMI (see ManagementObject.cs): the one instance of Win32_ComputerSystem,
// Win32_BIOS, Win32_OperatingSystem and Win32_SystemEnclosure in root\cimv2, read from this machine:
// /sys/class/dmi/id where it exists (maker, model, BIOS, serial, chassis; else no value), /etc/os-release and the
// kernel (caption, maker, version, architecture). The system SKU follows the inventory collector stand-in
// (stubs/InvColPC): product_sku when it is a 1-4 digit hex value, else INVCOLPC_SYSTEM_ID, else 0000, so that the two agree.
// Win32_OperatingSystem.Reboot is the one method: the repository records it (Repository.RecordRestart).
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    internal static class Machine
    {
        private const string DMI = "/sys/class/dmi/id";

        private const string WIN32_OPERATING_SYSTEM = "Win32_OperatingSystem";

        /// <summary>The instance of the Win32 class of this machine; null for any other class.</summary>
        internal static PropertyDataCollection GetInstance(string namespacePath, string className)
        {
            if (!string.Equals(namespacePath, ManagementScope.DEFAULT_NAMESPACE, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var properties = new PropertyDataCollection();
            switch (className.ToLowerInvariant())
            {
                case "win32_computersystem":
                    properties.AddValue("Manufacturer", Dmi("sys_vendor"), CimType.String);
                    properties.AddValue("Model", Dmi("product_name"), CimType.String);
                    properties.AddValue("SystemSKUNumber", SystemSku(), CimType.String);
                    break;
                case "win32_bios":
                    properties.AddValue("SMBIOSBIOSVersion", Dmi("bios_version"), CimType.String);
                    properties.AddValue("SerialNumber", Dmi("product_serial"), CimType.String);
                    break;
                case "win32_operatingsystem":
                    var caption = OsRelease("PRETTY_NAME") ?? "Linux";
                    properties.AddValue("Caption", caption, CimType.String);
                    properties.AddValue("Manufacturer", OsRelease("NAME") ?? "Linux", CimType.String);
                    properties.AddValue("Name", caption + "|/|" + RootDevice(), CimType.String);
                    properties.AddValue("OSArchitecture", Architecture(), CimType.String);
                    properties.AddValue("Version", (Read("/proc/sys/kernel/osrelease") ?? "0.0.0").Split('-')[0], CimType.String);
                    break;
                case "win32_systemenclosure":
                    var chassis = Dmi("chassis_type");
                    properties.AddValue("ChassisTypes", chassis == null ? null : new[] { ushort.Parse(chassis, CultureInfo.InvariantCulture) }, CimType.UInt16);
                    break;
                default:
                    return null;
            }
            return properties;
        }

        /// <summary>Fails as WMI does for a method the class does not have.</summary>
        internal static void CheckMethod(string className, string methodName)
        {
            if (!string.Equals(className, WIN32_OPERATING_SYSTEM, StringComparison.OrdinalIgnoreCase) || methodName != "Reboot")
            {
                throw new ManagementException(ManagementStatus.InvalidMethod);
            }
        }

        private static string SystemSku()
        {
            var sku = Dmi("product_sku");
            if (!string.IsNullOrEmpty(sku) && sku.Length <= 4 && int.TryParse(sku, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int id))
            {
                return id.ToString("X4");
            }
            return Environment.GetEnvironmentVariable("INVCOLPC_SYSTEM_ID") ?? "0000";
        }

        /// <summary>As Windows names it: "64-bit", "ARM 64-bit Processor" or "32-bit".</summary>
        private static string Architecture()
        {
            var machine = Read("/proc/sys/kernel/arch") ?? (Environment.Is64BitOperatingSystem ? "x86_64" : "i686");
            if (machine.StartsWith("aarch64") || machine.StartsWith("arm64"))
            {
                return "ARM 64-bit Processor";
            }
            return machine == "x86_64" ? "64-bit" : "32-bit";
        }

        private static string RootDevice()
        {
            return (Read("/proc/mounts") ?? string.Empty).Split('\n').Select(line => line.Split(' '))
                .Where(fields => fields.Length > 1 && fields[1] == "/").Select(fields => fields[0]).LastOrDefault() ?? string.Empty;
        }

        private static string OsRelease(string name)
        {
            return (Read("/etc/os-release") ?? string.Empty).Split('\n').Where(line => line.StartsWith(name + "="))
                .Select(line => line.Substring(name.Length + 1).Trim('"')).FirstOrDefault();
        }

        private static string Dmi(string name)
        {
            return Read(Path.Combine(DMI, name));
        }

        private static string Read(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
