using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A proxy server a client asks the service to use for its downloads.
    /// </summary>
    [DataContract(Name = "ProxyInfo")]
    [Serializable]
    public class ProxyInfo
    {
        [DataMember(Name = "Address")]
        public Uri Address { get; set; }

        [DataMember(Name = "Credential")]
        public ProxyCredential Credential { get; set; }

        /// <summary>Set during a download when the proxy is unreachable and a direct connection is used instead.</summary>
        public bool ProxyFallbackToDirectConnection { get; set; }
    }

    /// <summary>
    /// Credentials of a proxy; the password travels protected (RemoteSafeguard) in <see cref="EncryptedCredential"/>.
    /// </summary>
    [DataContract(Name = "ProxyCredential")]
    [Serializable]
    public class ProxyCredential
    {
        [DataMember(Name = "Domain")]
        public string Domain { get; set; }

        [DataMember(Name = "UserName")]
        public string UserName { get; set; }

        [DataMember(Name = "EncryptedCredential")]
        public string EncryptedCredential { get; set; }
    }
}
