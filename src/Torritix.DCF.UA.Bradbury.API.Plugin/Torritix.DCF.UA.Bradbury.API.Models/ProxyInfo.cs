/*
 * Pairs a proxy address, given as a Uri, with an optional credential object.
 */
using System;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    public class ProxyInfo
    {
        public ProxyCredential Credential { get; set; }

        public Uri Address { get; set; }
    }
}
