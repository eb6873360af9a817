/*
 * XML root Release describing one driver release through string attributes and a list of Package
 * entries with source and destination paths.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    [XmlRoot("Release")]
    public class ReleaseDriverInfo
    {
        [XmlAttribute("ReleaseID")]
        public string ReleaseID = string.Empty;

        [XmlAttribute("ReleaseType")]
        public string ReleaseType = string.Empty;

        [XmlAttribute("Category")]
        public string Category = string.Empty;

        [XmlAttribute("DeviceDescription")]
        public string DeviceDescription = string.Empty;

        [XmlAttribute("TorritixVersion")]
        public string TorritixVersion = string.Empty;

        [XmlAttribute("VendorVersion")]
        public string VendorVersion = string.Empty;

        [XmlElement("Package")]
        public List<PackageInfo> Packages = new List<PackageInfo>();
        
        /// <summary>
        /// Not serialized, so it is set in code and kept only in memory.
        /// </summary>
        [XmlIgnore]
        public string DriverFilePath = string.Empty;
    }
}
