using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Domain
{
    /// <summary>
    /// The inventory job: InventoryDomain checks the collector's signature, runs it from ServiceCfg.InstallPath and
    /// maps its SVMInventory output (here the InvColPC stand-in of stubs/, signed with the test maker certificate).
    /// </summary>
    [Collection("Domain")]
    public class InventoryCollectorTests
    {
        [Fact]
        public void SignedCollectorRunsAndItsInventoryIsMapped()
        {
            var folder = DomainTestFiles.NewFolder();
            var unsigned = Path.Combine(folder, "InvColPC.unsigned.exe");
            var source = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "InvColPC", "Program.cs");
            ShellTestFiles.Run("mcs", $"-r:System.Xml.Linq.dll -out:\"{unsigned}\" \"{source}\"");
            ShellTestFiles.Sign(unsigned, Path.Combine(folder, "InvColPC.exe"));
            ServiceCfg.InstallPath = folder;
            try
            {
                var domain = typeof(CatalogDomain).Assembly.GetType("Torritix.Obviria.Update.Operations.Domain.InventoryDomain", true);
                var inventory = (Inventory)domain.GetMethod("GetInventory", BindingFlags.Public | BindingFlags.Static)
                    .Invoke(null, new object[] { "DPO", CancellationToken.None, null, null });

                Assert.NotNull(inventory);
                var bios = inventory.DeviceList.OfType<InventoryComponentDevice>().Single(d => d.ComponentId == 159);
                Assert.Equal("BIOS", bios.Application.Single().ComponentType.Value);
                Assert.Equal(System.Environment.Is64BitOperatingSystem, inventory.OperatingSystem.Architecture != InventoryArchitecture.x86);
            }
            finally
            {
                ServiceCfg.InstallPath = string.Empty;
            }
        }
    }
}
