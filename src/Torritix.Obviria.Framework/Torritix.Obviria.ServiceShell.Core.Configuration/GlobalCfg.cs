using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Core.Configuration
{
    /// <summary>
    /// Global settings of the service (HKLM\SOFTWARE\TORRITIX\UpdateService\Common).
    /// </summary>
    public static class GlobalCfg
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(GlobalCfg));

        /// <summary>
        /// The vendor's online base locations (catalogs and packages served by the vendor, as opposed to custom ones).
        /// Set to this machine (e.g. http://127.0.0.1:8080) for a try.
        /// </summary>
        /// <remarks>A plain array, so that callers can query it with LINQ.</remarks>
        public static string[] OnlineBaseLocations
        {
            get { return _ConfigHandler.Get(new[] { "https://downloads.torritix.com", "http://downloads.torritix.com", "downloads.torritix.com" }, nameof(OnlineBaseLocations)).Value; }
            set { _ConfigHandler.Set<string[]>(value, nameof(OnlineBaseLocations)); }
        }
    }
}
