namespace Torritix.Obviria.Update.XmlModels
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    /// <summary>
    /// Element to represent the prerequisites of an Update Package Manifest.
    /// </summary>
    public class ManifestPrerequisites
    {
        /// <summary>
        /// SoftwareComponent elements read from inside Prerequisites. The list stays empty when
        /// there are none.
        /// </summary>
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> SoftwareComponents = new List<SoftwareComponent>();
    }
}
