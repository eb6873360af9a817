/*
 * XML root Package with destination and source path attributes, both empty when absent.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    [XmlRoot("Package")]
    public class PackageInfo
    {
        [XmlAttribute("DestPath")]
        public string DestinationPath = string.Empty;

        [XmlAttribute("SourcePath")]
        public string SourcePath = string.Empty;
    }
}
