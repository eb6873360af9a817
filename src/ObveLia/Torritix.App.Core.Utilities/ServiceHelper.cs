using System;
using System.Linq;
using System.ServiceProcess;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;

namespace Torritix.App.Core.Utilities
{
    /// <summary>Asks Windows about the update service.</summary>
    public static class ServiceHelper
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceHelper));

        /// <summary>
        /// Whether the service runs. Throws ServiceNotInstalledException when it is not installed and
        /// ServiceDisabledException when it is disabled. Where the service manager can't be asked (not Windows),
        /// the service is taken as not running.
        /// </summary>
        public static bool GetServiceRunningStatus(string serviceName)
        {
            ServiceController[] services;
            try
            {
                services = ServiceController.GetServices();
            }
            catch (Exception ex) when (ex is NotImplementedException || ex is PlatformNotSupportedException || ex is InvalidOperationException)
            {
                _Logger.Debug("The service manager can't be asked: " + ex.Message);
                return false;
            }

            using (ServiceController service = services.FirstOrDefault(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase)))
            {
                if (service == null)
                {
                    throw new ServiceNotInstalledException(serviceName);
                }
                if (service.StartType == ServiceStartMode.Disabled)
                {
                    throw new ServiceDisabledException(serviceName);
                }
                return service.Status == ServiceControllerStatus.Running;
            }
        }
    }
}
