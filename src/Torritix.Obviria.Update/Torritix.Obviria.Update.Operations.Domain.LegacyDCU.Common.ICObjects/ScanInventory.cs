/*
 * Parses an inventory XML string once in the constructor, rejecting it unless the top element is
 * SVMInventory, and then reads system, operating system and device records out of the parsed tree
 * on demand. GetSystemInfo, GetOperatingSystemInfo and GetSystemDevices each build their result on
 * the first call under a shared lock and keep it in a field, so later calls return the same
 * object. GetSystemID, GetDevice and IsComponentID call those loaders when their cache is still
 * empty and then search the cached data. The static IsICDataInvalid checks a file on disk for the
 * same required elements without building an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects
{
    /// <summary>
    ///     Parses the xml driven results of a ScanInventory operation.
    /// </summary>
    public class ScanInventory
    {
        #region Constants

        /// <summary>
        /// Used by GetOperatingSystemInfo as the architecture when the osArch attribute is missing
        /// or empty.
        /// </summary>
        private const string X86 = "x86";
        private const string X64 = "x64";
        /// <summary>
        /// Attribute names read from the root, System, OperatingSystem, Device and Application
        /// elements; an absent attribute reads as an empty string through GetAttributeValue, or as
        /// null through a direct string cast, depending on the reader.
        /// </summary>
        private const string ATTR_COMPONENT_ID = "componentID";
        private const string ATTR_APP_COMPONENT_TYPE = "componentType";
        private const string ATTR_APP_VERSION = "version";
        private const string ATTR_APP_PACKAGE_VERSION = "packageVersion";
        private const string ATTR_VENDOR_ID = "vendorID";
        private const string ATTR_SUBVENDOR_ID = "subVendorID";
        private const string ATTR_DEVICE_ID = "deviceID";
        private const string ATTR_SUBDEVICE_ID = "subDeviceID";
        private const string ATTR_DISPLAY = "display";
        private const string ATTR_SYSTEM_ID = "systemID";
        private const string ATTR_OS_VENDER = "osVendor";
        private const string ATTR_OS_ARCHITECTURE = "osArch";
        private const string ATTR_OS_VER_MAJOR = "majorVersion";
        private const string ATTR_OS_VER_MINOR = "minorVersion";
        private const string ATTR_OS_SP_VER_MAJOR = "spMajorVersion";
        private const string ATTR_OS_SP_VER_MINOR = "spMinorVersion";
        private const string ATTR_OS_BUILD_NUMBER = "buildNumber";
        private const string ATTR_TIMESTAMP = "timeStamp";
        private const string ATTR_SERVICE_TAG = "serviceTag";
        private const string ATTR_PNP_ID = "pnpID";
        private const string ATTR_ACPI_ID = "acpiID";
        private const string ATTR_PNP_PRODUCT_ID = "pnpProductID";
        private const string ATTR_HARDWARE_ID = "hardwareID";
        private const string ATTR_SOFTWARE_COMPONENT_CLASS_ID = "softwareComponentClassID";
        private const string ATTR_PACKAGE_FAMILY_NAME = "packageFamilyName";
        private const string ATTR_EXTENSION_ID = "extensionID";
        private const string ATTR_INBOX_DRIVER = "inboxDriver";

        /// <summary>
        /// The constructor and IsICDataInvalid both reject a document whose top element does not
        /// have this name, and every reader navigates down from this element.
        /// </summary>
        private const string ELM_DOC_ROOT = "SVMInventory";
        private const string ELM_DISPLAY = "Display";
        private const string ELM_DEVICE = "Device";
        private const string ELM_SYSTEM = "System";
        private const string ELM_APPLICATION = "Application";
        private const string ELM_HARDWAREID_LIST = "HardwareIDList";
        /// <summary>
        /// Child elements of HardwareIDList; the same name is also read as an attribute on Device
        /// through ATTR_HARDWARE_ID.
        /// </summary>
        private const string ELM_HARDWAREID = "hardwareID";
        private const string ELM_OS = "OperatingSystem";

        #endregion

        /// <summary>
        /// Set once by the constructor and only read afterwards.
        /// </summary>
        private XDocument _inventoryXDoc;
        /// <summary>
        /// Lazily filled caches; each stays null until its getter succeeds, so a failed parse is
        /// retried on the next call.
        /// </summary>
        private InvColOperatingSystem _operatingSystemInfo;
        private InvColSystem _systemInfo;
        private List<InvColDevice> _systemDevices;

        /// <summary>
        /// Guards the check-then-fill sequence in the three cached getters, so concurrent first
        /// calls end up sharing one result.
        /// </summary>
        private object _sync = new object();

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ScanInventory));

        /// <summary>
        ///     Instantiates a new <see cref="ScanInventory" /> instance.
        /// </summary>
        /// <param name="inventoryXml">The XML data defining an inventory</param>
        public ScanInventory(string inventoryXml)
        {
            try
            {
                // A null or malformed string makes Parse throw; that and the root check below both
                // land in the catch, so callers always get the wrapping ApplicationException with
                // the cause as its inner exception.
                _inventoryXDoc = XDocument.Parse(inventoryXml);

                if (_inventoryXDoc.Element(ELM_DOC_ROOT) == null)
                    throw new ApplicationException("Inventory missing or incorrect root node");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory XML data is invalid or corrupt", ex);
            }
        }

        public InvColSystem GetSystemInfo()
        {
            try
            {
                lock (_sync)
                {
                    if (_systemInfo != null)
                        return _systemInfo;

                    // Takes the first System child of the root; Element returns null when there is
                    // none, which is handled just below.
                    XElement systemNode = _inventoryXDoc.Element(ELM_DOC_ROOT).Element(ELM_SYSTEM);
                    if (systemNode == null)
                        throw new ApplicationException(string.Format("Missing {0} node", ELM_SYSTEM));

                    var sys = new InvColSystem();
                    // Casting an absent systemID attribute yields null, so ToUpperInvariant throws
                    // and the catch reports corrupt system info; a present value such as "abc1" is
                    // stored as "ABC1".
                    sys.SystemID = ((string)systemNode.Attribute(ATTR_SYSTEM_ID)).ToUpperInvariant();

                    _systemInfo = sys;
                    return sys;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory missing or corrupt system info data", ex);
            }
        }

        public InvColOperatingSystem GetOperatingSystemInfo()
        {
            try
            {
                lock (_sync)
                {
                    if (_operatingSystemInfo != null)
                        return _operatingSystemInfo;

                    XElement opSysNode = _inventoryXDoc.Element(ELM_DOC_ROOT).Element(ELM_OS);
                    if (opSysNode == null)
                        throw new ApplicationException(string.Format("Missing {0} node", ELM_OS));

                    var os = new InvColOperatingSystem();

                    // These direct casts leave a property null when its attribute is absent,
                    // unlike the device readers, which substitute an empty string.
                    os.Vendor = (string)opSysNode.Attribute(ATTR_OS_VENDER);

                    string arch = (string)opSysNode.Attribute(ATTR_OS_ARCHITECTURE);
                    // A missing osArch attribute or an empty value both become "x86"; any other
                    // value, such as "x64", is kept as given.
                    if (String.IsNullOrEmpty(arch))
                        arch = X86;

                    os.Arch = arch;
                    os.MajorVersion = (string)opSysNode.Attribute(ATTR_OS_VER_MAJOR);
                    os.MinorVersion = (string)opSysNode.Attribute(ATTR_OS_VER_MINOR);
                    os.SPMajorVersion = (string)opSysNode.Attribute(ATTR_OS_SP_VER_MAJOR);
                    os.SPMinorVersion = (string)opSysNode.Attribute(ATTR_OS_SP_VER_MINOR);
                    os.BuildNumber = (string)opSysNode.Attribute(ATTR_OS_BUILD_NUMBER);

                    _operatingSystemInfo = os;
                    return os;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory missing or corrupt OS data", ex);
            }
        }

        public List<InvColDevice> GetSystemDevices()
        {
            try
            {
                lock (_sync)
                {
                    if (_systemDevices != null)
                        return _systemDevices;

                    // Only direct Device children of the root are read, in document order, which
                    // is also the order in which GetDevice searches them.
                    var deviceNodes = _inventoryXDoc.Element(ELM_DOC_ROOT).Elements(ELM_DEVICE);

                    if (deviceNodes == null)
                        throw new ApplicationException(string.Format("Missing {0} nodes", ELM_DEVICE));

                    // An inventory with no Device elements is treated as corrupt rather than
                    // returning an empty list.
                    if (deviceNodes.Count() == 0)
                        throw new ApplicationException(string.Format("Missing {0} nodes", ELM_DEVICE));

                    var devices = new List<InvColDevice>();

                    foreach (XElement deviceNode in deviceNodes)
                    {
                        var device = new InvColDevice();
                        // DeviceApplications is always set here, so a device without Application
                        // children has an empty list, never null.
                        device.DeviceApplications = new List<InvColApplication>();

                        // Each attribute goes through GetAttributeValue, so absent attributes
                        // become empty strings.
                        device.ComponentID = GetAttributeValue(deviceNode, ATTR_COMPONENT_ID);
                        device.VendorID = GetAttributeValue(deviceNode, ATTR_VENDOR_ID);
                        device.SubVendorID = GetAttributeValue(deviceNode, ATTR_SUBVENDOR_ID);
                        device.DeviceID = GetAttributeValue(deviceNode, ATTR_DEVICE_ID);
                        device.SubDeviceID = GetAttributeValue(deviceNode, ATTR_SUBDEVICE_ID);
                        device.Display = GetAttributeValue(deviceNode, ATTR_DISPLAY);
                        device.ServiceTag = GetAttributeValue(deviceNode, ATTR_SERVICE_TAG);

                        device.PnpID = GetAttributeValue(deviceNode, ATTR_PNP_ID);
                        device.AcpiID = GetAttributeValue(deviceNode, ATTR_ACPI_ID);
                        device.PnpProductID = GetAttributeValue(deviceNode, ATTR_PNP_PRODUCT_ID);
                        device.HardwareID = GetAttributeValue(deviceNode, ATTR_HARDWARE_ID);
                        device.SoftwareComponentClassID = GetAttributeValue(deviceNode, ATTR_SOFTWARE_COMPONENT_CLASS_ID);
                        device.PackageFamilyName = GetAttributeValue(deviceNode, ATTR_PACKAGE_FAMILY_NAME);
                        device.ExtensionID = GetAttributeValue(deviceNode, ATTR_EXTENSION_ID);

                        var applicationNodes = deviceNode.Elements(ELM_APPLICATION);
                        if (applicationNodes != null)
                        {
                            foreach (XElement appNode in applicationNodes)
                            {
                                var app = new InvColApplication();
                                app.ComponentType = GetAttributeValue(appNode, ATTR_APP_COMPONENT_TYPE);
                                app.PackageVersion = GetAttributeValue(appNode, ATTR_APP_PACKAGE_VERSION);
                                app.Version = GetAttributeValue(appNode, ATTR_APP_VERSION);
                                app.Display = GetAttributeValue(appNode, ATTR_DISPLAY);
                                app.InboxDriver = GetAttributeValue(appNode, ATTR_INBOX_DRIVER);
                                device.DeviceApplications.Add(app);
                            }
                        }

                        // The null-conditional makes hardwareIdList null when HardwareIDList is
                        // absent, leaving HardwareIDs untouched; a present but empty list gives an
                        // empty list, and each entry contributes its text content.
                        var hardwareIdList = deviceNode.Element(ELM_HARDWAREID_LIST)?.Elements(ELM_HARDWAREID);
                        if (hardwareIdList != null)
                            device.HardwareIDs = hardwareIdList.Select(hardwareIdNode => hardwareIdNode.Value).ToList();

                        devices.Add(device);
                    }

                    // The list is cached and returned by reference, so changes one caller makes to
                    // it are seen by every later caller.
                    _systemDevices = devices;
                    return devices;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory missing or corrupt system device data", ex);
            }
        }

        public string GetSystemID()
        {
            // Loads and caches system info on first use; any parsing failure surfaces here as the
            // ApplicationException from GetSystemInfo.
            if (_systemInfo == null)
                GetSystemInfo();

            return _systemInfo.SystemID;
        }

        public DateTime GetTimeStamp()
        {
            var svmInventoryNode = _inventoryXDoc.Element(ELM_DOC_ROOT);

            // GetAttributeValue returns an empty string when timeStamp is absent, and TryParse
            // rejects it.
            var attribute = GetAttributeValue(svmInventoryNode, ATTR_TIMESTAMP);
            DateTime timeStamp;

            // TryParse uses the current culture; a missing or unparseable timestamp yields the
            // current local time instead of failing.
            return DateTime.TryParse(attribute, out timeStamp) ? timeStamp : DateTime.Now;
        }

        /// <summary>
        ///     Inventory XML representation
        /// </summary>
        public override string ToString()
        {
            // SaveOptions.None re-serialises with indentation, so the text can differ in
            // whitespace from the string given to the constructor.
            return _inventoryXDoc.ToString(SaveOptions.None);
        }

        /// <summary>
        ///     Returns an <see cref="InvColDevice" /> instance matching the supplied parameters.
        /// </summary>
        /// <param name="deviceID">The device id</param>
        /// <param name="subDeviceID">The sub device id</param>
        /// <param name="subVendorID">The sub vendor id</param>
        /// <param name="vendorID">The vendor id</param>
        /// <param name="componentID">The component id</param>
        /// <returns>
        ///     An <see cref="InvColDevice" /> instance or <value>null</value> if a matching device cannot be found.
        /// </returns>
        /// <para>Note:
        ///     <para>For SMBIOS component, only componentId is used to match device from the device list.</para>
        ///     <para>For other components, all paramaters are used to match device from the device list.</para>
        /// </para>
        public InvColDevice GetDevice(
            string deviceID,
            string subDeviceID,
            string subVendorID,
            string vendorID,
            string componentID
            )
        {
            // Ensures the device list is loaded; a document without Device elements throws from
            // here.
            if (_systemDevices == null)
                GetSystemDevices();

            // A component ID match is tried first and uses case-sensitive ordinal comparison;
            // devices whose ComponentID is blank are skipped, and if nothing matches, the search
            // falls through to the ID comparison below.
            if (!string.IsNullOrWhiteSpace(componentID))
            {
                foreach (InvColDevice device in this._systemDevices)
                {
                    if (!string.IsNullOrWhiteSpace(device.ComponentID)
                        && string.Equals(device.ComponentID, componentID))
                        return device;
                }
            }

            // The ID search needs both the vendor and device IDs; if either is blank, the method
            // returns null.
            if (string.IsNullOrWhiteSpace(deviceID) || string.IsNullOrWhiteSpace(vendorID))
                return null;

            // Vendor and device IDs must match ignoring case, while an empty or "*" subVendorID or
            // subDeviceID matches any value. For example, vendorID "ABCD", deviceID "12ef",
            // subVendorID "*" and subDeviceID "" match a device with VendorID "abcd" and DeviceID
            // "12EF" whatever its sub IDs, and the first such device in document order is
            // returned.
            foreach (InvColDevice device in this._systemDevices)
            {
                if ((device.SubVendorID != null) && (device.SubDeviceID != null))
                {
                    if (device.VendorID.Equals(vendorID, StringComparison.OrdinalIgnoreCase))
                    {
                        if (device.DeviceID.Equals(deviceID, StringComparison.OrdinalIgnoreCase))
                        {
                            if (device.SubVendorID.Equals(subVendorID, StringComparison.OrdinalIgnoreCase) ||
                                         String.IsNullOrEmpty(subVendorID) || subVendorID == "*")
                            {
                                if (device.SubDeviceID.Equals(subDeviceID, StringComparison.OrdinalIgnoreCase) ||
                                            String.IsNullOrEmpty(subDeviceID) || subDeviceID == "*")
                                {
                                    return device;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Method to check if provided component Id exists in Inventory collector
        /// </summary>
        public bool IsComponentID(string cID)
        {
            try
            {
                var result = false;
                // Null or empty input is reported as not present without loading the devices.
                if (string.IsNullOrEmpty(cID))
                    return result;
                if (_systemDevices == null)
                    GetSystemDevices();
                foreach (InvColDevice Device in _systemDevices)
                {
                    // Compared ignoring case via ToLower, so "Abc" matches "aBC"; the loop stops
                    // at the first hit.
                    if (Device.ComponentID.ToLower() == cID.ToLower())
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // Rethrows the original exception, including the ApplicationException from
                // GetSystemDevices, with its stack intact.
                throw;
            }
        }

        /// <summary>
        /// Method is used to find whether inventory data is valid.
        /// </summary>
        /// <returns>True if invalid</returns>
        public static bool IsICDataInvalid(string inventoryXmlFile)
        {
            // Reads from a file path rather than an XML string and reports missing elements by
            // returning true; only load or parse failures throw.
            var inventory = new System.Xml.XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            inventory.XmlResolver = null;
            try
            {
                inventory.Load(inventoryXmlFile);
                // The loaded DOM is parsed again into an XDocument, so the checks below use the
                // same LINQ to XML navigation as the instance readers.
                var inventoryXDoc = XDocument.Parse(inventory.InnerXml);

                if (inventoryXDoc.Element(ELM_DOC_ROOT) == null)
                {
                    Logger.Info("Inventory missing or incorrect root node");
                    return true;
                }

                // Checks run in the order root, System, OperatingSystem, Device, and the first
                // missing one is logged and ends the check.
                if (inventoryXDoc.Element(ELM_DOC_ROOT)?.Element(ELM_SYSTEM) == null)
                {
                    Logger.Info("Missing System node");
                    return true;
                }

                if (inventoryXDoc.Element(ELM_DOC_ROOT)?.Element(ELM_OS) == null)
                {
                    Logger.Info("Missing OperatingSystem node");
                    return true;
                }

                // True when the root has no Device children; because the root is known to exist
                // here, negating the nullable Any result and comparing it to true acts as a plain
                // negation.
                if (inventoryXDoc.Element(ELM_DOC_ROOT)?.Elements(ELM_DEVICE) == null
                    || !inventoryXDoc.Element(ELM_DOC_ROOT)?.Elements(ELM_DEVICE).Any() == true)
                {
                    Logger.Info("Missing Device nodes");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // A missing or malformed file lands here, and the message carries the file path.
                throw new ApplicationException("Invalid inventory data found " + inventoryXmlFile, ex);
            }
        }

        /// <summary>
        /// Method is used to get the Attribute Value
        /// </summary>
        private string GetAttributeValue(XElement elem, string attribute)
        {
            try
            {
                // Returns an empty string, never null, when the attribute name is null or empty,
                // when the element is null, or when the attribute is absent.
                var attributeValue = string.Empty;
                if (attribute == null || string.IsNullOrEmpty(attribute.ToString()))
                    return attributeValue;
                if (elem != null && elem.HasAttributes && elem.Attribute(attribute) != null)
                {
                    attributeValue = elem.Attribute(attribute).Value;
                }
                return attributeValue;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }
    }
}
