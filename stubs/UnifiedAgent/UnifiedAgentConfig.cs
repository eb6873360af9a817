// Stand-in for the maker's Unified Agent host: its configuration (Torritix.UnifiedAgent.Common.UnifiedAgentConfig).
using System;
using System.Collections.Generic;

namespace Torritix.UnifiedAgent.Common
{
    /// <summary>What an agent runs: its identity, the plugin files it loads and the plugins it publishes.</summary>
    public class UnifiedAgentConfig
    {
        public UnifiedAgentConfig(Guid uniqueAgentGuid, Guid userProcessMutexGuid)
        {
            UniqueAgentGuid = uniqueAgentGuid;
            UserProcessMutexGuid = userProcessMutexGuid;
        }

        public Guid UniqueAgentGuid { get; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string ServiceName { get; set; }

        public string[] PluginWildcards { get; set; }

        public byte[][] ValidCertificateHashes { get; set; }

        public Guid UserProcessMutexGuid { get; set; }

        public bool AllowUnelevatedExecution { get; set; }

        public bool MultiSessionAgent { get; set; }

        public List<Guid> PluginsToPublish { get; set; }

        public string LogPrefixName { get; set; }
    }
}
