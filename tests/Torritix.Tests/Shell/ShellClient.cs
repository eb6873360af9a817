using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;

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

        /// <summary>
        /// Calls IUpdate on a lease of the update module's channel (ServiceFactoryPool, which registers the module when
        /// the shell has not loaded it), as the README's tries call the operations UpdateClient has no method for.
        /// </summary>
        public static T CallService<T>(Func<IUpdate, T> call)
        {
            IUpdate service;
            using (ServiceFactoryPool.Get("Torritix.Obviria.Update").Create(out service))
            {
                return call(service);
            }
        }

        /// <summary>Starts an operation on IUpdate (<see cref="CallService"/>) and follows it to its result through the client.</summary>
        public static T Follow<T>(Torritix.Obviria.UpdateClient.UpdateClient client, Func<IUpdate, Guid> start)
            where T : OperationResult
        {
            return CallService(service =>
            {
                start(service);
                return Wait(client.MonitorCurrentOperationProgressAsync<T>(null, CancellationToken.None));
            });
        }

        public static T Wait<T>(Task<T> task)
        {
            if (!task.Wait(TimeSpan.FromSeconds(120)))
            {
                throw new TimeoutException("The operation did not end");
            }
            return task.Result;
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
