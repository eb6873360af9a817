using System;
using System.IO;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;
using Registry = Torritix.Obviria.FrameworkCore.Storage.Registry;

namespace Torritix.Tests.Config
{
    /// <summary>
    /// The settings kept by ConfigManager in the registry (Mono's emulated registry; HKCU so that any user may write),
    /// and the settings' export/import.
    /// </summary>
    [Collection("Settings")]
    public class ConfigurationTests : IDisposable
    {
        private readonly string _Root = @"HKCU\Software\TorritixTests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.DeleteKey(_Root);
        }

        [Fact]
        public void SettingsPersistInTheRegistryAndTheAdmxPolicyTakesPrecedence()
        {
            ConfigManager.Configure(typeof(Settings), new CacheProvider(new RegistryStorage(_Root + @"\Settings")), true);
            Settings.General.DownloadPath = "/srv/updates";
            Settings.Schedule.AutomationMode = Constants.AutomationModes.Force;
            Settings.General.CustomProxySettings.Port = 3128;

            // A nested class is a sub key; the values are read back by a fresh provider (another process's view).
            Assert.Equal("/srv/updates", Registry.GetValue(_Root + @"\Settings\General\DownloadPath"));
            ConfigManager.Configure(typeof(Settings), new CacheProvider(new RegistryStorage(_Root + @"\Settings")), true);
            Assert.Equal("/srv/updates", (string)Settings.General.DownloadPath);
            Assert.Equal(Constants.AutomationModes.Force, (Constants.AutomationModes)Settings.Schedule.AutomationMode);
            Assert.Equal(3128, (int?)Settings.General.CustomProxySettings.Port);

            // A policy value overrides the user's for an [ADMXSupported] setting, not for the others.
            Registry.SetValue(_Root + @"\Policy\General\DownloadPath", "/policy/updates");
            Registry.SetValue(_Root + @"\Policy\General\TelemetryHoldingDirectory", "/policy/telemetry");
            ConfigManager.Configure(typeof(Settings), new CacheProvider(new RegistryStorage(_Root + @"\Settings")), true,
                new System.Collections.Generic.Dictionary<Type, ConfigProvider> { { typeof(ADMXSupportedAttribute), new CacheProvider(new RegistryStorage(_Root + @"\Policy")) } });
            Assert.Equal("/policy/updates", (string)Settings.General.DownloadPath);
            Assert.NotEqual("/policy/telemetry", (string)Settings.General.TelemetryHoldingDirectory);
        }

        [Fact]
        public void ExportedSettingsImportBackWithoutTheSecrets()
        {
            ConfigManager.Configure(typeof(Settings), new CacheProvider(new RegistryStorage(_Root + @"\Settings")), true);
            Settings.General.CustomCatalogPaths = new[] { "/catalogs/a.cab", "/catalogs/b.xml" };
            Settings.Schedule.Time = new DateTime(2026, 1, 2, 3, 4, 5);
            Settings.UpdateFilter.UpdateType.IsBiosSelected = false;
            Settings.General.BIOSCredential = "protected-secret";
            Settings.General.SettingsModifiedTime = "1/1/2026 10:00:00 AM";
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                Assert.True(Settings.Export(file, "1.2.3"));
                Assert.DoesNotContain("protected-secret", File.ReadAllText(file));

                Settings.ResetAll();
                Settings.General.BIOSCredential = "kept";
                Assert.True((bool)Settings.UpdateFilter.UpdateType.IsBiosSelected);
                Settings.General.SettingsModifiedTimeChanged = false;
                using (var stream = File.OpenRead(file))
                {
                    Assert.True(Settings.Import(new XmlImporter(stream)));
                }

                Assert.Equal(new[] { "/catalogs/a.cab", "/catalogs/b.xml" }, (string[])Settings.General.CustomCatalogPaths);
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), (DateTime)Settings.Schedule.Time);
                Assert.False((bool)Settings.UpdateFilter.UpdateType.IsBiosSelected);
                Assert.Equal("kept", (string)Settings.General.BIOSCredential);
                Assert.True((bool)Settings.General.SettingsModifiedTimeChanged);

                using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<NotSettings/>")))
                {
                    Assert.False(Settings.Import(new XmlImporter(stream)));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
