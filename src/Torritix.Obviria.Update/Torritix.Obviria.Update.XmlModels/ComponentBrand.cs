/*
 * A brand element with display text, key and prefix attributes, and the models listed under it as
 * Model elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    public class ComponentBrand : DisplayString
    {
        [XmlAttribute("key")]
        public string Key = string.Empty;
       
        [XmlAttribute("prefix")]
        public string Prefix = string.Empty;

        [XmlElement("Model")]
        public List<ComponentModel> Models = new List<ComponentModel>();
    }
}
