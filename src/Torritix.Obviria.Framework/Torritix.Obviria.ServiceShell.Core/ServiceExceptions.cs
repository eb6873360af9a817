using System;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>The update service is not installed on the system.</summary>
    [Serializable]
    public class ServiceNotInstalledException : InvalidOperationException
    {
        public ServiceNotInstalledException()
            : this(Constants.Service.Name)
        {
        }

        public ServiceNotInstalledException(string serviceName)
            : base(string.Format("The service '{0}' is not installed", serviceName))
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }
    }

    /// <summary>The update service is installed but disabled.</summary>
    [Serializable]
    public class ServiceDisabledException : InvalidOperationException
    {
        public ServiceDisabledException()
            : this(Constants.Service.Name)
        {
        }

        public ServiceDisabledException(string serviceName)
            : base(string.Format("The service '{0}' is disabled", serviceName))
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }
    }
}
