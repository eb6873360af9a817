/*
 * Root XML model of a DUP catalog. It holds base location attributes, a release ID and time, and
 * the inventory components, software components and prerequisites read from repeated child
 * elements.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Element to represent Update Package Manifest.
    /// </summary>
    [XmlRoot("Manifest")]
    public class DupCatalogManifest :  XmlSerialized
    {
        [XmlAttribute("baseLocation")]
        public string              BaseLocation;
        [XmlAttribute("baseLocationAccessProtocols")]
        public string BaseLocationAccessProtocols;
        [XmlAttribute("releaseID")]
        public string              ReleaseID;
        /// <summary>
        /// Unlike Component, the time here is a DateTime, so the serializer parses it; when the
        /// attribute is absent it keeps the load time.
        /// </summary>
        [XmlAttribute("dateTime")]
        public DateTime            Timestamp                = DateTime.Now;
        [XmlElement("InventoryComponent")]
        public List<InventoryComponent> InventoryComponents  = new List<InventoryComponent>();
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> SoftwareComponents    = new List<SoftwareComponent>();
        [XmlElement("Prerequisites")]
        public ManifestPrerequisites    Prerequisites        = new ManifestPrerequisites();

        /// <summary>
        /// FilePath and ISVBaselocation are not read from XML and stay empty until code sets them.
        /// </summary>
        [XmlIgnore]
        public  string             FilePath                 = string.Empty;

        [XmlIgnore] public string ISVBaselocation = string.Empty;
    }
}
