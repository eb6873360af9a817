using System;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// Runs a piece of client code against the update service: opens an UpdateClient for the application, runs the
    /// code and closes the client again.
    /// </summary>
    public class InstanceHandler
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InstanceHandler));
        private readonly ApplicationInfo _applicationInfo;

        public InstanceHandler(ApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
        }

        /// <summary>Runs the code with a client of the service; an error is logged and, if asked, thrown on.</summary>
        public void ExecuteClient(Action<UpdateClient> action, bool throwException = true)
        {
            ExecuteClient<UpdateClient>(action, throwException);
        }

        /// <summary>Runs the code with a client of the service; an error is logged and, if asked, thrown on.</summary>
        public void ExecuteClient<TClient>(Action<TClient> action, bool throwException = true) where TClient : UpdateClient
        {
            try
            {
                using (var client = (TClient)Activator.CreateInstance(typeof(TClient), _applicationInfo))
                {
                    action(client);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("The call to the update service failed", ex);
                if (throwException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the code with a client of the service on a worker thread. An error is thrown on to the awaiting code:
        /// as it was raised (wrapped in the AggregateException of a task's Result) when wrapException is true, else
        /// unwrapped to the first inner exception.
        /// </summary>
        public Task ExecuteClientTask(Action<UpdateClient> action, bool wrapException = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var client = new UpdateClient(_applicationInfo))
                    {
                        action(client);
                    }
                }
                catch (AggregateException ex) when (!wrapException && ex.InnerException != null)
                {
                    _Logger.Error("The call to the update service failed", ex);
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.Flatten().InnerException).Throw();
                }
                catch (Exception ex)
                {
                    _Logger.Error("The call to the update service failed", ex);
                    throw;
                }
            });
        }
    }
}
