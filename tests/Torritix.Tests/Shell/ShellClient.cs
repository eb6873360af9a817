using System;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Tests.Shell
{
    /// <summary>
    /// A client application of a <see cref="TestShell"/>, in an AppDomain of its own: its settings point UpdateClient at
    /// the shell's port and folder.
    /// </summary>
    public abstract class ShellClient : MarshalByRefObject
    {
        public void Configure(int port, string installPath)
        {
            ConfigManager.Configure(typeof(CommonCfg), new CacheProvider(new MemoryStorage()));
            ConfigManager.Configure(typeof(ServiceCfg), new CacheProvider(new MemoryStorage()));
            CommonCfg.NetTcpPort = port;
            ServiceCfg.InstallPath = installPath;
        }

        /// <summary>The name of the exception the call ended with (the task's inner one), or "none".</summary>
        public static string Outcome(Action action)
        {
            try
            {
                action();
                return "none";
            }
            catch (AggregateException ex)
            {
                return ex.InnerException.GetType().Name;
            }
            catch (Exception ex)
            {
                return ex.GetType().Name;
            }
        }
    }
}
