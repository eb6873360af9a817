/*
 * XML-serializable holder that gathers every repeated Certification element into a list,
 * initialised empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentISVCertifications
    {
        [XmlElement("Certification")]
        public List<Certification> ISVCertificationList = new List<Certification>();
    }
    
}
