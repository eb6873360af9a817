using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The update domain's state: the update history of Torritix.Obviria.Update.IgnoreList (read by the service and
    /// its client) and the registered custom catalog hashes.
    /// </summary>
    public static partial class ServiceCfg
    {
        /// <summary>
        /// Install results per release ID (JSON list of IgnoreList entries).
        /// </summary>
        public static ConfigValue<string> UpdateHistory
        {
            get { return _ConfigHandler.Get<string>(string.Empty, nameof(UpdateHistory)); }
            set { _ConfigHandler.Set(value, nameof(UpdateHistory)); }
        }

        /// <summary>
        /// ISV-locked components (JSON list of ISVComponent).
        /// </summary>
        public static ConfigValue<string> IsvLockList
        {
            get { return _ConfigHandler.Get<string>(string.Empty, nameof(IsvLockList)); }
            set { _ConfigHandler.Set(value, nameof(IsvLockList)); }
        }

        /// <summary>
        /// Hashes registered for the custom catalogs of Settings.General.CustomCatalogPaths (JSON object: path → SHA-256 hex).
        /// </summary>
        public static ConfigValue<string> CatalogHashValues
        {
            get { return _ConfigHandler.Get<string>(string.Empty, nameof(CatalogHashValues)); }
            set { _ConfigHandler.Set(value, nameof(CatalogHashValues)); }
        }
    }
}
