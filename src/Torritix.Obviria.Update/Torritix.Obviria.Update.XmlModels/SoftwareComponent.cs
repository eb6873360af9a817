/*
 * XML model of one update in the catalog. It extends the shared component attributes with name,
 * type, category, cryptography, applicability and payload elements, plus runtime fields the
 * serializer ignores. The filtering code reads PackageType, SupportedSystems,
 * SupportedOperatingSystems, DeviceGroup, SupportedDevices and SupportedDCHDevices. The DCH path
 * trims DeviceGroup and SupportedDCHDevices in place. Helper classes at the end model the
 * applies-to list and device groups.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    /// <summary>
    /// Element to represent Software Component (i.e. for DUP).
    /// </summary>
    public class SoftwareComponent : Component
    {
        [XmlAttribute("identifier")]
        public string              Identifier = string.Empty;
        [XmlAttribute("packageType")]
        public string              PackageType = string.Empty;
        /// <summary>
        /// These fields are not serialized; they start empty or false and hold state that code
        /// sets.
        /// </summary>
        [XmlIgnore]
        public List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();
        [XmlIgnore]
        public string MatchedIcComponentId = string.Empty;
        [XmlIgnore]
        public string InventoryVersion = string.Empty;
        [XmlElement("MSIID")] public string MsiID = string.Empty;

        [XmlElement("Name")]
        public DisplayString       Name;
        [XmlElement("ComponentType")]
        public ComponentValue      ComponentType;
        [XmlElement("Description")]
        public DisplayString       Description;
        [XmlElement("Cryptography")]
        public ComponentCryptography Cryptography;
        [XmlElement("LUCategory")]
        public ComponentValue      LUCategory;
        [XmlElement("Category")]
        public ComponentValue      Category;
        [XmlElement("AppliesTo")]
        public AppliesToInformation      AppliesTo;
        /// <summary>
        /// Element lists without initializers, such as DeviceGroup and Payloads, stay null when the
        /// XML lacks the element; the device-type code checks DeviceGroup for null.
        /// </summary>
        [XmlElement("DeviceGroup")]
        public List<DeviceGroupInformation> DeviceGroup;
        [XmlElement("SupportedDevices")]
        public ComponentSupportedDevices SupportedDevices;
        [XmlElement("SupportedDCHDevices")]
        public ComponentSupportedDCHDevices SupportedDCHDevices;
        [XmlElement("SupportedSystems")]
        public ComponentSupportedSystems SupportedSystems;
        [XmlElement("SupportedOperatingSystems")]
        public ComponentSupportedOSs SupportedOperatingSystems;
        [XmlElement("ImportantInfo")]
        public ComponentImportantInfo ImportantInfo;
        [XmlElement("Criticality")]
        public ComponentValue      Criticality;
        [XmlElement("ISVCertifications")]
        public ComponentISVCertifications ISVCertifications;
        [XmlElement("SharedModules")]
        public ComponentSharedModules SharedModules;
        [XmlArray("Payloads"), XmlArrayItem("Payload")]
        public List<Payload> Payloads;
        [XmlIgnore]
        public bool StagedDockComponent;             // cannot update this packaage ... stage it.
        [XmlIgnore]
        public bool IsvUpdate;                     // Flag to detect Isv updates
        [XmlIgnore]
        public bool IsInstalled;                     // Flag to detect any update is success
        [XmlIgnore]
        public bool IsFailed;                        // Flag to detect any update fails

        [XmlIgnore]
        public List<InvColDevice> PnPGroups = new List<InvColDevice>();

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", ReleaseID, Name, Identifier);
        }
    }

    public class AppliesToInformation
    {
        [XmlElement("DeviceInformation")]
        public List<string> DeviceInformtion = new List<string>();
    }

    /// <summary>
    /// Device holds identifiers that the DCH filter compares with each ComponentDCHDevice Guid.
    /// OperatingSystem must have exactly one entry for the group to be considered.
    /// </summary>
    public class DeviceGroupInformation
    {
        [XmlElement("Device")]
        public List<string> Device = new List<string>();
        [XmlElement("OperatingSystem")]
        public List<ComponentOS> OperatingSystem = new List<ComponentOS>();
    }

}
