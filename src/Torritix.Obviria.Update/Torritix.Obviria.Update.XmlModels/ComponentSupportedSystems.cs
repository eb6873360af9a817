using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    public class ComponentSupportedSystems
    {
        /// <summary>
        /// Gets or sets supported systems "Show Only for System ID" type
        /// </summary>
        [XmlAttribute("display")]
        public string Display = string.Empty;

        /// <summary>
        /// Gets or sets list of supported systems brands
        /// </summary>
        [XmlElement("Brand")]
        public List<ComponentBrand> Brands = new List<ComponentBrand>();

        /// <summary>
        /// Joins each brand's display text. For example, brands "A" and "B" give "A, B", and no
        /// brands give an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Join(", ", Brands);
        }
    }
}
