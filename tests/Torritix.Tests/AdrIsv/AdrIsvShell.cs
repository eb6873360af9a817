using System;
using System.IO;
using Torritix.Tests.Shell;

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
        private readonly TestShell _Shell = new TestShell();

        public AdrIsvShell()
        {
            var install = _Shell.Install;
            _Shell.InstallUpdateModule();
            // the inventory collector stand-in, signed, where the module looks for it (ServiceCfg.InstallPath)
            _Shell.InstallCollector(install);
            _Shell.UseTelemetryServer();

            // the driver pack the administrator configured (not the vendor's), and two ISV locks as an ISV apply leaves them
            DriverPack = Path.Combine(Root, "DriverPack.cab");
            _Shell.RunSettingsScript(
                "using Torritix.Obviria.ServiceShell.Configuration; using Torritix.Obviria.UserSettings.Configuration; using Torritix.Obviria.Update;\n" +
                "ConfigureConfiguration.Default(); SettingsConfiguration.ConfigureSettingsWriteThroughCacheProvider();\n" +
                "Settings.AdvancedDriverRestore.IsCabSourceTorritix = false;\n" +
                $"Settings.AdvancedDriverRestore.CabPath = \"{DriverPack}\";\n" +
                $"ServiceCfg.InstallPath = \"{install}\";\n" +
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

        /// <summary>The shell's folder (a copy of the build, the signed collector beside it).</summary>
        public string Install => _Shell.Install;

        /// <summary>The shell's MONO_REGISTRY_PATH.</summary>
        public string Registry => _Shell.Registry;

        public string TelemetryUrl => _Shell.TelemetryUrl;

        public string Root => _Shell.Root;

        public void Dispose()
        {
            _Shell.Dispose();
        }

        public static string ReadShared(string path) => TestShell.ReadShared(path);
    }
}
