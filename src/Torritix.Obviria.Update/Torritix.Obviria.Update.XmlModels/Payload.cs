/*
 * XML model of one update package file: its path, size, file type and cryptography element.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using System.Xml.Serialization;
    /// <summary>
    /// Element to represent Update Package file path.
    /// </summary>
    public class Payload
    {
        [XmlAttribute("path")]
        public string Path          = string.Empty;
        [XmlAttribute("size")]
        public long   Size;
        [XmlAttribute("fileType")]
        public string FileType;
        [XmlElement("Cryptography")]
        public ComponentCryptography Cryptography;
    }
}
