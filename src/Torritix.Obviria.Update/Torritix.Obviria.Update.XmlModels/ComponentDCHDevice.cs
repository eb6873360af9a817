using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Device entry for a DCH driver; its name comes from the inherited Display element.
    /// DchPnpDeviceInfo has no initializer, so it stays null until set and is never read from or
    /// written to XML. Each Generic element becomes one string.
    /// </summary>
    public class ComponentDCHDevice : DisplayString
    {
        [XmlAttribute("componentID")]
        public string ComponentID = string.Empty;
        [XmlAttribute("guid")]
        public string Guid = string.Empty;
        [XmlAttribute("componentType")]
        public string ComponentType = string.Empty;
        [XmlAttribute("version")]
        public string  Version = string.Empty;
        [XmlAttribute("id")]
        public string Id = string.Empty;
        [XmlAttribute("infType")]
        public string InfType = string.Empty;

        /// <summary>
        /// Contains the DCH Compatible Device ID list collected from the INF
        /// </summary>
        [XmlIgnore]
        public List<DchPnpDeviceInfo> DchPnpDeviceInfo { get; set; }

        /// <summary>
        /// Contains the Device dependency list
        /// </summary>
        [XmlElement("Dependency")]
        public List<ComponentDependency> Dependencies = new List<ComponentDependency>();
        /// <summary>
        /// Contains the PCI Compatible Device ID list
        /// </summary>
        [XmlElement("PCIInfo")]
        public List<ComponentDevicePciInfo> PCI = new List<ComponentDevicePciInfo>();

        /// <summary>
        /// Contains the Device generic ID list
        /// </summary>
        [XmlElement("Generic")]
        public List<string> Generic = new List<string>();
    }
}
