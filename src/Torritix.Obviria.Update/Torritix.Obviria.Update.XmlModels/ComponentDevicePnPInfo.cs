/*
 * ComponentDevicePnPInfo reads the product, PnP and ACPI IDs as CDATA elements, each starting
 * empty. DchPnpDeviceInfo holds the same three IDs as plain strings that never go to or come from
 * XML.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    public class ComponentDevicePnPInfo
    {
        [XmlElement("PnPProductID")]
        public CDataString PnPProductID = new CDataString();
        [XmlElement("PNPID")]
        public CDataString PNPID = new CDataString();
        [XmlElement("ACPIID")]
        public CDataString ACPIID = new CDataString();    
    }

    public class DchPnpDeviceInfo
    {
        [XmlIgnore]
        public string DCHPNPProductID = string.Empty;
        [XmlIgnore]
        public string DCHPNPID = string.Empty;
        [XmlIgnore]
        public string DCHACPIID = string.Empty;
         
    }
}
