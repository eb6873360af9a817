/*
 * A Model element with display text and a systemID. ToString gives the display text, then the ID
 * in parentheses, e.g. "X 100 (0A5C)".
 */
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    public class ComponentModel : DisplayString
    {
        /// <summary>
        /// Gets or sets systems ids
        /// </summary>
        [XmlAttribute("systemID")]
        public string SystemID = string.Empty;

        public override string ToString()
        {
            return string.Format("{0} ({1})", Display.Value, SystemID);
        }
    }
}
