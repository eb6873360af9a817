using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.Configuration.RemoteStorage
{
    /// <summary>
    /// The registry storage as a client process reaches it: the same keys as the service's <see cref="RegistryStorage"/>.
    /// </summary>
    public class RemoteRegistryStorage : RegistryStorage
    {
        /// <summary>
        /// Creates the storage over a root key.
        /// </summary>
        public RemoteRegistryStorage(string rootPath) : base(rootPath)
        {
        }
    }
}
