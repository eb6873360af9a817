/*
 * XML model for an inventory collector entry. It has the shared component attributes plus OS code
 * and collector type, its cryptography, and a nested element with the collector manifest URL and
 * that manifest's own cryptography.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using System.Xml.Serialization;

    public class InventoryComponent : Component
    {
        [XmlElement("Cryptography")]
        public ComponentCryptography  Cryptography;
        [XmlElement("ICManifest")]
        public ICManifestComponent ICManifest;
        [XmlAttribute("osCode")]
        public string OsCode = string.Empty;
        [XmlAttribute("inventoryCollectorType")]
        public string InventoryCollectorType = string.Empty;
    }
    /// <summary>
    /// Element to represent ICManifest for Inventory Collector.
    /// </summary>
    public class ICManifestComponent
    {
        [XmlAttribute("URL")]
        public string ICManifestURL = string.Empty;
        [XmlElement("Cryptography")]
        public ComponentCryptography  ICManifestCryptography;
    }
}
