/*
 * Wraps one SoftwareComponent from the XML model and turns its raw fields into values for display
 * and decisions: cleaned names, a combined version string, and update type and urgency enums.
 * Dependency, HasDependency and IsDependency are set by other code; IsDockUpdate reads them
 * together with UpdateType and the category. Most getters read the wrapped component directly, so
 * they need it to be non-null, even though the constructor accepts null.
 */
using System.Collections.Generic;
using Torritix.Obviria.Update.XmlModels;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public class ComponentInfo
    {
        private SoftwareComponent _component;
        #region Class Properties
        /// <summary>
        /// Must be set whenever a BIOS update has HasDependency true, because IsDockDependency then
        /// walks its ChildDependencyComponents.
        /// </summary>
        public DependencyTreeNode Dependency { get; set; }

        // Whether or not this component has a dependency...This is never set by a scan, rather is determined at run time dependency processing FindDependencyComponents()
        public bool HasDependency { get; set; }

        // Whether or not this component is a dependency of another component...This is never set by a scan, rather is determined at run time dependency processing FindDependencyComponents()
        public bool IsDependency { get; set; }

        public bool RequiresRebootToContinue { get; set; }

        /// <summary>
        /// True for any dock dependency; otherwise true only when the category value, upper-cased,
        /// equals "DK", so "dk" counts and a null category or value gives false.
        /// </summary>
        public bool IsDockUpdate
        {
            get
            {
                if (!IsDockDependency())
                {
                    return _component?.Category?.Value?.ToUpperInvariant() == "DK";
                }

                return true;
            }
        }

        /// <summary>
        /// Trace: a BIOS update with HasDependency gives true when its children are all of type
        /// Driver or when its child list is empty, and false when it has a BIOS child; a BIOS
        /// update without HasDependency gives just IsDependency.
        /// </summary>
        bool IsDockDependency()
        {
            if (UpdateType == ComponentUpdateType.BIOS && HasDependency)
            {
                // a BIOS update whose dependencies hold no other BIOS component is a docking dependency
                return !Dependency.ChildDependencyComponents.Any(child => child.Component.UpdateType == ComponentUpdateType.BIOS);
            }
            else
            {
                // a non-BIOS update with a dependency, or any update that is a dependency, is a docking dependency
                return (UpdateType != ComponentUpdateType.BIOS && HasDependency) || IsDependency;
            }
        }

        // Flag to be set during iterative SWID AC component check and the system is not applicable for installation of AC component
        public SystemApplicabilityType SystemApplicability { get; set; }

        public bool IsIsvLocked { get; set; }

        public ComponentInfo PrerequisiteFor { get; set; }

        public string ReleaseID {
            get
            {
                return _component.ReleaseID ?? string.Empty;
            }
        }

        /// <summary>
        /// Falls back to the manifest file name without extension when the display value is empty,
        /// e.g. a ManifestPath ending in Foo.xml gives "Foo"; otherwise version suffixes are
        /// stripped from the display name.
        /// </summary>
        public string Name {
            get
            {
                if (string.IsNullOrEmpty(_component.Name.Display.Value))
                {
                    return Path.GetFileNameWithoutExtension(_component.ManifestPath);
                }
                else
                {
                    var name = _component.Name.Display.Value;
                    if (!string.IsNullOrEmpty(_component.TorritixVersion))
                    {
                        name = Regex.Replace(name, string.Format(@",\s*{0}", Regex.Escape(_component.TorritixVersion)), string.Empty);
                    }
                    if (!string.IsNullOrEmpty(_component.VendorVersion))
                    {
                        // First removes ", v" plus the vendor version ignoring case, then a bare
                        // ", " plus it. E.g. "Foo Driver, V1.2, A03" with TorritixVersion A03 and
                        // VendorVersion 1.2 becomes "Foo Driver, V1.2" after the line above and
                        // "Foo Driver" here. The dot in (v|v.) matches any one character, so ",
                        // v.1.2" is removed too.
                        name = Regex.Replace(Regex.Replace(name, string.Format(@",\s*(v|v.){0}", Regex.Escape(_component.VendorVersion)), string.Empty, RegexOptions.IgnoreCase), string.Format(@",\s*{0}", Regex.Escape(_component.VendorVersion)), string.Empty);
                    }
                    return name.Trim();
                }
            }
        }

        public string Date
        {
            get
            {
                return _component.ReleaseDate ?? string.Empty;
            }
        }

        public string Version
        {
            get
            {
                return _component.VendorVersion ?? string.Empty;
            }
        }
        #region Associated ISVs

        public ComponentISVCertifications ISVCertifications { get; set; }
        /// <summary>
        /// Compares component IDs with ordinal string equality, and returns false instead of
        /// throwing when the component, SupportedDevices or its Devices list is null.
        /// </summary>
        public bool HasSupportedDeviceComponentId(string componentId)
        {
            if (_component?.SupportedDevices?.Devices == null)
                return false;
            return _component.SupportedDevices.Devices.Any(device => device.ComponentID == componentId);
        }
        public List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();


        #endregion Associated ISVs

        /// <summary>
        /// Examples: A03 and 1.2 give "A03 (1.2)"; both empty or null give "NA"; equal values such
        /// as 1.2 and 1.2 give "1.2"; only a Torritix version A03 gives "A03".
        /// </summary>
        public string DisplayVersion
        {
            get
            {
                var torritixVersion = string.IsNullOrEmpty(_component.TorritixVersion) ? string.Empty : _component.TorritixVersion;
                var vendorVersion = string.IsNullOrEmpty(_component.VendorVersion) ? string.Empty : _component.VendorVersion;
                if (torritixVersion != vendorVersion && torritixVersion.Length > 0 && vendorVersion.Length > 0)
                    return
                        string.Format("{0} ({1})",torritixVersion, vendorVersion);
                        
                else if (torritixVersion.Length == 0 && vendorVersion.Length == 0)
                    return "NA";
                    
                if (vendorVersion.Length == 0)
                    return torritixVersion;

                return vendorVersion;
            }
        }

        public string DisplayUpdateType {
	        get
            {
                return _component.ComponentType.Display.Value ?? string.Empty;
            }
        }
        
        /// <summary>
        /// Matches case-insensitively through ToUpper, e.g. "Patch/Upgrade" gives Patch; any text
        /// not listed, including an empty display value, gives Unknown.
        /// </summary>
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
                        return ComponentUpdateType.Patch;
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

        /// <summary>
        /// Criticality "1" maps to Recommended, "2" to Urgent, "3" to Optional and "4" to Security;
        /// empty, null or any other text falls back to Optional.
        /// </summary>
        public ComponentUrgencyType Urgency
        {
            get
            {
                if (string.IsNullOrEmpty(_component.Criticality.Value))
                {
                    return ComponentUrgencyType.Optional;
                }
                else
                {
                    switch (_component.Criticality.Value)
                    {
                        case "2":
                            return ComponentUrgencyType.Urgent;
                        case "1":
                            return ComponentUrgencyType.Recommended;
                        case "3":
                            return ComponentUrgencyType.Optional;
                        case "4":
                            return ComponentUrgencyType.Security;
                        default:
                            return ComponentUrgencyType.Optional;
                    }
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
                // When Display is null, an empty string is converted to CDataString and then back
                // to string, so the result always passes through CDataString's conversions.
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

        /// <summary>
        /// Just the DownloadSize number as text, e.g. 1048576 gives "1048576", with no unit
        /// formatting.
        /// </summary>
        public string FileSize
        {
            get
            {
                return DownloadSize.ToString();
            }
        }

        public long DownloadSize
        {
            get
            {
                return _component.Size;
            }
        }

        public SoftwareComponent SoftwareComponent
        {
            get
            {
                return _component;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// A null component is stored as is; ISVCertifications then stays null and ISVDataReports
        /// keeps the empty list from its initializer.
        /// </summary>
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

        /// <summary>
        /// E.g. ReleaseID R1, name Foo Driver and display version "A03 (1.2)" give "R1 Foo Driver
        /// (A03 (1.2))".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", ReleaseID, Name, DisplayVersion);
        }
    }
}
