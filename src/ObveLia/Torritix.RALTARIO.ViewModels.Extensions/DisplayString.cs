/*
 * Base for XML types with a Display element, held as a CDataString whose Value ToString returns.
 */
using System.Xml.Serialization;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class DisplayString
    {
        [XmlElement("Display")]
        public CDataString Display = new CDataString();

        public override string ToString()
        {
            return Display.Value;
        }
    }
}
