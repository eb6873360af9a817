/*
 * XML-serializable list: each OperatingSystem element becomes one PackageOS entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class SupportedOSs
    {
        [XmlElement("OperatingSystem")]
        public List<PackageOS> OSs = new List<PackageOS>();
    }
}
