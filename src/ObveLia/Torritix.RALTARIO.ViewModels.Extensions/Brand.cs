/*
 * Brand read from XML: the key and prefix come from attributes, the name from a Display child, and
 * each Model child becomes one list entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class Brand
    {
        [XmlAttribute("key")]
        public string Key = string.Empty;

        [XmlAttribute("prefix")]
        public string Prefix = string.Empty;

        [XmlElement("Display")]
        public string BrandDisplayName;

        [XmlElement("Model")]
        public List<Model> Models = new();
    }
}
