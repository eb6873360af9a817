using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Torritix.Tests.Shell;

namespace Torritix.Tests.ScanApply
{
    /// <summary>
    /// The service shell started under mono-service from a copy of the build (signed update module and signed InvColPC
    /// stand-in in Service/), its own registry and data folder, and a system catalog for this machine: the template
    /// Data/ScanApply/CatalogPC.xml filled with a PCI device of this machine's inventory and the DUP stand-in packages
    /// of a local repository folder, packed in a CAB signed as the maker (and an unsigned copy). The catalog reaches
    /// the service as the user settings name it (custom catalog paths, no on-line catalog), not as an API argument.
    /// A client runs in an AppDomain of its own, configured as a client of that shell.
    /// </summary>
    public sealed class ScanApplyShell : IDisposable
    {
        /// <summary>System ID the inventory collector reports (the catalog's system).</summary>
        public const string SYSTEM_ID = "0A1B";

        private readonly TestShell _Host = new TestShell();
        private readonly string _Root;

        public ScanApplyShell()
        {
            _Root = _Host.Root;
            _Host.InstallUpdateModule();
            _Host.InstallCollector(_Host.Service);
            // the service's telemetry goes to this machine (nothing listens there)
            _Host.SetTelemetryUrl("http://127.0.0.1:9/");

            MakeCatalog();
            Seed(SignedCatalog);

            _Host.Variables["INVCOLPC_SYSTEM_ID"] = SYSTEM_ID;
            _Host.Variables["TORRITIX_DUP_RECORD"] = DupRecord;
            _Host.AddExpandToPath();
            _Host.Start();
            Client = _Host.CreateInDomain<ScanApplyClient>("scanapply-client");
        }

        /// <summary>Calls made from the client's AppDomain through UpdateClient.</summary>
        public ScanApplyClient Client { get; }

        /// <summary>The running shell (its folders, registry and port).</summary>
        public TestShell Host => _Host;

        /// <summary>The service's data folder.</summary>
        public string Data => _Host.Data;

        /// <summary>The catalog CAB signed as the maker.</summary>
        public string SignedCatalog => Path.Combine(_Root, "catalog", "CatalogPC.cab");

        /// <summary>The same catalog CAB, unsigned.</summary>
        public string UnsignedCatalog => Path.Combine(_Root, "unsigned", "CatalogPC.cab");

        /// <summary>A catalog path where there is no file.</summary>
        public string MissingCatalog => Path.Combine(_Root, "missing", "CatalogPC.cab");

        /// <summary>"package switches => exit code" of each DUP stand-in run, in order.</summary>
        public string DupRecord => Path.Combine(_Root, "dup-record.log");

        public string ServiceLog => _Host.ServiceLog;

        /// <summary>
        /// Points the user settings of the service at one custom catalog (registered with its SHA-256, as the
        /// administrator's catalog setting does) with the default on-line catalog off, through the product's own
        /// configuration classes run on the shell's registry.
        /// </summary>
        public void Seed(string catalog)
        {
            var hash = File.Exists(catalog) ? BitConverter.ToString(SHA256.Create().ComputeHash(File.ReadAllBytes(catalog))).Replace("-", string.Empty) : string.Empty;
            _Host.RunSettingsScript(
                "using Torritix.Obviria.ServiceShell.Configuration;\nusing Torritix.Obviria.UserSettings.Configuration;\n" +
                "ConfigureConfiguration.Default();\n" +
                $"Settings.General.CustomCatalogPaths = new[] {{ \"{catalog}\" }};\n" +
                "Settings.General.EnableDefaultTorritixCatalog = false;\n" +
                $"ServiceCfg.CatalogHashValues = \"{{\\\"{catalog}\\\":\\\"{hash}\\\"}}\";\n");
        }

        /// <summary>
        /// This machine's inventory (the collector stand-in), DUP stand-in packages in the repository folder
        /// (SADRVA exits 0, SADRVB 2, SADRVC 0 but its catalog hash is wrong, SABIOS 0) and the catalog CABs.
        /// </summary>
        private void MakeCatalog()
        {
            var inventory = Path.Combine(_Root, "Inventory.xml");
            var collector = new ProcessStartInfo("mono", $"\"{Path.Combine(_Host.Service, "InvColPC.exe")}\" -outc=\"{inventory}\"") { UseShellExecute = false };
            collector.EnvironmentVariables["INVCOLPC_SYSTEM_ID"] = SYSTEM_ID;
            using (var process = Process.Start(collector))
            {
                process.WaitForExit();
            }
            var device = XDocument.Load(inventory).Root.Elements("Device")
                                  .FirstOrDefault(item => item.Attribute("vendorID") != null && item.Element("Application") != null)
                         ?? throw new InvalidOperationException("This machine's inventory holds no PCI device with a driver");
            var installed = device.Element("Application");
            var text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ScanApply", "CatalogPC.xml"))
                           .Replace("$REPO$", Path.Combine(_Root, "repo"))
                           .Replace("$VENDOR$", (string)device.Attribute("vendorID"))
                           .Replace("$DEVICE$", (string)device.Attribute("deviceID"))
                           .Replace("$VERSION$", (string)installed.Attribute("packageVersion") ?? (string)installed.Attribute("version"));

            var folder = Path.Combine(_Root, "repo", "FOLDER1");
            Directory.CreateDirectory(folder);
            var make = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "DupInstaller", "make-test-package.sh");
            foreach (var package in new[] { Tuple.Create("SADRVA", 0), Tuple.Create("SADRVB", 2), Tuple.Create("SADRVC", 0), Tuple.Create("SABIOS", 0) })
            {
                var file = Path.Combine(folder, package.Item1 + ".exe");
                ShellTestFiles.Run(make, $"{package.Item2} \"{file}\"");
                var bytes = File.ReadAllBytes(file);
                text = text.Replace("$SIZE_" + package.Item1 + "$", bytes.Length.ToString())
                           .Replace("$SHA256_" + package.Item1 + "$", BitConverter.ToString(SHA256.Create().ComputeHash(bytes)).Replace("-", string.Empty));
            }

            var unsignedFolder = Path.GetDirectoryName(UnsignedCatalog);
            Directory.CreateDirectory(unsignedFolder);
            Directory.CreateDirectory(Path.GetDirectoryName(SignedCatalog));
            File.WriteAllText(Path.Combine(unsignedFolder, "CatalogPC.xml"), text);
            var gcab = new ProcessStartInfo("gcab", "-c -n CatalogPC.cab CatalogPC.xml") { UseShellExecute = false, WorkingDirectory = unsignedFolder };
            using (var process = Process.Start(gcab))
            {
                process.WaitForExit();
            }
            File.Delete(Path.Combine(unsignedFolder, "CatalogPC.xml"));
            ShellTestFiles.Sign(UnsignedCatalog, SignedCatalog);
        }

        public void Dispose()
        {
            _Host.Dispose();
        }

        public static string ReadShared(string path) => TestShell.ReadShared(path);
    }
}
