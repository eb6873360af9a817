using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torritix.Tests.Shell;
using Torritix.Tests.Telemetry;

namespace Torritix.Tests.AdrIsv
{
    /// <summary>
    /// The service shell under mono-service from a copy of the build (signed update module in Service/, the expand
    /// stand-in on its PATH), with settings written before the start through the product's own configuration classes
    /// (Mono's `csharp`, as an administrator would): the driver pack to restore from and two ISV locks.
    /// A client AppDomain calls it through UpdateClient.
    /// </summary>
    public sealed class AdrIsvShell : IDisposable
    {
        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(90);

        private readonly LoopbackTelemetryServer _Telemetry = new LoopbackTelemetryServer();
        private readonly Process _Shell;
        private readonly string _Root;
        private readonly AppDomain _Domain;

        public AdrIsvShell()
        {
            var root = _Root = ShellTestFiles.NewFolder();
            var install = Path.Combine(root, "install");
            var data = Path.Combine(root, "data");
            var registry = Path.Combine(root, "registry");
            Directory.CreateDirectory(install);
            foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory)
                                          .Where(file => file.EndsWith(".dll") || file.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
            }
            var service = Path.Combine(install, "Service");
            Directory.CreateDirectory(Path.Combine(service, "Assets"));
            ShellTestFiles.Sign(Path.Combine(install, Torritix.Obviria.UpdateClient.UpdateClient.MODULE_FILE_NAME),
                                Path.Combine(service, Torritix.Obviria.UpdateClient.UpdateClient.MODULE_FILE_NAME));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "LogEntries.xsd"), Path.Combine(service, "Assets", "LogEntries.xsd"));
            // the inventory collector stand-in, signed, where the module looks for it (ServiceCfg.InstallPath)
            var collector = Path.Combine(root, "InvColPC.unsigned.exe");
            ShellTestFiles.Run("mcs", $"-r:System.Xml.Linq.dll -out:\"{collector}\" \"{Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "InvColPC", "Program.cs")}\"");
            ShellTestFiles.Sign(collector, Path.Combine(install, "InvColPC.exe"));
            File.WriteAllText(Path.Combine(install, "ServiceShell.exe.config"),
                "<?xml version=\"1.0\"?><configuration><appSettings>" +
                $"<add key=\"PlatinumConnectionUrl\" value=\"{_Telemetry.Url}\" />" +
                "</appSettings></configuration>");

            // the driver pack the administrator configured (not the vendor's), and two ISV locks as an ISV apply leaves them
            DriverPack = Path.Combine(root, "DriverPack.cab");
            var seed = Path.Combine(root, "seed.cs");
            File.WriteAllText(seed,
                "using Torritix.Obviria.ServiceShell.Configuration; using Torritix.Obviria.UserSettings.Configuration; using Torritix.Obviria.Update;\n" +
                "ConfigureConfiguration.Default(); SettingsConfiguration.ConfigureSettingsWriteThroughCacheProvider();\n" +
                "Settings.AdvancedDriverRestore.IsCabSourceTorritix = false;\n" +
                $"Settings.AdvancedDriverRestore.CabPath = \"{DriverPack}\";\n" +
                $"ServiceCfg.InstallPath = \"{install}\";\n" +
                "IgnoreList.AddIsvLock(\"4660\", \"ISV Audio\"); IgnoreList.AddIsvLock(\"4661\", \"ISV Camera\");\n");
            var csharp = new ProcessStartInfo("csharp", $"-r:\"{Path.Combine(install, "Torritix.Obviria.Framework.dll")}\" \"{seed}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = install,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            csharp.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            csharp.EnvironmentVariables["TORRITIX_DATA_PATH"] = data;
            using (var process = Process.Start(csharp))
            {
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0 || output.Contains("error"))
                {
                    throw new InvalidOperationException("Settings not written: " + output);
                }
            }

            var port = GetFreePort();
            var monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            var startInfo = new ProcessStartInfo("mono", $"\"{monoService}\" -l:\"{Path.Combine(root, "shell.lock")}\" -d:\"{install}\" ServiceShell.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = install,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = data;
            startInfo.EnvironmentVariables["TORRITIX_NETTCP_PORT"] = port.ToString();
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "expand") + ":" + Environment.GetEnvironmentVariable("PATH");
            _Shell = Process.Start(startInfo);

            Install = install;
            Registry = registry;
            ServiceLogPath = Path.Combine(data, "Torritix", "UpdateService", "Log", "Service.log");
            var watch = Stopwatch.StartNew();
            while (!ReadShared(ServiceLogPath).Contains("ServiceShell started"))
            {
                if (watch.Elapsed > START_TIMEOUT || _Shell.HasExited)
                {
                    Dispose();
                    throw new TimeoutException("The shell did not start: " + ReadShared(ServiceLogPath));
                }
                Thread.Sleep(250);
            }

            _Domain = AppDomain.CreateDomain("adrisv-client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            Client = (AdrIsvClient)_Domain.CreateInstanceAndUnwrap(typeof(AdrIsvClient).Assembly.FullName, typeof(AdrIsvClient).FullName);
            Client.Configure(port, install);
        }

        /// <summary>Calls made from the client's AppDomain.</summary>
        public AdrIsvClient Client { get; }

        /// <summary>The path of Settings.AdvancedDriverRestore.CabPath (the test puts the pack there).</summary>
        public string DriverPack { get; }

        public string ServiceLogPath { get; }

        /// <summary>The shell's folder (a copy of the build, the signed collector beside it).</summary>
        public string Install { get; }

        /// <summary>The shell's MONO_REGISTRY_PATH.</summary>
        public string Registry { get; }

        public string TelemetryUrl => _Telemetry.Url;

        public string Root => _Root;

        public void Dispose()
        {
            if (_Domain != null)
            {
                AppDomain.Unload(_Domain);
            }
            if (!_Shell.HasExited)
            {
                ShellTestFiles.Run("kill", "-TERM " + _Shell.Id);
                if (!_Shell.WaitForExit(60000))
                {
                    _Shell.Kill();
                }
            }
            _Shell.Dispose();
            _Telemetry.Dispose();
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
