/*
 * Maps a driver library XML document whose root is Catalog. Each System element names a model by
 * LOB, model name and system ID and lists OS entries; each OS lists driver releases, and each
 * release lists source and destination package paths. DriverLibraryManifestExtension walks this
 * tree to find a machine's releases and fills each release's DriverFilePath. Like the manifest's
 * FilePath, DriverFilePath is never written to XML. Version, SortOrder and InstallAll are computed
 * from attributes.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    [XmlRoot("Catalog")]
    public class DriverLibraryManifest : XmlSerialized
    {
        [XmlAttribute("ReleaseID")]
        public string ReleaseID;

        [XmlAttribute("Version")]
        public string Version;
       
        [XmlAttribute("Application")]
        public string Application;

        [XmlAttribute("ApplicationVersion")]
        public string ApplicationVersion;

        [XmlAttribute("CreateDate")]
        public DateTime Timestamp = DateTime.Now;

        [XmlElement("System")]
        public List<SystemComponent> SystemComponent = new List<SystemComponent>();

        [XmlIgnore]
        public string FilePath = string.Empty;
    }

    [XmlRoot("System")]
    public class SystemComponent
    {
        [XmlAttribute("LOB")]
        public string LOB = string.Empty;

        [XmlAttribute("Model")]
        public string Model = string.Empty;
      
        [XmlAttribute("SystemID")]
        public string SystemID = string.Empty;

        [XmlElement("OS")]
        public List<SystemOS> OperatingSystems = new List<SystemOS>();
    }

    [XmlRoot("OS")]
    public class SystemOS
    {
        [XmlAttribute("Name")]
        public string Name = string.Empty;

        /// <summary>
        /// Compared case-sensitively with the query architecture when releases are chosen, so its
        /// spelling must match what the query reports.
        /// </summary>
        [XmlAttribute("Arch")]
        public string OsArchitechture = string.Empty;

        [XmlAttribute("MajorVersion")]
        public string MajorVersion = string.Empty;

        [XmlAttribute("MinorVersion")]
        public string MinorVersion = string.Empty;

        [XmlAttribute("Type")]
        public string Type = string.Empty;

        /// <summary>
        /// Gives "any" when MajorVersion is empty, otherwise "major.minor". MajorVersion "10" with
        /// MinorVersion "0" gives "10.0", and an empty minor gives "10.".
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

        [XmlElement("Release")]
        public List<ReleaseDriverInfo> ReleaseDrivers = new List<ReleaseDriverInfo>();
    }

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
        /// Folder found on the content root for this release. It is empty until the path is
        /// resolved and null if no folder was found.
        /// </summary>
        [XmlIgnore]
        public string DriverFilePath = string.Empty;

        /// <summary>
        /// Chipset releases, in any letter case, get 0 and all others get 1, so an ascending sort
        /// puts chipset drivers first.
        /// </summary>
        [XmlIgnore]
        public int SortOrder
        {
            get 
            {
                if (this.Category.ToLower() == "chipset")
                {
                    return 0;
                }

                return 1;
            }
        }

        /// <summary>
        /// True only for the chipset, docks and network categories, compared ignoring case.
        /// </summary>
        [XmlIgnore]
        public bool InstallAll
        {
            get
            {
                var category = this.Category.ToLower();
                if (category == "chipset" || category == "docks" || category == "network")
                {
                    return true;
                }
                
                return false;
            }
        }
    }

    [XmlRoot("Package")]
    public class PackageInfo
    {
        [XmlAttribute("DestPath")]
        public string DestinationPath = string.Empty;

        [XmlAttribute("SrcPath")]
        public string SourcePath = string.Empty;
    }
}
