/*
 * Holds ISV certification data taken from an ISV child element.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class Certification
    {
        [XmlElement("ISV")]
        public Data ISVInfo;
    }
}
