using System;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;

namespace Torritix.Tests.Domain
{
    /// <summary>
    /// The hand-written catalogs and inventory of Data/Domain, and in-memory settings for the update domain.
    /// </summary>
    internal static class DomainTestFiles
    {
        private static readonly object _Sync = new object();
        private static bool _Configured;

        public static string DataPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Domain", name);
        }

        public static string InventoryPath => DataPath("Inventory.xml");
        public static string CatalogPath => DataPath("Catalog.xml");
        public static string DchCatalogPath => DataPath("DchCatalog.xml");
        public static string PrecedencePath => DataPath("Precedence.xml");

        public static ScanInventory Inventory()
        {
            return new ScanInventory(File.ReadAllText(InventoryPath));
        }

        /// <summary>
        /// Keeps the service and user settings in memory (no registry), once per test run.
        /// </summary>
        public static void UseMemorySettings()
        {
            lock (_Sync)
            {
                if (_Configured)
                {
                    return;
                }
                ConfigManager.Configure(typeof(ServiceCfg), new CacheProvider(new MemoryStorage()));
                ConfigManager.Configure(typeof(Settings), new CacheProvider(new MemoryStorage()));
                _Configured = true;
            }
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "torritix-domain-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>The domain tests share static state (settings, analyzer lists): they run one after another.</summary>
    [CollectionDefinition("Domain")]
    public class DomainCollection
    {
    }
}
