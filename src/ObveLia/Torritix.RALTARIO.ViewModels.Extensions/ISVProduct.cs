/*
 * Display string describing a product with productID, allVersions and version attributes; ToString
 * returns only the display text and leaves the attributes out.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ISVProduct : DisplayString
    {
        [XmlAttribute("productID")]
        public string ProductID = string.Empty;

        [XmlAttribute("allVersions")]
        public string AllVersions = string.Empty;

        [XmlAttribute("version")]
        public string Version = string.Empty;

        public override string ToString()
        {
            return string.Format("{0}", Display.Value);
        }
    }
}
