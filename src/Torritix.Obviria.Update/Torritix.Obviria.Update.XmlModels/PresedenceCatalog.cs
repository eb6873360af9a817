using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Member names differ from the XML names: BlockList reads Demoted, HiddenList reads Mandatory,
    /// and GreenList reads Priority. Each stays null when its element is absent. The inner lists
    /// have no default either, so both levels need null checks.
    /// </summary>
    [XmlRoot("Precedence")]
    public class PresedenceCatalog : XmlSerialized
    {
        /// <summary>
        /// Gets or sets the demotion package list
        /// </summary>
        [XmlElement("Demoted")]
        public Demoted BlockList;

        /// <summary>
        /// Gets or sets the mandatory package list
        /// </summary>
        [XmlElement("Mandatory")]
        public Mandatory HiddenList;

        /// <summary>
        /// Gets or sets the priority package list
        /// </summary>
        [XmlElement("Priority")]
        public Priority GreenList;
    }

    public class Demoted
    {
        /// <summary>
        /// Gets or sets the demotion package list
        /// </summary>
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> DemotedUpdates;
    }

    public class Mandatory
    {
        /// <summary>
        /// Gets or sets the mandatory package list
        /// </summary>
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> MandatoryUpdates;
    }

    public class Priority
    {
        /// <summary>
        /// Gets or sets the priority package list
        /// </summary>
        [XmlElement("SoftwareComponent")]
        public List<SoftwareComponent> PriorityUpdates;
    }
}
