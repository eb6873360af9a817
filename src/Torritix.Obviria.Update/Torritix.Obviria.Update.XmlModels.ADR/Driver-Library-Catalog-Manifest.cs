/*
 * XML serialization model for a driver pack manifest. The root attributes describe the pack, and
 * each DriverPackage element becomes one entry in DriverPackages.
 */
namespace Torritix.Obviria.Update.XmlModels.ADR
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("DriverPackManifest")]
    public class DriverLibraryCatalogManifest : XmlSerialized
    {
        [XmlAttribute("baseLocation")]
        public String BaseLocation;
        [XmlAttribute("releaseID")]
        public String ReleaseID;
        [XmlAttribute("version")]
        public String Version;
        [XmlAttribute("application")]
        public String Application;
        [XmlAttribute("schemaVersion")]
        public String SchemaVersion;
        /// <summary>
        /// Starts as the local time at construction. Deserialization replaces it only when the
        /// dateTime attribute is present.
        /// </summary>
        [XmlAttribute("dateTime")]
        public DateTime Timestamp = DateTime.Now;
        [XmlElement("DriverPackage")]
        public List<DriverPackage> DriverPackages = new List<DriverPackage>();
        /// <summary>
        /// Excluded from XML; it stays an empty string until a caller sets it.
        /// </summary>
        [XmlIgnore]
        public String FilePath = String.Empty;
    }
}
