/*
 * PCI identity of a device: device, vendor, subdevice and subvendor IDs, kept as string attributes
 * and left empty when the XML omits them.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentDevicePciInfo
    {
        [XmlAttribute("deviceID")]
        public string DeviceID = string.Empty;

        [XmlAttribute("vendorID")]
        public string VendorID = string.Empty;

        [XmlAttribute("subDeviceID")]
        public string SubDeviceID = string.Empty;

        [XmlAttribute("subVendorID")]
        public string SubVendorID = string.Empty;
    }

}
