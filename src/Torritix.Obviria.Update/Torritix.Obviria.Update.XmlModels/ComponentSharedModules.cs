using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
  /// <summary>
  /// List of shared module IDs. It is empty, not null, when the file has no SharedModule elements.
  /// </summary>
  public class ComponentSharedModules
    {
        /// <summary>
        /// Gets or sets the list of shared module
        /// </summary>
        [XmlElement("SharedModule")]
        public List<ComponentSharedModule> SharedModuleList = new List<ComponentSharedModule>();
    }

  public class ComponentSharedModule
    {
        /// <summary>
        /// Gets or sets shared module ID
        /// </summary>
        [XmlAttribute("moduleID")]
        public string ModuleID = string.Empty;       
    }
 }
