/*
 * Device entry with DisplayString content, plus componentID and embedded attributes and lists
 * filled from repeated Dependency and PCIInfo child elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentDevice : DisplayString
    {
        [XmlAttribute("componentID")]
        public string ComponentID = string.Empty;

        [XmlAttribute("embedded")]
        public string Embedded = string.Empty;

        [XmlElement("Dependency")]
        public List<ComponentDependency> Dependencies = new();

        [XmlElement("PCIInfo")]
        public List<ComponentDevicePciInfo> PCI = new();
    }
}
