using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    public class ComponentISVCertifications
    {
        /// <summary>
        /// Contains the list of ISV Certifications
        /// </summary>
        [XmlElement("Certification")]
        public List<Certification> ISVCertificationList = new List<Certification>();
    }

    /// <summary>
    /// ISVInfo stays null when the certification has no ISV element.
    /// </summary>
    public class Certification
    {
        /// <summary>
        /// Contains collection of ISV, Name and Product
        /// </summary>
        [XmlElement("ISV")]
        public Data ISVInfo;
    }

    /// <summary>
    /// Name stays null when there is no Name element. The product list is empty rather than null.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Contains ISV Name
        /// </summary>
        [XmlElement("Name")]
        public DisplayString Name;

        /// <summary>
        /// Contains list of ISV product
        /// </summary>
        [XmlElement("Product")]
        public List<ISVProduct> ISVProductList = new List<ISVProduct>();
    }   
}
