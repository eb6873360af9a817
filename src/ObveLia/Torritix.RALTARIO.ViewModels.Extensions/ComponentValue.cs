/*
 * Display string with a value attribute; ToString shows the value first and the display text in
 * parentheses.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentValue : DisplayString
    {
        [XmlAttribute("value")]
        public string Value = string.Empty;

        public override string ToString()
        {
            return string.Format("{0} ({1})", Value, Display.Value);
        }
    }
}
