namespace Torritix.Obviria.Update.XmlModels
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    /// <summary>
    /// Element to represent component value.
    /// </summary>
    public class ComponentValue : DisplayString
    {
        [XmlAttribute("value")]
        public string Value = string.Empty;

        /// <summary>
        /// Gives "Value (display)". For example, Value "0" with display text "Unknown" gives "0
        /// (Unknown)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Value, Display.Value);
        }
    }

    /// <summary>
    /// Element to represent component cryptographic hash information.
    /// </summary>
    public class ComponentHash
    {
        [XmlAttribute("algorithm")]
        public string Algorithm = string.Empty;
        /// <summary>
        /// The hash is the element's inner text, and the algorithm attribute names how it was
        /// computed.
        /// </summary>
        [XmlText]
        public string Hash      = string.Empty;
    }

    /// <summary>
    /// Element to capture devices supported by update component.
    /// </summary>
    public class ComponentSupportedDevices
    {
        /// <summary>
        /// Device elements sit directly inside this element with no wrapper. The list starts empty,
        /// so it is never null when no Device is present.
        /// </summary>
        [XmlElement("Device")]
        public List<ComponentDevice> Devices = new List<ComponentDevice>();
    }

    /// <summary>
    /// Same shape as ComponentSupportedDevices, but items deserialize as ComponentDCHDevice.
    /// </summary>
    public class ComponentSupportedDCHDevices
    {
        [XmlElement("Device")]
        public List<ComponentDCHDevice> Devices = new List<ComponentDCHDevice>();
    }

    /// <summary>
    /// Element to represent devices supported by update component.
    /// </summary>
    public class ComponentDevice : DisplayString
    {
        [XmlAttribute("componentID")]
        public string                     ComponentID  = string.Empty;
        [XmlElement("Dependency")]
        public List<ComponentDependency>  Dependencies = new List<ComponentDependency>();
        /// <summary>
        /// Repeated PCIInfo and PnPInfo elements are read inline. Each list starts empty rather
        /// than null.
        /// </summary>
        [XmlElement("PCIInfo")]
        public List<ComponentDevicePciInfo>   PCI        = new List<ComponentDevicePciInfo>();
        [XmlElement("PnPInfo")]
        public List<ComponentDevicePnPInfo> PnP = new List<ComponentDevicePnPInfo>();
    }
}
