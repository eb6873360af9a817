using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using Torritix.Obviria.Logger;
using static Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.ViewModels.Extensions
{

    public class ComponentInfo
    {
        #region Member Variables

        private SoftwareComponent _component;

        #endregion Member Variables

        #region Properties

        /// <summary>
        /// Is the Component Inventory Component (or System Inventory Agent)
        /// </summary>
        public bool IsInventoryComponent
        {
            get;
            set;
        }

        /// <summary>
        /// This property containses the list of ISV Certifications
        /// for the given component
        /// </summary>
        public ComponentISVCertifications ISVCertifications
        {
            get;
            set;
        }

        /// <summary>
        /// This property contained a list of the names, Component GUID
        /// Versions, and package version = that were detected by the 
        /// system as installed on the endpoint in the SI XML
        /// </summary>
        public System.Collections.Generic.List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();

        public DependencyTreeNode Dependency { get; set; }

        public bool HasDependency { get; set; }

        public bool IsDependency { get; set; }

        public bool RequiresRebootToContinue { get; set; }

        public bool IsDockUpdate { get; set; }

        public bool IsSelfUpdatePackage { get; set; }

        /// <summary>
        /// If a package is filter applicable we would store the Enum of the applicable mode.
        /// In this case, given this is System applicable we would have Enums of ServicingOS and WinPE
        /// </summary>
        public FilterApplicableModes SystemApplicability { get; set; }

        /// <summary>
        /// If the SoftwareComponent is a prerequisite, this field stores which softwarecomponent it is a prereq for
        /// </summary>
        public ComponentInfo PrerequisiteFor { get; set; }
        #endregion Properties

        #region Constructors

        public ComponentInfo()
        {
        }

        public ComponentInfo(SoftwareComponent component)
        {
            _component = component;
            if (component != null)
            {
                ISVCertifications = component.ISVCertifications;
                ISVDataReports = component.ISVDataReports;
            }
        }
        #endregion

        #region ComponentInfoPublicProperties

        /// <summary>
        /// Corresponds to releaseID 
        /// </summary>
        public string ReleaseID
        {
            get
            {
                return _component.ReleaseID ?? string.Empty;
            }
        }

        /// <summary>
        /// Name of the update 
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_component.Name.Display.Value))
                {
                    return Path.GetFileNameWithoutExtension(_component.ManifestPath);
                }

                string displayName = _component.Name.Display.Value;

                // Clean up the name by removing ", Version" For example APPBIOS dupsc dup has previously:
                // "Torritix Latitude 5430 BIOS, A08, A08", with this regex we clean it up to "Torritix Latitude 5430 BIOS, A08"
                // Also, we need to do a regEx with Version, since there is a new schema version format that does not
                // match with TorritixVersion for example it could be "VersionCfi=1.8" for the SoftwareComponent Torritix Latitude 5430 BIOS,
                // A08, VersionCfi=1.8.

                if (!string.IsNullOrEmpty(_component.TorritixVersion))
                {
                    displayName = Regex.Replace(displayName, string.Format(",\\s*{0}", Regex.Escape(_component.TorritixVersion)), string.Empty);
                }
                if (!string.IsNullOrEmpty(_component.VendorVersion))
                {
                    displayName = Regex.Replace(displayName, string.Format(",\\s*(v|v.){0}", Regex.Escape(_component.VendorVersion)), string.Empty, RegexOptions.IgnoreCase);

                    displayName = Regex.Replace(displayName, string.Format(",\\s*{0}", Regex.Escape(_component.VendorVersion)), string.Empty);
                }

                return displayName.Trim();
            }
        }

        /// <summary>
        /// Release date of the update
        /// </summary>
        public string Date
        {
            get
            {
                return _component.ReleaseDate ?? string.Empty;
            }
        }

        /// <summary>
        /// The display string for the package version from the <version> element
        /// </summary>
        public string Version
        {
            get
            {
                return _component.VendorVersion ?? string.Empty;
            }
        }

        #endregion


        #region ComponentInfoPublicMethods

        /// <summary>
        /// Checks whether the SoftwareComponent contains a ComponentID value
        /// </summary>
        /// <returns>true if the ComponentID is found, false otherwise</returns>
        public bool SoftwareComponentHasComponentID(string componentID)
        {
            if (_component == null || _component.SupportedDevices == null || _component.SupportedDevices.Devices == null)
            {
                return false;
            }
            return _component.SupportedDevices.Devices.Any(d => d.ComponentID == componentID);
        }

        public string DisplayVersion
        {
            get
            {
                string driverCabVersion = string.IsNullOrEmpty(_component.TorritixVersion)
                    ? string.Empty
                    : _component.TorritixVersion;

                string vendorVersion = string.IsNullOrEmpty(_component.VendorVersion)
                    ? string.Empty
                    : _component.VendorVersion;

                if (driverCabVersion != vendorVersion && driverCabVersion.Length > 0 && vendorVersion.Length > 0)
                {
                    return string.Format("{0} ({1})", driverCabVersion, vendorVersion);
                }

                if (driverCabVersion.Length == 0 && vendorVersion.Length == 0)
                {
                    return "NA";
                }

                if (vendorVersion.Length == 0)
                {
                    return driverCabVersion;
                }

                return vendorVersion;
            }
        }

        public string DisplayUpdateType
        {
            get
            {
                return _component.ComponentType.Display.Value ?? string.Empty;
            }
        }

        public ComponentUpdateType UpdateType
        {
            get
            {
                switch (DisplayUpdateType.ToUpper())
                {
                    case "APPLICATION":
                        return ComponentUpdateType.Application;
                    case "DRIVER":
                        return ComponentUpdateType.Driver;
                    case "FIRMWARE":
                        return ComponentUpdateType.Firmware;
                    case "BIOS":
                        return ComponentUpdateType.BIOS;
                    case "PATCH/UPGRADE":
                        return ComponentUpdateType.PatchUpgrade;
                    case "UTILITY":
                        return ComponentUpdateType.Utility;
                    default:
                        return ComponentUpdateType.Unknown;
                }
            }
        }

        public string DisplayUrgency
        {
            get
            {
                return Urgency.ToString();
            }
        }

        public ComponentUrgencyType Urgency
        {
            get
            {
                if (string.IsNullOrEmpty(_component.Criticality.Value))
                {
                    return ComponentUrgencyType.Unknown;
                }

                switch (_component.Criticality.Value)
                {
                    case "2":
                        return ComponentUrgencyType.Optional;

                    case "1":
                        return ComponentUrgencyType.Recommended;

                    case "3":
                        return ComponentUrgencyType.Unknown;

                    case "4":
                        return ComponentUrgencyType.Urgent;

                    default:
                        return ComponentUrgencyType.Unknown;
                }
            }
        }

        public string Description
        {
            get
            {
                return _component.Description.Display.Value ?? string.Empty;
            }
        }

        public string Category
        {
            get
            {
                return (string)(_component.Category.Display ?? (CDataString)string.Empty);
            }
        }

        public string FilePath
        {
            get
            {
                return _component.FilePath ?? string.Empty;
            }
        }

        public string FileSize
        {
            get { return DownloadSize.ToString(); }
        }

        public long DownloadSize
        {
            get
            {
                return _component.Size;
            }
        }

        #endregion

        #region To String

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", ReleaseID, Name, DisplayVersion);
        }

        #endregion

        #region SoftwareComponent

        public SoftwareComponent SoftwareComponent
        {
            get
            {
                return _component;
            }
        }

        #endregion

    }
}
