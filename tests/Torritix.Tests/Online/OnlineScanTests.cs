using System;
using System.IO;
using Torritix.Tests.Domain;
using Torritix.Tests.ScanApply;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Online
{
    /// <summary>
    /// The scans that read the vendor's on-line catalogs (index, precedence "hidden" list, ISV) through the hosted service,
    /// with the online base location (GlobalCfg.OnlineBaseLocations) pointed at an http server on this machine.
    /// </summary>
    public class OnlineScanTests
    {
        /// <summary>
        /// The ISV scan finds the ISV update of the served ISV catalog for the BIOS device of the collector's inventory;
        /// the mandatory scan gives nothing while the index catalog is missing or unsigned, then the hidden update for
        /// this system (0A1B) under the online base location, the other system's left out.
        /// </summary>
        [Fact]
        public void MandatoryAndIsvScansReadTheOnlineCatalogs()
        {
            using (var shell = new TestShell())
            {
                var served = Path.Combine(shell.Root, "served");
                Directory.CreateDirectory(served);
                // the ISV apply test's catalog; its package (size, hash) is not fetched by a scan
                var isv = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AdrIsv", "ISVCatalogPC.xml")).Replace("\"SIZE\"", "\"1\"");
                MakeCab(shell.Root, "ISVCatalogPC.xml", isv, Path.Combine(served, "ISVCatalogPC.cab"));
                var precedence = MakeCab(shell.Root, "PrecedenceCatalog.xml", DataFile("PrecedenceCatalog.xml"), Path.Combine(shell.Root, "PrecedenceCatalog.cab"));
                ShellTestFiles.Sign(precedence, Path.Combine(served, "PrecedenceCatalog.cab"));
                var index = MakeCab(shell.Root, "CatalogIndexPC.xml", DataFile("CatalogIndexPC.xml"), Path.Combine(shell.Root, "CatalogIndexPC.cab"));

                using (var server = new LocalHttpServer(served))
                {
                    shell.InstallUpdateModule();
                    shell.InstallCollector(shell.Service);
                    shell.AddExpandToPath();
                    shell.Variables["INVCOLPC_SYSTEM_ID"] = ScanApplyShell.SYSTEM_ID;
                    shell.RunSettingsScript(
                        "using Torritix.Obviria.ServiceShell.Configuration;\nusing Torritix.Obviria.ServiceShell.Core.Configuration;\n" +
                        "ConfigureConfiguration.Default();\n" +
                        $"GlobalCfg.OnlineBaseLocations = new[] {{ \"{server.BaseUri}\" }};\n");
                    shell.Start();
                    var client = shell.CreateInDomain<ScanApplyClient>("online-client");

                    // (first: on this host, without WMI, the mandatory scan learns the system ID from an existing inventory)
                    Assert.Equal(new[] { "159 BIOS: ISV01" }, client.ScanIsv());

                    // no index catalog, then an unsigned one: no prescribed updates (the code's answer), the reason in the log
                    Assert.Empty(client.ScanMandatory());
                    Assert.Contains($"Catalog download failed [{server.BaseUri}catalog/CatalogIndexPC.cab]", TestShell.ReadShared(shell.ServiceLog));
                    File.Copy(index, Path.Combine(served, "CatalogIndexPC.cab"));
                    Assert.Empty(client.ScanMandatory());
                    Assert.Contains("Signature verification failed", TestShell.ReadShared(shell.ServiceLog));

                    // signed: the hidden (mandatory) update for this system, under the online base location
                    ShellTestFiles.Sign(index, Path.Combine(served, "CatalogIndexPC.cab"));
                    Assert.Equal(new[] { $"OLBIOS={server.BaseUri}FOLDER1/OLBIOS.exe" }, client.ScanMandatory());
                }
            }
        }

        private static string DataFile(string name)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Online", name));
        }

        /// <summary>Packs the text as the named XML file into a CAB (gcab), unsigned.</summary>
        internal static string MakeCab(string root, string name, string text, string cab)
        {
            var folder = Path.Combine(root, "cab-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), text);
            ShellTestFiles.Run("sh", $"-c \"cd '{folder}' && gcab -c '{cab}' '{name}'\"");
            return cab;
        }
    }
}
