using System;
using System.IO;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Xunit;

namespace Torritix.Tests.Domain
{
    /// <summary>
    /// The hand-written catalogs and inventory of Data/Domain. The settings stay in the storage the run configured
    /// (in memory when none); the tests put back what they change.
    /// </summary>
    internal static class DomainTestFiles
    {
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
