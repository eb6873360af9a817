/*
 * XML-serializable list: each Brand element becomes one Brand entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class SupportedSystems
    {
        [XmlElement("Brand")]
        public List<Brand> Brands = new List<Brand>();
    }
}
