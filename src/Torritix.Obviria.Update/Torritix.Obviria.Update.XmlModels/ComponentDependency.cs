using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// Names another component this one depends on. RebootFlag keeps the raw attribute text and is
    /// not converted to a number or bool. Every member is empty when its attribute is absent.
    /// </summary>
    public class ComponentDependency : DisplayString
    {
        /// <summary>
        /// Gets or sets dependent component's Name string 
        /// </summary>       
        [XmlAttribute("componentID")]
        public string ComponentID = string.Empty;

        /// <summary>
        /// Gets or sets dependent component's type string 
        /// </summary>
        [XmlAttribute("componentType")]
        public string ComponentType = string.Empty;

        /// <summary>
        /// Gets or sets the Context (e.g. SYSTEM, COMMMAND, DRIVER, UPDATE)
        /// </summary>
        [XmlAttribute("context")]
        public string Context = string.Empty;

        /// <summary>
        /// Gets or sets the prerequisite ID.
        /// </summary>
        [XmlAttribute("prerequisite")]
        public string PrerequisiteID = string.Empty;

        /// <summary>
        /// Gets or sets the version of the dependency
        /// </summary>
        [XmlAttribute("version")]
        public string Version = string.Empty;

        /// <summary>
        /// Gets or sets the value (0,1) of RebootToContinue attribute.
        /// </summary>
        [XmlAttribute("rebootToContinue")]
        public string RebootFlag = string.Empty;
    }
}
