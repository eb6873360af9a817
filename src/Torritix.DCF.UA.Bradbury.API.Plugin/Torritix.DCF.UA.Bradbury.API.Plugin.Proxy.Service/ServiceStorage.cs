/*
 * Points registry-backed configuration storage at the service's key under
 * HKLM\SYSTEM\CurrentControlSet\Services. Each property builds a new local or remote storage
 * object for that path on every access.
 */
using Torritix.Obviria.Configuration.RemoteStorage;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.Service
{
    public static class ServiceStorage
    {
        private static readonly string REGISTRY_STORAGE_SERVICE_LOCATION = $@"HKLM\SYSTEM\CurrentControlSet\Services\{Asimov.ServiceShell.Core.Constants.Service.Name}";

        public static RegistryStorage ServiceRegistryStorage { get { return new RegistryStorage(REGISTRY_STORAGE_SERVICE_LOCATION); } }

        public static RemoteRegistryStorage RemoteServiceRegistryStorage { get { return new RemoteRegistryStorage(REGISTRY_STORAGE_SERVICE_LOCATION); } }
    }
}
