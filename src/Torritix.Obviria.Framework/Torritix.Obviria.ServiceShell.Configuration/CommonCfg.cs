using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// How the service and its clients reach each other.
    /// </summary>
    public enum BindingMode
    {
        /// <summary>WCF named pipes (Windows).</summary>
        NamedPipe = 0,

        /// <summary>WCF TCP on the loopback address (Mono, where named pipe channels are not supported).</summary>
        NetTcp = 1
    }

    /// <summary>
    /// Settings shared by the service and its clients (HKLM\SOFTWARE\TORRITIX\UpdateService\Common, or the client's Global.cfg).
    /// </summary>
    public static partial class CommonCfg
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(CommonCfg));

        /// <summary>
        /// Binding of the service endpoints: named pipes by default on Windows, TCP on the loopback address under Mono.
        /// </summary>
        public static ConfigValue<BindingMode> BindingMode
        {
            get { return _ConfigHandler.Get(Type.GetType("Mono.Runtime") != null ? Configuration.BindingMode.NetTcp : Configuration.BindingMode.NamedPipe, nameof(BindingMode)); }
            set { _ConfigHandler.Set(value, nameof(BindingMode)); }
        }

        /// <summary>
        /// Support page of a driver: {0} release id, {1} language, {2} country.
        /// </summary>
        public static ConfigValue<string> TorritixSupportInfoUrl
        {
            get { return _ConfigHandler.Get("https://www.torritix.com/support/home/{2}/{1}/drivers/DriversDetails?driverId={0}", nameof(TorritixSupportInfoUrl)); }
            set { _ConfigHandler.Set(value, nameof(TorritixSupportInfoUrl)); }
        }

        /// <summary>
        /// Privacy statement page.
        /// </summary>
        public static ConfigValue<string> TorritixPrivacyStatementUrl
        {
            get { return _ConfigHandler.Get("https://www.torritix.com/learn/policies-privacy", nameof(TorritixPrivacyStatementUrl)); }
            set { _ConfigHandler.Set(value, nameof(TorritixPrivacyStatementUrl)); }
        }
    }
}
