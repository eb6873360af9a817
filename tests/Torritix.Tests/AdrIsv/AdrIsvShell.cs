using System;
using System.IO;
using Torritix.Tests.Domain;
using Torritix.Tests.Shell;

namespace Torritix.Tests.AdrIsv
{
    /// <summary>
    /// The service shell under mono-service from a copy of the build (signed update module and WindowsManagement.Principal
    /// in Service/, the expand stand-in on its PATH, the system ID of Data/AdrIsv/Manifest.xml for the WMI and inventory
    /// collector stand-ins), with settings written before the start through the product's own configuration classes
    /// (Mono's `csharp`, as an administrator would): the driver pack to restore from, two ISV locks and the online base
    /// location (an http server on this machine serving the ISV catalog and package).
    /// A client AppDomain calls it through UpdateClient.
    /// </summary>
    public sealed class AdrIsvShell : IDisposable
    {
        /// <summary>System ID of this machine for the stand-ins (the system of Data/AdrIsv/Manifest.xml).</summary>
        public const string SYSTEM_ID = "0A1B";

        private readonly TestShell _Shell = new TestShell();
        private readonly LocalHttpServer _Server;

        public AdrIsvShell()
        {
            var install = _Shell.Install;
            _Shell.InstallUpdateModule();
            _Shell.InstallWindowsManagementModule();
            _Shell.Variables["INVCOLPC_SYSTEM_ID"] = SYSTEM_ID;
            // the inventory collector stand-in, signed, where the module looks for it (ServiceCfg.InstallPath)
            _Shell.InstallCollector(install);
            _Shell.UseTelemetryServer();
            // the vendor's online base location (GlobalCfg.OnlineBaseLocations): an http server on this machine
            Directory.CreateDirectory(Served);
            _Server = new LocalHttpServer(Served);

            // the driver pack the administrator configured (not the vendor's), and two ISV locks as an ISV apply leaves them
            DriverPack = Path.Combine(Root, "DriverPack.cab");
            _Shell.RunSettingsScript(
                "using Torritix.Obviria.ServiceShell.Configuration; using Torritix.Obviria.UserSettings.Configuration; using Torritix.Obviria.Update;\n" +
                "using Torritix.Obviria.ServiceShell.Core.Configuration;\n" +
                "ConfigureConfiguration.Default(); SettingsConfiguration.ConfigureSettingsWriteThroughCacheProvider();\n" +
                "Settings.AdvancedDriverRestore.IsCabSourceTorritix = false;\n" +
                $"Settings.AdvancedDriverRestore.CabPath = \"{DriverPack}\";\n" +
                $"ServiceCfg.InstallPath = \"{install}\";\n" +
                $"GlobalCfg.OnlineBaseLocations = new[] {{ \"{OnlineBase}\" }};\n" +
                "IgnoreList.AddIsvLock(\"4660\", \"ISV Audio\"); IgnoreList.AddIsvLock(\"4661\", \"ISV Camera\");\n");

            _Shell.AddExpandToPath();
            _Shell.Start();
            Client = _Shell.CreateInDomain<AdrIsvClient>("adrisv-client");
        }

        /// <summary>Calls made from the client's AppDomain.</summary>
        public AdrIsvClient Client { get; }

        /// <summary>The path of Settings.AdvancedDriverRestore.CabPath (the test puts the pack there).</summary>
        public string DriverPack { get; }

        public string ServiceLogPath => _Shell.ServiceLog;

        public string Root => _Shell.Root;

        /// <summary>The folder served at <see cref="OnlineBase"/> (the ISV catalog and packages go there).</summary>
        public string Served => Path.Combine(Root, "served");

        /// <summary>The online base location: http://127.0.0.1:port/.</summary>
        public Uri OnlineBase => _Server.BaseUri;

        public void Dispose()
        {
            _Shell.Dispose();
            _Server?.Dispose();
        }

        public static string ReadShared(string path) => TestShell.ReadShared(path);
    }
}
