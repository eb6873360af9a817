/*
 * Base XML model shared by inventory and software components. The serializer fills these fields
 * from the attributes of a manifest element, and components sort by release ID.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using System;
    using System.Xml.Serialization;

    public abstract class Component : IComparable
    {
        [XmlAttribute("baseBuildNumber")]
        public string BaseBuildNumber;
        [XmlAttribute("torritixVersion")]
        public string              TorritixVersion;
        [XmlAttribute("hashMD5")]
        public string              Md5HashValue;
        [XmlAttribute("path")]
        public string              ManifestPath;
        [XmlAttribute("releaseID")]
        public string              ReleaseID;
        [XmlAttribute("schemaVersion")]
        public string              SchemaVersion;
        [XmlAttribute("size")]
        public long                Size;
        [XmlAttribute("vendorVersion")]
        public string              VendorVersion;
        [XmlIgnore]
        public SupportedDeviceType SupportedDeviceType;
        [XmlAttribute("dateTime")]
        public string              Timestamp                = DateTime.Now.ToString("o");
        [XmlAttribute("releaseDate")]
        public string              ReleaseDate              = DateTime.Now.ToString("MMMM dd, yyyy");
        [XmlIgnore]
        public string              FilePath                 = string.Empty;

        /// <summary>
        /// Implemented explicitly, so it is reached only through IComparable, for example by a
        /// default sort. The comparison of ReleaseID is culture-sensitive.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            // Against null, a non-null ReleaseID sorts after and a null ReleaseID compares equal.
            if (obj == null)
                return string.Compare(ReleaseID, null);

            var otherComponent = obj as Component;
            return string.Compare(ReleaseID, otherComponent.ReleaseID);
        }
    }
}
