using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torritix.Tests.Telemetry;

namespace Torritix.Tests.Shell
{
    /// <summary>
    /// The service shell as the README starts it, for the tests: a copy of the build in a folder of its own, started by
    /// mono-service with its own registry (MONO_REGISTRY_PATH), data folder (TORRITIX_DATA_PATH) and port
    /// (TORRITIX_NETTCP_PORT), stopped with SIGTERM. What a fixture adds (signed update module, inventory collector,
    /// telemetry server, settings, environment) is set up between the constructor and <see cref="Start"/>. Clients run in
    /// AppDomains of their own; modules are loaded only in the shell's process.
    /// </summary>
    public sealed class TestShell : IDisposable
    {
        private static readonly TimeSpan START_TIMEOUT = TimeSpan.FromSeconds(90);

        private readonly List<AppDomain> _Domains = new List<AppDomain>();
        private LoopbackTelemetryServer _Telemetry;

        /// <summary>
        /// Copies the built .dll and .exe files (and their .config files when <paramref name="withConfigs"/>) into the
        /// install folder, with an empty Service folder.
        /// </summary>
        public TestShell(bool withConfigs = false)
        {
            Root = ShellTestFiles.NewFolder();
            Install = Path.Combine(Root, "install");
            Data = Path.Combine(Root, "data");
            Registry = Path.Combine(Root, "registry");
            Directory.CreateDirectory(Service);
            foreach (var file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory)
                                          .Where(file => file.EndsWith(".dll") || file.EndsWith(".exe") || (withConfigs && file.EndsWith(".config"))))
            {
                File.Copy(file, Path.Combine(Install, Path.GetFileName(file)));
            }
            // the WMI stand-in beside ServiceShell.exe, as build/ServiceShell lays it out
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WmiStandIn", "System.Management.dll"), Path.Combine(Install, "System.Management.dll"));
            Port = GetFreePort();
        }

        /// <summary>The test's folder (install, data, registry and the fixture's own files).</summary>
        public string Root { get; }

        /// <summary>The shell's folder: a copy of the build.</summary>
        public string Install { get; }

        /// <summary>The shell's Service folder, whose signed modules it registers at start.</summary>
        public string Service => Path.Combine(Install, "Service");

        /// <summary>The shell's TORRITIX_DATA_PATH.</summary>
        public string Data { get; }

        /// <summary>The shell's MONO_REGISTRY_PATH.</summary>
        public string Registry { get; }

        /// <summary>The shell's TORRITIX_NETTCP_PORT.</summary>
        public int Port { get; }

        public string ServiceLog => Path.Combine(Data, "Torritix", "UpdateService", "Log", "Service.log");

        public string ServiceStartLog => Path.Combine(Data, "Torritix", "UpdateService", "Log", "ServiceStart.log");

        /// <summary>Variables of the shell's environment besides its registry, data folder and port.</summary>
        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

        /// <summary>The telemetry server of <see cref="UseTelemetryServer"/>, or null.</summary>
        public string TelemetryUrl => _Telemetry?.Url;

        /// <summary>The mono-service process, once started.</summary>
        public Process Process { get; private set; }

        /// <summary>Signs a copy of the built update module into the Service folder, with the schema it ships with.</summary>
        public void InstallUpdateModule()
        {
            Directory.CreateDirectory(Path.Combine(Service, "Assets"));
            ShellTestFiles.Sign(Path.Combine(Install, Torritix.Obviria.UpdateClient.UpdateClient.MODULE_NAME + ".dll"),
                                Path.Combine(Service, Torritix.Obviria.UpdateClient.UpdateClient.MODULE_NAME + ".dll"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "LogEntries.xsd"), Path.Combine(Service, "Assets", "LogEntries.xsd"));
        }

        /// <summary>Signs a copy of the built WindowsManagement.Principal module into the Service folder.</summary>
        public void InstallWindowsManagementModule()
        {
            ShellTestFiles.Sign(Path.Combine(Install, "WindowsManagement.Principal.dll"), Path.Combine(Service, "WindowsManagement.Principal.dll"));
        }

        /// <summary>Compiles the inventory collector stand-in (stubs/InvColPC) and signs it into each folder as InvColPC.exe.</summary>
        public void InstallCollector(params string[] folders)
        {
            var collector = Path.Combine(Root, "InvColPC.unsigned.exe");
            ShellTestFiles.Run("mcs", $"-r:System.Xml.Linq.dll -out:\"{collector}\" \"{Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "InvColPC", "Program.cs")}\"");
            foreach (var folder in folders)
            {
                ShellTestFiles.Sign(collector, Path.Combine(folder, "InvColPC.exe"));
            }
        }

