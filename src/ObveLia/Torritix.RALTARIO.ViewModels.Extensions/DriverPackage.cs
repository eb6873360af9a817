using System;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Maps the DriverPackage root element. XmlIgnore fields such as FilePath are neither read nor
    /// written, and Size stays 0 when its attribute is absent.
    /// </summary>
    [XmlRoot("DriverPackage")]
    public class DriverPackage
    {
        /// <summary>
        /// Type of file (First Class clarifier can handle  .exe, .msi or .dup)
        /// Anything else will will be treated as a binary file attached to the
        /// Release.
        /// </summary>
        [XmlAttribute("format")]
        public string FileFormat;

        /// <summary>
        /// hash of binary file read, when cab does not arrive already extracted
        /// </summary>
        [XmlAttribute("hashMD5")]
        public string Md5HashValue;

        /// <summary>
        /// Expected size of file read, likewise when extracted from cab
        /// </summary>
        [XmlAttribute("size")]
        public long Size;

        /// <summary>
        /// Populated by RALTARIO.
        /// The manufacturer's version of this driver contained in this package. <Version element
        /// </summary>
        [XmlAttribute("vendorVersion")] 
        public string VendorVersion;

        /// <summary>
        /// Populated by RALTARIO.
        /// Version of the driver (<TorritixVersion element)
        /// </summary>
        [XmlAttribute("torritixVersion")] 
        public string TorritixVersion;

        /// <summary>
        /// Populated by RALTARIO.
        /// Location of the push package, dup or Windows Installer file.
        /// </summary>
        [XmlAttribute("path")]
        public string Path;

        /// <summary>
        /// Populated by RALTARIO.
        /// Release identifier of this package.
        /// </summary>
        [XmlAttribute("releaseID")] 
        public string ReleaseID;

        /// <summary>
        /// Replaces XML Attribute type
        /// </summary>
        [XmlAttribute("type")] 
        public string DriverPackageType;

        /// <summary>
        /// Replaces XML element Name
        /// Is the name of the CAB file that was downloaded from the
        /// catalog
        /// </summary>
        [XmlElement("Name")] 
        public DisplayString DriverCabFileName;

        /// <summary>
        /// XML element Name
        /// Description of the driver pack
        /// </summary>
        [XmlElement("Description")] 
        public DisplayString DriverCabDescription;

        /// <summary>
        /// Defaults to the construction time, with the month name from the current culture. A
        /// dateTime attribute in the XML replaces it on load.
        /// </summary>
        [XmlAttribute("dateTime")] 
        public string ReleaseDate = DateTime.Now.ToString("MMMM dd, yyyy");

        /// <summary>
        /// These element fields stay null when the XML lacks the element, so check them before use.
        /// </summary>
        [XmlElement("SupportedOperatingSystems")] 
        public SupportedOSs SupportedOperatingSystems;

        [XmlElement("SupportedSystems")] 
        public SupportedSystems SupportedSystems;

        [XmlElement("ImportantInfo")] 
        public ImportantInfo URLInfo;

        /// <summary>
        /// New Property - The driver pack is not stored in cab,
        /// thus we need to know where it would be opened 
        /// when applying operationsThe path where the driver pack is being stored
        /// </summary>
        [XmlIgnore]
        public string FilePath = string.Empty;
    }
}
