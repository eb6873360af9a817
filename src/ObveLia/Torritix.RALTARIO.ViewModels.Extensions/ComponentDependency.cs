/*
 * Describes one dependency as attributes on top of DisplayString content: component ID and type,
 * context, prerequisite, version and reboot flag. Each one defaults to an empty string, and
 * rebootToContinue stays raw text.
 */
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class ComponentDependency : DisplayString
    {
        [XmlAttribute("componentID")]
        public string ComponentID = string.Empty;

        [XmlAttribute("componentType")]
        public string ComponentType = string.Empty;

        [XmlAttribute("context")]
        public string Context = string.Empty;

        [XmlAttribute("prerequisite")]
        public string PrerequisiteID = string.Empty;

        [XmlAttribute("version")]
        public string Version = string.Empty;

        [XmlAttribute("rebootToContinue")]
        public string RebootFlag = string.Empty;
    }
}
