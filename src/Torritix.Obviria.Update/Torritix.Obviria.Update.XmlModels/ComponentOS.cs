/*
 * Describes an OperatingSystem element: display text, vendor, code, major and minor version,
 * service pack parts, CPU architecture and build number.
 */
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    public class ComponentOS : DisplayString
    {
        [XmlAttribute("osCode")]
        public string Code = string.Empty;

        [XmlAttribute("osVendor")]
        public string Vendor = string.Empty;

        [XmlAttribute("majorVersion")]
        public string MajorVersion;

        [XmlAttribute("minorVersion")]
        public string MinorVersion;

        [XmlAttribute("spMajorVersion")]
        public string SvcPkMajorVersion;

        [XmlAttribute("spMinorVersion")]
        public string SvcPkMinorVersion;

        [XmlAttribute("osArch")]
        public string CpuArchitecture;

        [XmlAttribute("buildNumber")]
        public string BuildNumber;

        /// <summary>
        /// Gives "any" when MajorVersion is empty, otherwise "major.minor"; "10" and "0" give
        /// "10.0", and an empty minor gives "10.".
        /// </summary>
        [XmlIgnore]
        public string Version
        {
            get
            {
                if (string.IsNullOrEmpty(MajorVersion))
                {
                    return "any";
                }
                else
                {
                    return string.Format("{0}.{1}", MajorVersion, MinorVersion);
                }
            }
        }
    }
}
