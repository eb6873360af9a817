/*
 * XmlSerializer maps a package description onto this Component subclass from its elements and the
 * identifier and packageType attributes. Fields marked XmlIgnore are neither read from nor written
 * to XML; they hold state set in code.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class SoftwareComponent : Component
    {
        [XmlElement("Name")]
        public DisplayString Name;

        [XmlElement("ComponentType")]
        public ComponentValue ComponentType;

        [XmlElement("Description")]
        public DisplayString Description;

        [XmlElement("LUCategory")]
        public ComponentValue LUCategory;

        [XmlElement("Category")]
        public ComponentValue Category;

        [XmlElement("SupportedDevices")]
        public ComponentSupportedDevices SupportedDevices;

        [XmlElement("SupportedSystems")]
        public ComponentSupportedSystems SupportedSystems;

        [XmlElement("SupportedOperatingSystems")]
        public ComponentSupportedOSs SupportedOperatingSystems;

        [XmlElement("ImportantInfo")]
        public ComponentImportantInfo ImportantInfo;

        [XmlElement("Criticality")]
        public ComponentValue Criticality;

        [XmlElement("ISVCertifications")]
        public ComponentISVCertifications ISVCertifications;

        /// <summary>
        /// Comes from the identifier attribute and stays empty when the attribute is absent.
        /// </summary>
        [XmlAttribute("identifier")]
        public string Identifier = string.Empty;

        [XmlAttribute("packageType")]
        public string PackageType = string.Empty;

        [XmlElement("MSIID")]
        public string MsiID = string.Empty;

        /// <summary>
        /// Not serialized; set in code after loading.
        /// </summary>
        [XmlIgnore]
        public bool StagedDockComponent;

        [XmlIgnore]
        public bool IsvUpdate;

        [XmlIgnore]
        public List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();

        /// <summary>
        /// Combines ReleaseID from the Component base with Name and Identifier. A null Name prints
        /// as an empty string.
        /// </summary>
        public override string ToString()
        {
            return $"{ReleaseID} {Name} ({Identifier})";
        }
    }
}
