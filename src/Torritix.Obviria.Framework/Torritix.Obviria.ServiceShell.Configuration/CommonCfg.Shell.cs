using System;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// Address of the TCP endpoints (BindingMode NetTcp).
    /// </summary>
    public static partial class CommonCfg
    {
        /// <summary>
        /// Host the service's TCP endpoints listen on and clients connect to (this machine).
        /// </summary>
        public static ConfigValue<string> NetTcpHost
        {
            get { return _ConfigHandler.Get("127.0.0.1", nameof(NetTcpHost)); }
            set { _ConfigHandler.Set(value, nameof(NetTcpHost)); }
        }

        /// <summary>
        /// Port of the module container's TCP endpoint (default: environment variable TORRITIX_NETTCP_PORT, else 50831);
        /// module endpoints take free ports of their own.
        /// </summary>
        public static ConfigValue<int> NetTcpPort
        {
            get { return _ConfigHandler.Get(int.TryParse(Environment.GetEnvironmentVariable("TORRITIX_NETTCP_PORT"), out var port) ? port : 50831, nameof(NetTcpPort)); }
            set { _ConfigHandler.Set(value, nameof(NetTcpPort)); }
        }
    }
}
