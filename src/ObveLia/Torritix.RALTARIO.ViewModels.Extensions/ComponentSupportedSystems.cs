/*
 * XML-mapped set of Brand elements plus a display attribute. ToString joins each brand's own
 * ToString with commas, or gives an empty string when there are no brands.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentSupportedSystems
    {
        /// <summary>
        /// Unused in this version.
        /// </summary>
        [XmlAttribute("display")]
        public string Display = string.Empty;

        [XmlElement("Brand")]
        public List<ComponentBrand> Brands = new List<ComponentBrand>();

        public override string ToString()
        {
            return string.Join(", ", Brands);
        }
    }
}
