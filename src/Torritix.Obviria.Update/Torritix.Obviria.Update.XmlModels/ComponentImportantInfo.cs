/*
 * Wraps a URL attribute; ToString returns it, so the object formats as its URL.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    public class ComponentImportantInfo
    {
        [XmlAttribute("URL")]
        public string Url = string.Empty;

        public override string ToString()
        {
            return Url;
        }
    }
}
