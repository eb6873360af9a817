/*
 * XML-mapped URL attribute, empty by default, which ToString returns unchanged.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ImportantInfo
    {
        [XmlAttribute("URL")]
        public string Url = string.Empty;

        public override string ToString()
        {
            return Url;
        }
    }
}
