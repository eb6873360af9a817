using System;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// The service shell's module container, served over WCF: clients register modules (signed assemblies of
    /// services) and request the endpoints of registered ones.
    /// </summary>
    [ServiceContract(Namespace = "http://torritix.com/obviria/serviceshell")]
    public interface IModuleContainer
    {
        /// <summary>
        /// Loads the module (when it is not loaded yet) and adds a reference to it.
        /// Returns null when the file is not a validly signed module or does not load within maxRegTime seconds.
        /// </summary>
        [OperationContract]
        ServiceFactoryDescriptor Register(string assemblyPathName, bool autoUnregister, int maxRegTime);

        /// <summary>
        /// Endpoints of the registered module with that GUID, or null.
        /// </summary>
        [OperationContract(Name = "RequestByGuid")]
        ServiceFactoryDescriptor Request(Guid moduleGuid);

        /// <summary>
        /// Endpoints of the registered module with that name, or null.
        /// </summary>
        [OperationContract(Name = "RequestByName")]
        ServiceFactoryDescriptor Request(string moduleName);

        /// <summary>
        /// Drops the reference that Register returned the token for; the module unloads with its last reference.
        /// </summary>
        [OperationContract]
        bool Unregister(Guid token);
    }

    /// <summary>
    /// Management of the modules inside the shell's process.
    /// </summary>
    public interface IModuleManager
    {
        ServiceFactoryDescriptor Register(string assemblyPathName, bool autoUnregister, int maxRegTime);

        bool Unregister(Guid token);
    }
}
