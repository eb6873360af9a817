using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Holds every Hash element. The list is empty, not null, when none are present.
    /// </summary>
    public class ComponentCryptography
    {
        /// <summary>
        /// Gets or sets list of hash algorithms (e.g. SHA1, SHA256, MD5)
        /// </summary>
        [XmlElement("Hash")]
        public List<ComponentHash> Hashes = new List<ComponentHash>();
    }
}
