using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Each OperatingSystem element becomes one ComponentOS, kept in order.
    /// </summary>
    public class ComponentSupportedOSs
    {
        /// <summary>
        /// Gets or sets list of operating systems
        /// </summary>
        [XmlElement("OperatingSystem")]
        public List<ComponentOS> OSs = new List<ComponentOS>();
    }
}
