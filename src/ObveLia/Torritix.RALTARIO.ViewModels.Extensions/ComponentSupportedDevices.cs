/*
 * XML-serializable list gathering every Device element, initialised empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentSupportedDevices
    {
        [XmlElement("Device")]
        public List<ComponentDevice> Devices = new List<ComponentDevice>();
    }
}
