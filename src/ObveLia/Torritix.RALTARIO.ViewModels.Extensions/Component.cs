/*
 * Abstract base for component metadata stored as XML attributes: version, MD5 hash, manifest path,
 * release ID, schema version, size and timestamps. Instances sort by ReleaseID using the
 * culture-sensitive string.Compare.
 */
using System;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public abstract class Component : IComparable
    {
        [XmlAttribute("torritixVersion")]
        public string TorritixVersion;

        [XmlAttribute("hashMD5")]
        public string Md5HashValue;

        [XmlAttribute("path")]
        public string ManifestPath;

        [XmlAttribute("releaseID")]
        public string ReleaseID;

        [XmlAttribute("schemaVersion")]
        public string SchemaVersion;

        [XmlAttribute("size")]
        public long Size;

        [XmlAttribute("vendorVersion")]
        public string VendorVersion;

        int IComparable.CompareTo(object obj)
        {
            // A null argument ranks after this instance (result 1), unless ReleaseID is also null,
            // in which case they compare equal (result 0).
            if (obj == null)
                return string.Compare(ReleaseID, null);

            var otherComponent = obj as Component;
            return string.Compare(ReleaseID, otherComponent.ReleaseID);
        }

        /// <summary>
        /// Timestamp defaults to the creation time in round-trip "o" format. ReleaseDate defaults
        /// to full month name, two-digit day and four-digit year.
        /// </summary>
        [XmlAttribute("dateTime")]
        public string Timestamp = System.DateTime.Now.ToString("o");

        [XmlAttribute("releaseDate")]
        public string ReleaseDate = System.DateTime.Now.ToString("MMMM dd, yyyy");

        [XmlIgnore]
        public string FilePath = string.Empty;
    }
}