        /// <summary>Points the service's telemetry (ServiceShell.exe.config) at the URL.</summary>
        public void SetTelemetryUrl(string url)
        {
            File.WriteAllText(Path.Combine(Install, "ServiceShell.exe.config"),
                "<?xml version=\"1.0\"?><configuration><appSettings>" +
                $"<add key=\"PlatinumConnectionUrl\" value=\"{url}\" />" +
                "</appSettings></configuration>");
        }

        /// <summary>Points the service's telemetry at a <see cref="LoopbackTelemetryServer"/> that lives as long as the shell.</summary>
        public void UseTelemetryServer()
        {
            _Telemetry = new LoopbackTelemetryServer();
            SetTelemetryUrl(_Telemetry.Url);
        }

        /// <summary>Puts the expand stand-in (stubs/expand) first on the shell's PATH.</summary>
        public void AddExpandToPath()
        {
            Variables["PATH"] = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "expand") + ":" + Environment.GetEnvironmentVariable("PATH");
        }

        /// <summary>
        /// Runs C# statements with Mono's `csharp` on the shell's registry and data folder, the framework referenced (the
        /// product's own configuration classes, as an administrator would write the settings).
        /// </summary>
        public void RunSettingsScript(string script)
        {
            var file = Path.Combine(Root, "seed.cs");
            File.WriteAllText(file, script);
            var startInfo = new ProcessStartInfo("csharp", $"-r:\"{Path.Combine(Install, "Torritix.Obviria.Framework.dll")}\" \"{file}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Install,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = Data;
            using (var process = Process.Start(startInfo))
            {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                if (process.ExitCode != 0 || output.Contains("error"))
                {
                    throw new InvalidOperationException("Settings not written: " + output);
                }
            }
        }

        /// <summary>Starts the shell under mono-service and waits until its log holds <paramref name="started"/>.</summary>
        public void Start(string started = "ServiceShell started")
        {
            var monoService = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe");
            var startInfo = new ProcessStartInfo("mono", $"\"{monoService}\" -l:\"{Path.Combine(Root, "shell.lock")}\" -d:\"{Install}\" ServiceShell.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = Install,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = Data;
            startInfo.EnvironmentVariables["TORRITIX_NETTCP_PORT"] = Port.ToString();
            foreach (var variable in Variables)
            {
                startInfo.EnvironmentVariables[variable.Key] = variable.Value;
            }
            Process = Process.Start(startInfo);

            var watch = Stopwatch.StartNew();
            while (!ReadShared(ServiceLog).Contains(started))
            {
                if (watch.Elapsed > START_TIMEOUT || Process.HasExited)
                {
                    var log = ReadShared(ServiceLog) + ReadShared(ServiceStartLog);
                    Dispose();
                    throw new TimeoutException("The shell did not start: " + log);
                }
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Creates <typeparamref name="T"/> in an AppDomain of its own (of the test's folder), unloaded with the shell;
        /// a <see cref="ShellClient"/> is pointed at this shell.
        /// </summary>
        public T CreateInDomain<T>(string name)
            where T : MarshalByRefObject
        {
            var domain = NewDomain(name);
            _Domains.Add(domain);
            var instance = CreateIn<T>(domain);
            // (by the type: Mono's `as` on a proxy of another AppDomain gives null)
            if (typeof(ShellClient).IsAssignableFrom(typeof(T)))
            {
                ((ShellClient)(object)instance).Configure(Port, Install);
            }
            return instance;
        }

        public static AppDomain NewDomain(string name)
        {
            return AppDomain.CreateDomain(name, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
        }

        public static T CreateIn<T>(AppDomain domain)
        {
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>Sends SIGTERM (the shell's OnStop) and waits a minute: whether it stopped.</summary>
        public bool Stop()
        {
            ShellTestFiles.Run("kill", "-TERM " + Process.Id);
            return Process.WaitForExit(60000);
        }

        public void Dispose()
        {
            foreach (var domain in _Domains)
            {
                AppDomain.Unload(domain);
            }
            _Domains.Clear();
            if (Process != null)
            {
                try
                {
                    if (!Process.HasExited && !Stop())
                    {
                        Process.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    // it ended meanwhile
                }
                Process.Dispose();
                Process = null;
            }
            _Telemetry?.Dispose();
            _Telemetry = null;
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }

        /// <summary>The file's text, read while the shell writes it (empty when there is none).</summary>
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

        public static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
