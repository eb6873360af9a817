/*
 * XML-mapped model whose Display element is read as a plain string, with a systemID attribute.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class Model
    {
        [XmlElement("Display")]
        public string ModelDisplayName;

        [XmlAttribute("systemID")]
        public string SystemID = string.Empty;
    }
}
