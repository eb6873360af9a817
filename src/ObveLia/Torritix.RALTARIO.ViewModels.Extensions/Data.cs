/*
 * XML-mapped record pairing a Name display string with every Product element, collected into a
 * list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class Data
    {
        [XmlElement("Name")] 
        public DisplayString Name;

        [XmlElement("Product")] 
        public List<ISVProduct> ISVProductList = new List<ISVProduct>();
    }
}
