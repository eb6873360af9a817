// Stand-in for InvColPC.exe, the maker's inventory collector (a Windows host program). InventoryDomain runs it as
//   InvColPC.exe -outc=<file> [-driverimagepath="..." -driverversion="..."] [-componentid="..."] [-filtertype=0]
// from ServiceCfg.InstallPath (or ServiceCfg.ICHostExecutablePath when the optimized collector is used), after
// checking its Torritix signature: copy the built InvColPC.exe there and sign it with stubs/signing/sign.sh.
// It writes the SVMInventory XML of THIS machine to <file>: the system ID (/sys/class/dmi/id/product_sku when it is
// a 1-4 digit hex value, else the environment variable INVCOLPC_SYSTEM_ID, else 0000), the OS (/etc/os-release
// ID and the kernel release as major.minor.build, the architecture), the BIOS (componentID 159, bios_version) and
// each PCI device of /sys/bus/pci/devices (vendor/device/sub-IDs, with its kernel driver as the installed software).
// -componentid=ID limits the devices to that component ID; -driverimagepath, -driverversion and -filtertype are
// accepted and change nothing here. Exit code 0 when the file was written, 1 on a bad command line or write error.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Torritix.Stubs.InvColPC
{
    internal static class Program
    {
        private const string DMI = "/sys/class/dmi/id";
        private const string PCI = "/sys/bus/pci/devices";

        private static int Main(string[] args)
        {
            string output = null;
            string componentId = null;
            foreach (var arg in args)
            {
                var value = arg.Contains("=") ? arg.Substring(arg.IndexOf('=') + 1).Trim('"') : null;
                if (arg.StartsWith("-outc=", StringComparison.OrdinalIgnoreCase)) output = value;
                else if (arg.StartsWith("-componentid=", StringComparison.OrdinalIgnoreCase)) componentId = value;
                else if (arg.StartsWith("-driverimagepath=", StringComparison.OrdinalIgnoreCase)
                         || arg.StartsWith("-driverversion=", StringComparison.OrdinalIgnoreCase)
                         || arg.StartsWith("-filtertype=", StringComparison.OrdinalIgnoreCase)) { }
                else
                {
                    Console.Error.WriteLine("InvColPC: unknown argument " + arg);
                    return 1;
                }
            }
            if (string.IsNullOrEmpty(output))
            {
                Console.Error.WriteLine("InvColPC: -outc=<file> is required");
                return 1;
            }

            try
            {
                var document = new XDocument(new XDeclaration("1.0", "utf-8", null), Inventory(componentId));
                var part = output + ".part";
                document.Save(part);
                if (File.Exists(output)) File.Delete(output);
                File.Move(part, output);
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Console.Error.WriteLine("InvColPC: " + ex.Message);
                return 1;
            }
        }

        private static XElement Inventory(string componentId)
        {
            var kernel = Read("/proc/sys/kernel/osrelease") ?? "0.0.0";
            var parts = kernel.Split('-')[0].Split('.');
            Func<int, string> Part = index => parts.Length > index ? parts[index] : "0";
            var os = OsRelease();

            var root = new XElement("SVMInventory",
                new XAttribute("lang", "en"), new XAttribute("schemaVersion", "1.0"),
                new XAttribute("timeStamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                new XElement("System", new XAttribute("systemID", SystemId())),
                new XElement("OperatingSystem",
                    new XAttribute("osVendor", os.Item1), new XAttribute("osArch", Architecture()),
                    new XAttribute("majorVersion", Part(0)), new XAttribute("minorVersion", Part(1)),
                    new XAttribute("spMajorVersion", "0"), new XAttribute("spMinorVersion", "0"),
                    new XAttribute("buildNumber", Part(2)),
                    new XElement("Display", new XAttribute("lang", "en"), new XCData(os.Item2))));

            if (componentId == null || componentId == "159")
            {
                root.Add(new XElement("Device", new XAttribute("componentID", "159"), new XAttribute("display", "BIOS"),
                    new XAttribute("serviceTag", Read(Path.Combine(DMI, "product_serial")) ?? string.Empty),
                    new XElement("Application", new XAttribute("componentType", "BIOS"),
                        new XAttribute("version", Read(Path.Combine(DMI, "bios_version")) ?? string.Empty), new XAttribute("display", "BIOS"))));
            }

            if (componentId == null && Directory.Exists(PCI))
            {
                foreach (var device in Directory.GetDirectories(PCI).OrderBy(d => d, StringComparer.Ordinal))
                {
                    var name = Path.GetFileName(device);
                    var element = new XElement("Device",
                        new XAttribute("vendorID", Hex4(Read(Path.Combine(device, "vendor")))),
                        new XAttribute("deviceID", Hex4(Read(Path.Combine(device, "device")))),
                        new XAttribute("subVendorID", Hex4(Read(Path.Combine(device, "subsystem_vendor")))),
                        new XAttribute("subDeviceID", Hex4(Read(Path.Combine(device, "subsystem_device")))),
                        new XAttribute("display", "PCI " + name + " class " + Read(Path.Combine(device, "class"))));
                    var driverLink = Path.Combine(device, "driver");
                    if (Directory.Exists(driverLink))
                    {
                        var driver = Path.GetFileName(new DirectoryInfo(driverLink).FullName);
                        var target = Readlink(driverLink);
                        if (!string.IsNullOrEmpty(target)) driver = Path.GetFileName(target);
                        var version = Read(Path.Combine("/sys/module", driver, "version")) ?? kernel.Split('-')[0];
                        element.Add(new XElement("Application", new XAttribute("componentType", "DRVR"),
                            new XAttribute("version", version), new XAttribute("display", driver)));
                    }
                    root.Add(element);
                }
            }
            return root;
        }

        private static string SystemId()
        {
            var sku = Read(Path.Combine(DMI, "product_sku"));
            if (!string.IsNullOrEmpty(sku) && sku.Length <= 4 && int.TryParse(sku, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int id))
            {
                return id.ToString("X4");
            }
            return Environment.GetEnvironmentVariable("INVCOLPC_SYSTEM_ID") ?? "0000";
        }

        private static Tuple<string, string> OsRelease()
        {
            string id = "linux", pretty = "Linux";
            foreach (var line in (Read("/etc/os-release") ?? string.Empty).Split('\n'))
            {
                if (line.StartsWith("ID=")) id = line.Substring(3).Trim('"');
                if (line.StartsWith("PRETTY_NAME=")) pretty = line.Substring(12).Trim('"');
            }
            return Tuple.Create(id, pretty);
        }

        private static string Architecture()
        {
            var machine = Read("/proc/sys/kernel/arch") ?? (Environment.Is64BitOperatingSystem ? "x86_64" : "i686");
            if (machine.StartsWith("aarch64") || machine.StartsWith("arm64")) return "arm64";
            return machine == "x86_64" || machine == "amd64" ? "x64" : "x86";
        }

        private static string Hex4(string value)
        {
            value = (value ?? "0").Trim();
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) value = value.Substring(2);
            return int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int number) ? number.ToString("X4") : "0000";
        }

        private static string Read(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim('\n', '\0', ' ') : null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern long readlink(string path, byte[] buffer, long size);

        private static string Readlink(string path)
        {
            try
            {
                var buffer = new byte[4096];
                var length = readlink(path, buffer, buffer.Length);
                return length > 0 ? System.Text.Encoding.UTF8.GetString(buffer, 0, (int)length) : null;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return null;
            }
        }
    }
}
