// Stand-in for the maker's Unified Agent host (Torritix.Client.Framework.Agent.Agent): a plain host that finds the
// plugin assemblies beside it by the config's wildcards, creates the plugin classes with their IAgent, starts them
// (required plugins first), and lets a caller in the same process find a published interface. The maker's agent also
// checks each plugin's Authenticode signer against ValidCertificateHashes, runs as a Windows service and publishes
// interfaces to user processes: none of that is done here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginLogging;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// The agent: loads, starts and stops the plugins named by a <see cref="UnifiedAgentConfig"/>.
    /// </summary>
    public class Agent : IAgent, IDisposable
    {
        private static readonly List<Agent> _RunningAgents = new List<Agent>();

        private readonly UnifiedAgentConfig _Config;
        private readonly PluginManager _PluginManager;
        private readonly ManualResetEventSlim _Stop = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim _Started = new ManualResetEventSlim(false);
        private readonly IPluginLog _Log;
        private Thread _RunThread;

        public Agent(UnifiedAgentConfig config)
        {
            _Config = config ?? throw new ArgumentNullException(nameof(config));
            _PluginManager = new PluginManager(this);
            _Log = CreateLog(config.LogPrefixName ?? "Agent", typeof(Agent));
        }

        /// <summary>The configuration the agent runs with.</summary>
        public UnifiedAgentConfig Config => _Config;

        public IPluginManager PluginManager => _PluginManager;

        /// <summary>True while <see cref="RunAndBlock"/> runs.</summary>
        public bool IsThreadAlive => _RunThread != null && _RunThread.IsAlive && !_Stop.IsSet;

        /// <summary>
        /// Loads and starts the plugins, then blocks until <see cref="StopAgent"/> is called; stops the plugins on the way out.
        /// </summary>
        public void RunAndBlock()
        {
            _RunThread = Thread.CurrentThread;
            _Log.Info($"Starting {_Config.ProductName} {_Config.ProductVersion} (service {_Config.ServiceName})");
            _PluginManager.LoadPlugins(AgentFolder, _Config.PluginWildcards ?? new string[0]);
            _PluginManager.StartPlugins();
            lock (_RunningAgents)
            {
                _RunningAgents.Add(this);
            }
            _Started.Set();
            try
            {
                _Stop.Wait();
            }
            finally
            {
                lock (_RunningAgents)
                {
                    _RunningAgents.Remove(this);
                }
                _PluginManager.StopPlugins();
                _Log.Info("Agent stopped");
            }
        }

        public void StopAgent()
        {
            _Stop.Set();
        }

        /// <summary>
        /// Finds, in the agents running in this process, the plugin that publishes <paramref name="interfaceType"/>
        /// (a plugin listed in the config's PluginsToPublish); waits up to <paramref name="timeout"/> for an agent to start.
        /// </summary>
        public static object FindPublishedInterface(Type interfaceType, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            do
            {
                Agent[] agents;
                lock (_RunningAgents)
                {
                    agents = _RunningAgents.ToArray();
                }
                foreach (var agent in agents)
                {
                    var found = agent._PluginManager.FindPublished(interfaceType);
                    if (found != null)
                    {
                        return found;
                    }
                }
                Thread.Sleep(100);
            }
            while (DateTime.UtcNow < deadline);
            return null;
        }

        /// <summary>The folder of the agent (where it was installed, also when the assembly is shadow-copied): the plugins and the agent's log are there.</summary>
        public static string AgentFolder => Path.GetDirectoryName(new Uri(typeof(Agent).Assembly.CodeBase).LocalPath);

        public IPluginLog CreateLog(string name, Type type)
        {
            return new PluginLog(Path.Combine(AgentFolder, (_Config?.LogPrefixName ?? "Agent") + ".log"), name, type);
        }

        public void Dispose()
        {
            StopAgent();
        }
    }
}
