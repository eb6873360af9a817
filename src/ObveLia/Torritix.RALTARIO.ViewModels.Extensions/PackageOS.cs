/*
 * XML-mapped operating system entry with version, service pack, code, vendor and architecture
 * attributes. Its Display element is read as a plain string, not a CDataString.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class PackageOS
    {
        [XmlAttribute("majorVersion")] public string MajorVersion;
        [XmlAttribute("minorVersion")] public string MinorVersion;
        [XmlAttribute("spMajorVersion")] public string SpMajorVersion;
        [XmlAttribute("spMinorVersion")] public string SpMinorVersion;

        [XmlAttribute("osCode")]
        public string Code = string.Empty;

        [XmlAttribute("osVendor")]
        public string Vendor = string.Empty;

        [XmlAttribute("osArch")]
        public string OsArchitecture;

        [XmlElement("Display")] 
        public string OsDisplayName;

        /// <summary>
        /// Want specific version or 'any'... defaults to any, can't be empty.
        /// </summary>
        [XmlIgnore]
        public string Version
        {
            get
            {
                // Without majorVersion the result is "any"; with majorVersion 6 and minorVersion 1
                // it is "6.1".
                return string.IsNullOrEmpty(MajorVersion)
                           ? "any"
                           : string.Format("{0}.{1}", MajorVersion, MinorVersion);
            }
        }
    }
}
