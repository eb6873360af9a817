/*
 * XML-serializable list gathering each OperatingSystem element, initialised empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentSupportedOSs
    {
        [XmlElement("OperatingSystem")]
        public List<ComponentOS> OSs = new List<ComponentOS>();
    }
}
