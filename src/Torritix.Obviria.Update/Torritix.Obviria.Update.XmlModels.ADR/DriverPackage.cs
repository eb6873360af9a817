/*
 * Maps one DriverPackage element of a driver catalog and the elements nested in it: file details
 * and hashes, supported operating systems, and supported brands and models.
 * DriverLibraryCatalogManifestExtension matches a machine against SupportedSystems through each
 * Model's systemID. It matches against SupportedOperatingSystems through each PackageOS's
 * architecture, version, vendor and code. List fields start as empty lists, so a missing child
 * element leaves an empty list. SupportedOperatingSystems and SupportedSystems themselves stay
 * null when absent.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.IO;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    [XmlRoot("DriverPackage")]
    public class DriverPackage
    {
        [XmlAttribute("format")]
        public string FileFormat;

        [XmlAttribute("hashMD5")]
        public string Md5HashValue;

        /// <summary>
        /// Read as a 64-bit integer, so a non-numeric size attribute makes deserialization fail.
        /// </summary>
        [XmlAttribute("size")]
        public Int64 Size;

        [XmlAttribute("vendorVersion")]
        public string VendorVersion;

        [XmlAttribute("torritixVersion")]
        public string TorritixVersion;

        [XmlAttribute("path")]
        public string Path;

        [XmlAttribute("releaseID")]
        public string ReleaseID;

        /// <summary>
        /// Only packages whose type equals WIN, ignoring case, are considered when matching by
        /// model.
        /// </summary>
        [XmlAttribute("type")]
        public string DriverPackageType;

        /// <summary>
        /// When the attribute is absent, defaults to today's date as text: full month name,
        /// two-digit day and four-digit year, in the current culture.
        /// </summary>
        [XmlAttribute("dateTime")]
        public string ReleaseDate = DateTime.Now.ToString("MMMM dd, yyyy");

        [XmlElement("Name")]
        public DisplayString DriverCabFileName;

        [XmlElement("Description")]
        public DisplayString DriverCabDescription;

        [XmlElement("SupportedOperatingSystems")]
        public SupportedOSs SupportedOperatingSystems;

        [XmlElement("SupportedSystems")]
        public SupportedSystems SupportedSystems;

        [XmlElement("ImportantInfo")]
        public ImportantInfo URLInfo;

        [XmlElement("Cryptography")]
        public DriverPackageCryptography Cryptography;

        /// <summary>
        /// Local file location, never read from or written to XML.
        /// </summary>
        [XmlIgnore]
        public string FilePath = string.Empty;
    }

    public class SupportedOSs
    {
        [XmlElement("OperatingSystem")]
        public List<PackageOS> OSs = new List<PackageOS>();
    }

    public class PackageOS
    {
        [XmlAttribute("majorVersion")]
        public string MajorVersion;

        [XmlAttribute("minorVersion")]
        public string MinorVersion;

        [XmlAttribute("spMajorVersion")]
        public string SpMajorVersion;

        [XmlAttribute("spMinorVersion")]
        public string SpMinorVersion;

        /// <summary>
        /// An empty or missing value is read as x86 when matching, and "any" matches every
        /// architecture.
        /// </summary>
        [XmlAttribute("osArch")]
        public string OsArchitecture;

        [XmlElement("Display")]
        public string OsDisplayName;

        [XmlAttribute("osCode")]
        public string Code = string.Empty;

        [XmlAttribute("osVendor")]
        public string Vendor = string.Empty;

        /// <summary>
        /// Gives "any" when MajorVersion is empty, otherwise "major.minor", so "6" and "1" give
        /// "6.1". Matching compares only its major and minor parts.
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

    public class SupportedSystems
    {
        [XmlElement("Brand")]
        public List<Brand> Brands = new List<Brand>();
    }

    public class Brand
    {
        [XmlAttribute("key")]
        public string Key = string.Empty;

        [XmlAttribute("prefix")]
        public string Prefix = string.Empty;

        [XmlElement("Display")]
        public string BrandDisplayName;

        [XmlElement("Model")]
        public List<Model> Models = new List<Model>();
    }

    public class Model
    {
        /// <summary>
        /// Matched against a query system ID ignoring case and any count of leading zeros.
        /// </summary>
        [XmlAttribute("systemID")]
        public string SystemID = string.Empty;

        [XmlElement("Display")]
        public string ModelDisplayName;
    }

    public class ImportantInfo
    {
        [XmlAttribute("URL")]
        public string Url = string.Empty;

        /// <summary>
        /// Lets the info be used directly wherever its URL text is wanted.
        /// </summary>
        public override string ToString()
        {
            return Url;
        }
    }

    public class DriverPackageCryptography
    {
        /// <summary>
        /// Gets or sets list of hash algorithms (e.g. SHA1, SHA256, MD5)
        /// </summary>
        [XmlElement("Hash")]
        public List<DriverPackageHash> Hashes = new List<DriverPackageHash>();
    }

    public class DriverPackageHash
    {
        /// <summary>
        /// Gets or sets hash value - attribute
        /// </summary>
        [XmlText]
        public string Hash = string.Empty;

        /// <summary>
        /// Gets or sets algorithm used to hash the cab - attribute
        /// </summary>
        [XmlAttribute("algorithm")]
        public string Algorithm = string.Empty;
    }
}
