using System;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// Calls a contract T of a service module (through the module's ServiceFactory), trying again a number of times
    /// when the call fails; the last failure is thrown.
    /// </summary>
    public class ServiceHandler<T>
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceHandler<T>));
        private static readonly TimeSpan _RetryDelay = TimeSpan.FromSeconds(1);
        private readonly ServiceFactory _factory;

        public ServiceHandler(ServiceFactory factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>Runs the command against a channel of T; tries up to <paramref name="attempts"/> times.</summary>
        public void ExecuteCommand(Action<T> command, int attempts)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (_factory.Create<T>(out T channel))
                    {
                        command(channel);
                    }
                    return;
                }
                catch (Exception ex) when (attempt < attempts)
                {
                    _Logger.Warn(string.Format("Call to {0} failed (attempt {1} of {2}): {3}", typeof(T).Name, attempt, attempts, ex.Message));
                    Thread.Sleep(_RetryDelay);
                }
            }
        }
    }
}
