/*
 * Holds a domain, user name and credential string as three independent settable values.
 */
namespace Torritix.DCF.UA.Bradbury.API.Models
{
    public class ProxyCredential
    {
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Credential { get; set; }
    }
}
