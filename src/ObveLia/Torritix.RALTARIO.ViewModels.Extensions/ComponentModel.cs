/*
 * Display string with a systemID attribute; ToString shows the display text followed by the ID in
 * parentheses.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentModel : DisplayString
    {
        [XmlAttribute("systemID")]
        public string SystemID = string.Empty;

        public override string ToString()
        {
            return string.Format("{0} ({1})", Display.Value, SystemID);
        }
    }
}
