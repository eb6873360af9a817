/*
 * Builds a Unified Agent configuration for this sub-agent and runs the agent, with a static hook
 * to stop it. StartSubAgent fills a UnifiedAgentConfig with fixed GUIDs, names, version, plugin
 * patterns and accepted certificate hashes, then stores a new Agent in a static field and blocks
 * in RunAndBlock. StoptSubAgent reads that shared field, so it only has an effect when called from
 * another thread while StartSubAgent is still blocked.
 */
using Torritix.Client.Framework.Agent;
using Torritix.UnifiedAgent.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.DCF.UA.Bradbury.API.SubAgent
{
    /// <summary>
    /// Registers a Sub-Agent within Unified Agent to be installed for authenticated discovery context.
    /// </summary>
    public class BradburyAPISubAgent
    {
        private const int AgentTaskDelay = 60000;   // 60 seconds
        private const string ProductName = "Bradbury API Sub Agent";
        private const string ServiceName = "BradburyAPISubAgentService";

        private static readonly Guid UniqueAgentGuid = new Guid("{60389B31-53DB-420D-B5DD-976DA5A31D12}");
        /// <summary>
        /// Passed to the UnifiedAgentConfig constructor and again through its UserProcessMutexGuid
        /// property, so both places carry the same value.
        /// </summary>
        private static readonly Guid UserProcessMutexGuid = new Guid("{4A6CF091-00CD-4855-9E22-5D95DB5BA80C}");
        private static Agent agent = null;
        private static CancellationTokenSource agentToken = null;
        private static Task agentTask = null;

        public static void StartSubAgent()
        {
            // Each entry here is 20 bytes long and is handed to the config unchanged as
            // ValidCertificateHashes.
            byte[][] validCertificateHashes = new byte[][]
            {
                //Torritix.DCF.UA.Bradbury.GUI.API                
                new byte[] { 0x82, 0xEE, 0xC7, 0x92, 0x29, 0xAF, 0x6D, 0x23, 0xE8, 0xA8, 0xF0, 0x45, 0x07, 0xE1, 0xE9, 0x28, 0xE5, 0xD6, 0x81, 0x5E },
                //Torritix.DCF.UA.Bradbury.CLI
                new byte[] { 0x26, 0x08, 0x26, 0xC5, 0xAB, 0xD4, 0x20, 0xEF, 0xC3, 0x7B, 0xE1, 0x09, 0xFF, 0xE3, 0x69, 0x45, 0x67, 0x06, 0x0C, 0x54 },
                //Torritix.DCF.UA.Bradbury.CoBrandedInstaller
                new byte[] { 0xF9, 0xE6, 0x84, 0x79, 0x54, 0xB7, 0x29, 0x0C, 0x30, 0xB1, 0x61, 0xA1, 0xB1, 0xDE, 0x14, 0x67, 0xC3, 0x24, 0x63, 0x38 },
                new byte[] { 0x36, 0xD5, 0x08, 0xD9, 0xEA, 0x0B, 0xA9, 0x20, 0xF1, 0x2F, 0xC3, 0x4D, 0x8B, 0x42, 0x21, 0x82, 0xCC, 0x15, 0xEE, 0x49 },
                // Torritix.Bradbury.SubAgentStarter
                new byte[] { 0x99, 0x93, 0x3F, 0x48, 0x6C, 0x93, 0xFA, 0x39, 0xEA, 0x1F, 0x6B, 0x9D, 0x0D, 0x5C, 0x95, 0xA8, 0xC5, 0x05, 0x11, 0xE9 }
            };

            // The executing assembly's file location supplies ProductVersion below, so the
            // reported version follows this DLL's file version.
            Assembly asm = Assembly.GetExecutingAssembly();
            UnifiedAgentConfig agentConfig = new UnifiedAgentConfig(UniqueAgentGuid, UserProcessMutexGuid)
            {
                ProductName = ProductName,
                ProductVersion = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion,  // Sets to the same version as this assembly
                ServiceName = ServiceName,          // NOTE: This must be the same value used in BradburyAPISubAgentService::InstallationConfiguration
                PluginWildcards = new string[] { "Torritix.DCF.UA.Bradbury.*.dll", "Torritix.*.dll" },
                ValidCertificateHashes = validCertificateHashes,
                UserProcessMutexGuid = UserProcessMutexGuid,
                AllowUnelevatedExecution = false,
                MultiSessionAgent = false,
                PluginsToPublish = new List<Guid>() { new Guid("{CCF985CD-2AAA-4048-94D9-BA515206DD0F}") },   // This GUID references the AuthenticatedDiscoveryContext plugin
                // The value to use as the log file prefix name
                LogPrefixName = ServiceName
            };

            // Instantiate the Agent and start it.
            using (agent = new Agent(agentConfig))
            {
                // StartSubAgent returns only when RunAndBlock does; the using block then disposes
                // the agent, while the static field still references it.
                agent.RunAndBlock();
            }
        }

        public static bool StoptSubAgent()
        {
            // Yields false if StartSubAgent has not yet assigned the agent or if its thread is no
            // longer alive.
            if (agent != null && agent.IsThreadAlive)
            {
                agent.StopAgent();
                return true;
            }
            return false;
        }
    }
}
