using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// What a client needs to reach a loaded module: the token of its registration and the address of each of its
    /// service contracts (by the contract's full name).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://torritix.com/obviria/serviceshell")]
    public class ServiceFactoryDescriptor
    {
        [DataMember]
        public Guid Token { get; set; }

        [DataMember]
        public Dictionary<string, string> TypeToEndpointMap { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// A descriptor with a new token and no endpoints yet.
        /// </summary>
        public static ServiceFactoryDescriptor Create()
        {
            return new ServiceFactoryDescriptor { Token = Guid.NewGuid() };
        }
    }
}
