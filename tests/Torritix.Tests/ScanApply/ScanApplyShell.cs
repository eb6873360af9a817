using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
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

        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(90);

        private readonly string _Root;
        private readonly string _Install;
        private readonly string _Registry;
        private readonly Process _Shell;
        private readonly AppDomain _Domain;

        public ScanApplyShell()
        {
            _Root = ShellTestFiles.NewFolder();
            _Install = Path.Combine(_Root, "install");
            _Registry = Path.Combine(_Root, "registry");
            Data = Path.Combine(_Root, "data");
            var service = Path.Combine(_Install, "Service");
            Directory.CreateDirectory(Path.Combine(service, "Assets"));
            foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory)
                                          .Where(file => file.EndsWith(".dll") || file.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(_Install, Path.GetFileName(file)));
            }
            ShellTestFiles.Sign(Path.Combine(_Install, "Torritix.Obviria.Update.dll"), Path.Combine(service, "Torritix.Obviria.Update.dll"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "LogEntries.xsd"), Path.Combine(service, "Assets", "LogEntries.xsd"));
            var collector = Path.Combine(_Root, "InvColPC.unsigned.exe");
            ShellTestFiles.Run("mcs", $"-r:System.Xml.Linq.dll -out:\"{collector}\" \"{Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "InvColPC", "Program.cs")}\"");
            ShellTestFiles.Sign(collector, Path.Combine(service, "InvColPC.exe"));

            // the service's telemetry goes to this machine (nothing listens there)
            File.WriteAllText(Path.Combine(_Install, "ServiceShell.exe.config"),
                "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"PlatinumConnectionUrl\" value=\"http://127.0.0.1:9/\" /></appSettings></configuration>");

            MakeCatalog();
            Seed(SignedCatalog);

            var port = GetFreePort();
            var monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            var startInfo = new ProcessStartInfo("mono", $"\"{monoService}\" -l:\"{Path.Combine(_Root, "shell.lock")}\" -d:\"{_Install}\" ServiceShell.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = _Install,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = _Registry;
            startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = Data;
            startInfo.EnvironmentVariables["TORRITIX_NETTCP_PORT"] = port.ToString();
            startInfo.EnvironmentVariables["INVCOLPC_SYSTEM_ID"] = SYSTEM_ID;
            startInfo.EnvironmentVariables["TORRITIX_DUP_RECORD"] = DupRecord;
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "expand") + ":" + Environment.GetEnvironmentVariable("PATH");
            _Shell = Process.Start(startInfo);

            var watch = Stopwatch.StartNew();
            while (!ReadShared(ServiceLog).Contains("ServiceShell started"))
            {
                if (watch.Elapsed > START_TIMEOUT || _Shell.HasExited)
                {
                    Dispose();
                    throw new TimeoutException("The shell did not start: " + ReadShared(ServiceLog));
                }
                Thread.Sleep(250);
            }

            _Domain = AppDomain.CreateDomain("scanapply-client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            Client = (ScanApplyClient)_Domain.CreateInstanceAndUnwrap(typeof(ScanApplyClient).Assembly.FullName, typeof(ScanApplyClient).FullName);
            Client.Configure(port, _Install);
        }

        /// <summary>Calls made from the client's AppDomain through UpdateClient.</summary>
        public ScanApplyClient Client { get; }

        /// <summary>The service's data folder.</summary>
        public string Data { get; }

        /// <summary>The catalog CAB signed as the maker.</summary>
        public string SignedCatalog => Path.Combine(_Root, "catalog", "CatalogPC.cab");

        /// <summary>The same catalog CAB, unsigned.</summary>
        public string UnsignedCatalog => Path.Combine(_Root, "unsigned", "CatalogPC.cab");

        /// <summary>A catalog path where there is no file.</summary>
        public string MissingCatalog => Path.Combine(_Root, "missing", "CatalogPC.cab");

        /// <summary>"package switches => exit code" of each DUP stand-in run, in order.</summary>
        public string DupRecord => Path.Combine(_Root, "dup-record.log");

        public string ServiceLog => Path.Combine(Data, "Torritix", "UpdateService", "Log", "Service.log");

        /// <summary>
        /// Points the user settings of the service at one custom catalog (registered with its SHA-256, as the
        /// administrator's catalog setting does) with the default on-line catalog off, through the product's own
        /// configuration classes run on the shell's registry.
        /// </summary>
        public void Seed(string catalog)
        {
            var hash = File.Exists(catalog) ? BitConverter.ToString(SHA256.Create().ComputeHash(File.ReadAllBytes(catalog))).Replace("-", string.Empty) : string.Empty;
            var script = Path.Combine(_Root, "seed.csx");
            File.WriteAllText(script,
                "using Torritix.Obviria.ServiceShell.Configuration;\nusing Torritix.Obviria.UserSettings.Configuration;\n" +
                "ConfigureConfiguration.Default();\n" +
                $"Settings.General.CustomCatalogPaths = new[] {{ \"{catalog}\" }};\n" +
                "Settings.General.EnableDefaultTorritixCatalog = false;\n" +
                $"ServiceCfg.CatalogHashValues = \"{{\\\"{catalog}\\\":\\\"{hash}\\\"}}\";\n");
            var startInfo = new ProcessStartInfo("csharp", $"-r:\"{Path.Combine(_Install, "Torritix.Obviria.Framework.dll")}\" \"{script}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = _Registry;
            startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = Data;
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0 || output.Contains("error"))
                {
                    throw new InvalidOperationException("Settings not written: " + output);
                }
            }
        }

        /// <summary>
        /// This machine's inventory (the collector stand-in), DUP stand-in packages in the repository folder
        /// (SADRVA exits 0, SADRVB 2, SADRVC 0 but its catalog hash is wrong, SABIOS 0) and the catalog CABs.
        /// </summary>
        private void MakeCatalog()
        {
            var inventory = Path.Combine(_Root, "Inventory.xml");
            var collector = new ProcessStartInfo("mono", $"\"{Path.Combine(_Install, "Service", "InvColPC.exe")}\" -outc=\"{inventory}\"") { UseShellExecute = false };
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
            if (_Domain != null)
            {
                AppDomain.Unload(_Domain);
            }
            if (_Shell != null)
            {
                if (!_Shell.HasExited)
                {
                    ShellTestFiles.Run("kill", "-TERM " + _Shell.Id);
                    if (!_Shell.WaitForExit(60000))
                    {
                        _Shell.Kill();
                    }
                }
                _Shell.Dispose();
            }
            Directory.Delete(_Root, true);
        }

        public static string ReadShared(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
