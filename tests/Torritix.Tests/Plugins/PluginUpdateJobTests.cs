using System;
using System.IO;
using System.Linq;
using Torritix.Tests.Online;
using Torritix.Tests.Operations;
using Torritix.Tests.ScanApply;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Plugins
{
    /// <summary>
    /// An update plugin through the hosted service (mono-service, UpdateClient): the signed stand-in plugin
    /// (stubs/TestUpdatePlugin) and an unsigned copy are registered under HKLM\SOFTWARE\TORRITIX\UpdatePlugins in the
    /// shell's registry before the update module loads (at the first call); the scan lists the plugin's update beside
    /// the catalog's, the download fetches its file and the apply runs it (the plugin's marker file). The unsigned copy
    /// is never loaded (it would offer the same update twice).
    /// </summary>
    public class PluginUpdateJobTests : IClassFixture<ScanApplyShell>
    {
        private readonly ScanApplyShell _Shell;

        public PluginUpdateJobTests(ScanApplyShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void PluginUpdateIsScannedDownloadedAndApplied()
        {
            var root = Path.Combine(_Shell.Host.Root, "plugins");
            var plugin = UpdatePluginHostTests.BuildPlugin(root);
            UpdatePluginHostTests.Register(_Shell.Host.Registry, "TestPlugin", UpdatePluginHostTests.Sign(plugin, Path.Combine(root, "signed")));
            UpdatePluginHostTests.Register(_Shell.Host.Registry, "Unsigned", plugin);

            // plugins are asked only in a scan of the on-line (PDK) catalog: the fixture's system catalog, found through the
            // signed index catalog under the online base location (a folder), in place of the custom catalog
            var online = Path.Combine(root, "online");
            Directory.CreateDirectory(Path.Combine(online, "catalog"));
            Directory.CreateDirectory(Path.Combine(online, "FOLDER1"));
            var index = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Online", "CatalogIndexPC.xml"));
            ShellTestFiles.Sign(OnlineScanTests.MakeCab(root, "CatalogIndexPC.xml", index, Path.Combine(root, "CatalogIndexPC.cab")), Path.Combine(online, "catalog", "CatalogIndexPC.cab"));
            File.Copy(_Shell.SignedCatalog, Path.Combine(online, "FOLDER1", "CatalogPC.cab"));
            _Shell.Host.RunSettingsScript(
                "using Torritix.Obviria.ServiceShell.Configuration;\nusing Torritix.Obviria.ServiceShell.Core.Configuration;\nusing Torritix.Obviria.UserSettings.Configuration;\n" +
                "ConfigureConfiguration.Default();\n" +
                "Settings.General.CustomCatalogPaths = new string[0];\n" +
                "Settings.General.EnableDefaultTorritixCatalog = true;\n" +
                $"GlobalCfg.OnlineBaseLocations = new[] {{ \"{online}\" }};\n");

            var scan = _Shell.Client.Scan();
            Assert.Equal("Success", scan[0]);
            Assert.Equal("SABIOS,SADRVA,SADRVB,SADRVC,TSTPLG01", scan[1]);
            Assert.Contains($"'{plugin}' plugin cannot be loaded because the signature is not valid", ScanApplyShell.ReadShared(_Shell.ServiceLog));

            var answers = _Shell.Client.DownloadAndApply();
            Assert.Contains("TSTPLG01=NoError", answers[0].Split(' '));
            Assert.Contains("TSTPLG01=Success", answers[1].Split(' '));
            var marker = Directory.GetFiles(_Shell.Host.Root, "TestUpdatePlugin.installed", SearchOption.AllDirectories).Single();
            Assert.StartsWith("TSTPLG01 1.0.0 ", File.ReadAllText(marker));
        }
    }
}
