/*
 * Matches inventory devices and installed applications against catalog components, and resolves
 * overlaps between legacy and DCH driver components that target the same hardware. Hardware is
 * matched in two ways: by PCI IDs, where sub IDs may be wildcards, and by PnP IDs. For DCH
 * devices, the PnP IDs first have to be parsed out of their generic ID strings by GetPnpData.
 * ProcessUpdatedLegacyAndDCHComponents pairs each legacy driver with each DCH driver, tries a PCI
 * match and then a PnP match, and lets DetermineCompsForRemoval mark one side of every matched
 * pair by vendor version. The marked components are then removed from the caller's lists and their
 * release IDs reported. A PnP check also writes the parsed data back onto the DCH device objects.
 */
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.XmlModels;
using CommonHelper = Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace Torritix.Obviria.Update.Operations.Domain.Legacy_DCU.UpdatesAnalyzer
{
    /// <summary>
    /// Stateless helpers: every member is static and only the constants below are shared, so calls
    /// can happen in any order.
    /// </summary>
    public class CommonCatalogAnalyzer
    {
        /// <summary>
        /// Only components whose ComponentType equals this value, ignoring case, take part in
        /// legacy/DCH reconciliation.
        /// </summary>
        private const string COMPONENT_TYPE_DRIVER = "DRVR";
        /// <summary>
        /// Only DCH devices whose InfType equals this value, ignoring case, are used for PCI or PnP
        /// matching.
        /// </summary>
        private const string INF_TYPE_BASE = "base";
        private const string ACPI_DEVICE_ID = "ACPI";
        /// <summary>
        /// Prefix, a backslash, a letter tag, an underscore and an ID, then "&amp;", a second tag,
        /// an underscore and a product ID; for "HID\VID_ABCD&amp;PID_1234" the groups are "HID",
        /// "ABCD" and "1234".
        /// </summary>
        private const string DEVICEDATA_FORMAT1 = @"(?i)([a-z]+)\\[a-z|&]+_([0-9a-z]+)&[a-z]+_([0-9a-z]+)";
        /// <summary>
        /// Prefix, a backslash and one alphanumeric run; for "ACPI\ABC1234" the groups are "ACPI"
        /// and "ABC1234". The match is not anchored, so Regex.Match takes the first occurrence
        /// anywhere in the string.
        /// </summary>
        private const string DEVICEDATA_FORMAT2 = @"(?i)([a-z]+)\\([0-9a-z]+)(?:&\\$)*";
        /// <summary>
        /// A catalog sub ID with this value matches any inventory sub ID.
        /// </summary>
        private const string WILDCARD_ASTERISK = "*";

        /// <summary>
        /// The check is one-sided. The inventory device must have a DeviceID and a VendorID equal
        /// to the catalog's, ignoring case. A catalog sub ID that is empty or "*" accepts anything.
        /// A concrete catalog sub ID must equal the inventory's, so an inventory device without sub
        /// IDs fails against it.
        /// </summary>
        internal static bool IsPciMatch(InvColDevice inventoryDevice, ComponentDevicePciInfo pciInfo)
        {
            if (string.IsNullOrEmpty(inventoryDevice.DeviceID) || !string.Equals(inventoryDevice.DeviceID, pciInfo.DeviceID, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (string.IsNullOrEmpty(inventoryDevice.VendorID) || !string.Equals(inventoryDevice.VendorID, pciInfo.VendorID, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Example: a catalog SubDeviceID of "*" passes this check even when the inventory
            // SubDeviceID is null.
            if (!string.IsNullOrEmpty(pciInfo.SubDeviceID) && (pciInfo.SubDeviceID != WILDCARD_ASTERISK) && !string.Equals(inventoryDevice.SubDeviceID, pciInfo.SubDeviceID, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(pciInfo.SubVendorID) && (pciInfo.SubVendorID != WILDCARD_ASTERISK) && !string.Equals(inventoryDevice.SubVendorID, pciInfo.SubVendorID, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Symmetric check that returns true on the first pair of entries that match. DeviceID and
        /// VendorID must be present on both sides and equal, using current-culture case-insensitive
        /// comparison. A sub ID counts as a match if either side is empty or "*". Returns false if
        /// either list is empty.
        /// </summary>
        internal static bool IsComponentPciMatch(List<ComponentDevicePciInfo> firstComponentPCIList, List<ComponentDevicePciInfo> secondComponentPCIList)
        {
            foreach (ComponentDevicePciInfo firstListComponentPCI in firstComponentPCIList)
            {
                foreach (ComponentDevicePciInfo secondListComponentPCI in secondComponentPCIList)
                {
                    if (!string.IsNullOrEmpty(firstListComponentPCI.DeviceID) && !string.IsNullOrEmpty(secondListComponentPCI.DeviceID)
                        && string.Equals(firstListComponentPCI.DeviceID, secondListComponentPCI.DeviceID, StringComparison.CurrentCultureIgnoreCase)
                        && !string.IsNullOrEmpty(firstListComponentPCI.VendorID) && !string.IsNullOrEmpty(secondListComponentPCI.VendorID)
                        && string.Equals(firstListComponentPCI.VendorID, secondListComponentPCI.VendorID, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Example: {SubDeviceID "0A1B"} and {SubDeviceID ""} pass this check,
                        // because the empty side acts as a wildcard.
                        if (string.IsNullOrEmpty(firstListComponentPCI.SubDeviceID) || string.IsNullOrEmpty(secondListComponentPCI.SubDeviceID) 
                            || (firstListComponentPCI.SubDeviceID == WILDCARD_ASTERISK) || (secondListComponentPCI.SubDeviceID == WILDCARD_ASTERISK) 
                            || string.Equals(firstListComponentPCI.SubDeviceID, secondListComponentPCI.SubDeviceID, StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (string.IsNullOrEmpty(firstListComponentPCI.SubVendorID) || string.IsNullOrEmpty(secondListComponentPCI.SubVendorID) ||
                                (firstListComponentPCI.SubVendorID == WILDCARD_ASTERISK) || (secondListComponentPCI.SubVendorID == WILDCARD_ASTERISK) ||
                                string.Equals(firstListComponentPCI.SubVendorID, secondListComponentPCI.SubVendorID, StringComparison.CurrentCultureIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the version string to compare. DCH devices prefer Version and other devices prefer
        /// PackageVersion; a blank value or "0" counts as absent. Example: a non-DCH app with
        /// PackageVersion "0" and Version "1.2.3" yields "1.2.3". The fallback is returned even if
        /// it is also blank.
        /// </summary>
        internal static string GetIcAppVersion(InvColApplication application, bool isDCHDeviceType = false)
        {
            if (isDCHDeviceType)
            {
                return (!string.IsNullOrWhiteSpace(application.Version) && (application.Version != "0")) ? application.Version : application.PackageVersion;
            }
            return (!string.IsNullOrWhiteSpace(application.PackageVersion) && (application.PackageVersion != "0")) ? application.PackageVersion : application.Version;
        }

        internal static bool IsComponentVersionLowerOrEqual(string componentVersion, InvColApplication invColApp, bool isDCHDeviceType = false)
        {
            // True unless the comparison of the inventory version, taken first, against
            // componentVersion yields VersionLesser.
            return Versioning.VersionCompare(GetIcAppVersion(invColApp, isDCHDeviceType), componentVersion) != VersionCompareResult.VersionLesser;
        }

        /// <summary>
        /// The PnP product IDs must be present and equal first. After that, the inventory AcpiID,
        /// if set, is checked, and otherwise the inventory PnpID. Each one is compared with the
        /// catalog field of the same kind, or with the other kind when the same-kind field is
        /// blank. An inventory device with neither ID never matches.
        /// </summary>
        internal static bool IsPnPMatch(InvColDevice invDevice, ComponentDevicePnPInfo pnpInfo)
        {
            if (string.IsNullOrWhiteSpace(invDevice.PnpProductID) || string.IsNullOrWhiteSpace(pnpInfo.PnPProductID.Value) || !string.Equals(invDevice.PnpProductID, pnpInfo.PnPProductID.Value, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Only an AcpiID set on the inventory device uses this branch. If the catalog ACPIID
            // is set and differs, PNPID is not tried and the method falls through to false.
            if (!string.IsNullOrWhiteSpace(invDevice.AcpiID))
            {
                if (!string.IsNullOrWhiteSpace(pnpInfo.ACPIID.Value))
                {
                    if (string.Equals(invDevice.AcpiID, pnpInfo.ACPIID, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(pnpInfo.PNPID.Value) && string.Equals(invDevice.AcpiID, pnpInfo.PNPID, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            else if (!string.IsNullOrWhiteSpace(invDevice.PnpID))
            {
                if (!string.IsNullOrWhiteSpace(pnpInfo.PNPID.Value))
                {
                    if (string.Equals(invDevice.PnpID, pnpInfo.PNPID, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(pnpInfo.ACPIID.Value) && string.Equals(invDevice.PnpID, pnpInfo.ACPIID, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a single list combining the survivors of both input lists. The input lists are
        /// changed in place: matched components are removed from them. When either list is null or
        /// empty, the other list is returned as the same object and nothing is removed.
        /// </summary>
        internal static List<SoftwareComponent> ProcessUpdatedLegacyAndDCHComponents(List<SoftwareComponent> legacyComponents, List<SoftwareComponent> dchComponents, out List<string> removedSWBList)
        {
            List<SoftwareComponent> updatedComponentList = new List<SoftwareComponent>();
            removedSWBList = new List<string>();

            if (dchComponents?.Any() != true)
            {
                return legacyComponents;
            }
            else if (legacyComponents?.Any() != true)
            {
                return dchComponents;
            }

            // Removals are collected first and applied after the loops, because removing from the
            // driver lists while iterating them would invalidate the foreach enumerators.
            List<SoftwareComponent> legacyComponentsForRemoval = new List<SoftwareComponent>();
            List<SoftwareComponent> dchComponentsForRemoval = new List<SoftwareComponent>();

            List<SoftwareComponent> legacyDriverComponents = legacyComponents.Where(update => update.ComponentType.Value.Equals(COMPONENT_TYPE_DRIVER, StringComparison.OrdinalIgnoreCase)).ToList();
            List<SoftwareComponent> dchDriverComponents = dchComponents.Where(update => update.ComponentType.Value.Equals(COMPONENT_TYPE_DRIVER, StringComparison.OrdinalIgnoreCase)).ToList();

            // With no drivers on one side there is nothing to pair, so both lists are concatenated
            // in full, legacy first.
            if ((legacyDriverComponents?.Any() != true) || (dchDriverComponents?.Any() != true))
            {
                updatedComponentList.AddRange(legacyComponents);
                updatedComponentList.AddRange(dchComponents);

                return updatedComponentList;
            }

            // Every legacy driver is checked against every DCH driver. A component can be marked
            // in several pairings, and DetermineCompsForRemoval's Contains checks keep it in a
            // removal list once.
            foreach (SoftwareComponent legacyComponent in legacyDriverComponents)
            {
                foreach (SoftwareComponent dchComponent in dchDriverComponents)
                {
                    if (IsLegacyDCHCompPCIMatchFound(legacyComponent.SupportedDevices.Devices, dchComponent.SupportedDCHDevices.Devices))
                    {
                        DetermineCompsForRemoval(legacyComponent, dchComponent, ref dchComponentsForRemoval, ref legacyComponentsForRemoval);
                    }
                    else if (IsLegacyDCHCompPNPDevMatchFound(legacyComponent.SupportedDevices.Devices, dchComponent.SupportedDCHDevices.Devices))
                    {
                        DetermineCompsForRemoval(legacyComponent, dchComponent, ref dchComponentsForRemoval, ref legacyComponentsForRemoval);
                    }
                }
            }

            // List.Remove takes out the first element equal to each marked component.
            legacyComponentsForRemoval.ForEach(component => legacyComponents.Remove(component));
            dchComponentsForRemoval.ForEach(component => dchComponents.Remove(component));

            // Legacy release IDs come first, followed by the DCH ones.
            removedSWBList.AddRange(legacyComponentsForRemoval.Select(item => item.ReleaseID));
            removedSWBList.AddRange(dchComponentsForRemoval.Select(item => item.ReleaseID));

            updatedComponentList.AddRange(legacyComponents);
            updatedComponentList.AddRange(dchComponents);

            return updatedComponentList;
        }

        /// <summary>
        /// When the legacy VendorVersion compares as VersionGreater against the DCH one, the DCH
        /// component is marked; any other result marks the legacy component. Each marking is logged
        /// with both components' type, release ID and version, with the marked one first. The lists
        /// are modified through their references, and the ref keyword itself is not needed to reach
        /// them.
        /// </summary>
        private static void DetermineCompsForRemoval(SoftwareComponent legacyComponent, SoftwareComponent dchComponent, ref List<SoftwareComponent> dchComponentsForRemoval, ref List<SoftwareComponent> legacyComponentsForRemoval)
        {
            if (Versioning.VersionCompare(legacyComponent.VendorVersion, dchComponent.VendorVersion) == VersionCompareResult.VersionGreater)
            {
                if (!dchComponentsForRemoval.Contains(dchComponent))
                {
                    Tuple<string, string, string> dchSwbInfo = Tuple.Create(CommonHelper.DCH, dchComponent.ReleaseID, dchComponent.VendorVersion);
                    Tuple<string, string, string> legacySwbInfo = Tuple.Create(CommonHelper.LEGACY, legacyComponent.ReleaseID, legacyComponent.VendorVersion);
                    CommonHelper.Log4RemoveSWBComponents(dchSwbInfo, legacySwbInfo);
                    dchComponentsForRemoval.Add(dchComponent);
                }
            }
            else if (!legacyComponentsForRemoval.Contains(legacyComponent))
            {                
                Tuple<string, string, string> legacySwbInfo = Tuple.Create(CommonHelper.LEGACY, legacyComponent.ReleaseID, legacyComponent.VendorVersion);
                Tuple<string, string, string> dchSwbInfo = Tuple.Create(CommonHelper.DCH, dchComponent.ReleaseID, dchComponent.VendorVersion);
                CommonHelper.Log4RemoveSWBComponents(legacySwbInfo, dchSwbInfo);
                legacyComponentsForRemoval.Add(legacyComponent);
            }
        }

        internal static bool IsLegacyDCHCompPCIMatchFound(List<ComponentDevice> legacyCompDevs, List<ComponentDCHDevice> dchComponentSupportedDchDevices)
        {
            // Each element is one legacy device's PCI list, and devices with no PCI entries are
            // dropped. A match between any two device lists is enough to return true.
            List<List<ComponentDevicePciInfo>> legacyPCIDevList = legacyCompDevs.Where(item => item.PCI != null && item.PCI.Any()).Select(dev => dev.PCI).ToList();
            // DCH devices count only when their InfType is "base" and they have PCI entries.
            List<List<ComponentDevicePciInfo>> dchDevicePci = dchComponentSupportedDchDevices.Where(item => item.InfType.Equals(INF_TYPE_BASE, StringComparison.OrdinalIgnoreCase) && (item?.PCI != null) && item.PCI.Any()).Select(dev => dev.PCI).ToList();

            if (legacyPCIDevList.Count == 0 || dchDevicePci.Count == 0)
            {
                return false;
            }

            foreach (var legacyPCIDev in legacyPCIDevList)
            {
                foreach (var dchPCIDev in dchDevicePci)
                {
                    if (IsPCIDevMatchFound(legacyPCIDev, dchPCIDev))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same rules as IsComponentPciMatch, with the legacy list on the left.
        /// </summary>
        internal static bool IsPCIDevMatchFound(List<ComponentDevicePciInfo> legacyPCIDevInfoList, List<ComponentDevicePciInfo> dchPCIDevInfoList)
        {
            foreach (ComponentDevicePciInfo legacyPCIDevInfo in legacyPCIDevInfoList)
            {
                foreach (ComponentDevicePciInfo dchPCIDevInfo in dchPCIDevInfoList)
                {
                    // Example: {DeviceID "1234", VendorID "ABCD", SubDeviceID "*"} and {DeviceID
                    // "1234", VendorID "abcd", SubDeviceID "0A1B"} pass, because the IDs match
                    // ignoring case and the asterisk accepts any SubDeviceID.
                    if (!string.IsNullOrEmpty(legacyPCIDevInfo.DeviceID) && !string.IsNullOrEmpty(dchPCIDevInfo.DeviceID)
                        && string.Equals(legacyPCIDevInfo.DeviceID, dchPCIDevInfo.DeviceID, StringComparison.CurrentCultureIgnoreCase)
                        && !string.IsNullOrEmpty(legacyPCIDevInfo.VendorID) && !string.IsNullOrEmpty(dchPCIDevInfo.VendorID)
                        && string.Equals(legacyPCIDevInfo.VendorID, dchPCIDevInfo.VendorID, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(legacyPCIDevInfo.SubDeviceID) || string.IsNullOrEmpty(dchPCIDevInfo.SubDeviceID)
                            || (legacyPCIDevInfo.SubDeviceID == WILDCARD_ASTERISK) || (dchPCIDevInfo.SubDeviceID == WILDCARD_ASTERISK)
                            || string.Equals(legacyPCIDevInfo.SubDeviceID, dchPCIDevInfo.SubDeviceID, StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (string.IsNullOrEmpty(legacyPCIDevInfo.SubVendorID) || string.IsNullOrEmpty(dchPCIDevInfo.SubVendorID) ||
                                (legacyPCIDevInfo.SubVendorID == WILDCARD_ASTERISK) || (dchPCIDevInfo.SubVendorID == WILDCARD_ASTERISK) ||
                                string.Equals(legacyPCIDevInfo.SubVendorID, dchPCIDevInfo.SubVendorID, StringComparison.CurrentCultureIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Legacy devices need PnP entries. DCH devices need InfType "base" and at least one
        /// Generic string, and their PnP parts are parsed before the comparison.
        /// </summary>
        internal static bool IsLegacyDCHCompPNPDevMatchFound(List<ComponentDevice> legacyCompDevs, List<ComponentDCHDevice> dchComponentSupportedDchDevices)
        {
            List<List<ComponentDevicePnPInfo>> legacyPnpDevList = legacyCompDevs.Where(item => item.PnP != null && item.PnP.Any()).Select(dev => dev.PnP).ToList();
            List<ComponentDCHDevice> dchDevicePNP = dchComponentSupportedDchDevices.Where(item => item.InfType.Equals(INF_TYPE_BASE, StringComparison.OrdinalIgnoreCase) && (item?.Generic != null) && item.Generic.Any()).ToList();

            if (legacyPnpDevList.Count == 0 || dchDevicePNP.Count == 0)
            {
                return false;
            }

            // The parsed results are assigned to DchPnpDeviceInfo on the DCH device objects
            // themselves, so callers see the parsed data on those devices afterwards.
            List<ComponentDCHDevice> dchPnpDevList = UpdatePnpDataForDevices(dchDevicePNP);

            foreach (var legacyPnpDev in legacyPnpDevList)
            {
                foreach (var dchPnpDev in dchPnpDevList)
                {
                    if (IsPNPDevMatchFound(legacyPnpDev, dchPnpDev.DchPnpDeviceInfo))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An entry pair matches when the product IDs are equal, ignoring case. PNPID must be blank
        /// on both sides or equal, and ACPIID must be blank on both sides or equal. Example: legacy
        /// {product "1234", ACPIID "ABC", PNPID ""} matches DCH data parsed from "ACPI\ABC1234".
        /// </summary>
        internal static bool IsPNPDevMatchFound(List<ComponentDevicePnPInfo> legacyPnpDevs, List<DchPnpDeviceInfo> dchPnpDevs)
        {
            foreach (ComponentDevicePnPInfo legacyPnPInfo in legacyPnpDevs)
            {
                foreach (DchPnpDeviceInfo dchPnpInfo in dchPnpDevs)
                {
                    if (string.Equals(legacyPnPInfo.PnPProductID, dchPnpInfo.DCHPNPProductID, StringComparison.OrdinalIgnoreCase)
                        && ((string.IsNullOrWhiteSpace(legacyPnPInfo.PNPID) && string.IsNullOrWhiteSpace(dchPnpInfo.DCHPNPID)) || string.Equals(legacyPnPInfo.PNPID, dchPnpInfo.DCHPNPID, StringComparison.OrdinalIgnoreCase))
                        && ((string.IsNullOrWhiteSpace(legacyPnPInfo.ACPIID) && string.IsNullOrWhiteSpace(dchPnpInfo.DCHACPIID)) || string.Equals(legacyPnPInfo.ACPIID, dchPnpInfo.DCHACPIID, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills each device's DchPnpDeviceInfo and returns a new list that holds the same device
        /// objects, in the same order.
        /// </summary>
        internal static List<ComponentDCHDevice> UpdatePnpDataForDevices(List<ComponentDCHDevice> dchPnpDevs)
        {
            List<ComponentDCHDevice> updatedDevices = new List<ComponentDCHDevice>();

            foreach (ComponentDCHDevice dchDevice in dchPnpDevs)
            {
                dchDevice.DchPnpDeviceInfo = RetrievePnPDataFromGenericString(dchDevice);
                updatedDevices.Add(dchDevice);
            }
            return updatedDevices;
        }
        
        /// <summary>
        /// Produces one entry for each Generic string, in the same order, including empty entries
        /// for strings that match neither pattern.
        /// </summary>
        private static List<DchPnpDeviceInfo> RetrievePnPDataFromGenericString(ComponentDCHDevice device)
        {
            List<DchPnpDeviceInfo> dchPnpDeviceInfoList = new List<DchPnpDeviceInfo>();

            foreach (string genericId in device.Generic)
            {
                DchPnpDeviceInfo dchPnpDeviceInfo = GetPnpData(genericId);
                dchPnpDeviceInfoList.Add(dchPnpDeviceInfo);
            }

            return dchPnpDeviceInfoList;
        }

        /// <summary>
        /// FORMAT1 is tried first. If it fails, FORMAT2 is tried, and then only ACPI-prefixed IDs
        /// with a run of 7 or 8 characters are split. In every other case the returned object has
        /// its fields left unset. A new Regex is built on every call.
        /// </summary>
        internal static DchPnpDeviceInfo GetPnpData(string genericID) 
        {
            var dchDeviceData = new DchPnpDeviceInfo();
            var regex = new Regex(DEVICEDATA_FORMAT1);
            var match = regex.Match(genericID);
            if (match.Success)
            {
                // Contains is ordinal and case-sensitive, so only an upper-case "ACPI" prefix
                // takes this branch, even though the pattern itself ignores case. Example:
                // "HID\VID_ABCD&PID_1234" takes the else branch and gives PNPID "ABCD" and product
                // "1234".
                if (match.Groups[1].Value.Contains(ACPI_DEVICE_ID))
                {
                    dchDeviceData.DCHACPIID = match.Groups[2].Value;
                    dchDeviceData.DCHPNPProductID = match.Groups[3].Value;
                }
                else
                {
                    dchDeviceData.DCHPNPID = match.Groups[2].Value;
                    dchDeviceData.DCHPNPProductID = match.Groups[3].Value;
                }
            }
            else
            {
                regex = new Regex(DEVICEDATA_FORMAT2);
                match = regex.Match(genericID);
                if (match.Success)
                {
                    if (match.Groups[1].Value.Contains(ACPI_DEVICE_ID))
                    {
                        var data = match.Groups[2].Value;
                        // Example: "ABC1234" splits into ACPIID "ABC" and product "1234", and
                        // "ABCD1234" splits into "ABCD" and "1234". The product ID is always the
                        // last four characters.
                        if (data.Length == 7)
                        {
                            dchDeviceData.DCHACPIID = data.Substring(0, 3);
                            dchDeviceData.DCHPNPProductID = data.Substring(3, 4);
                        }
                        else if (data.Length == 8)
                        {
                            dchDeviceData.DCHACPIID = data.Substring(0, 4);
                            dchDeviceData.DCHPNPProductID = data.Substring(4, 4);
                        }
                    }
                }
            }

            return dchDeviceData;
        }

        /// <summary>
        /// True only when InboxDriver equals "true" under current-culture case-insensitive
        /// comparison; null or any other text gives false.
        /// </summary>
        internal static bool IsInboxDriver(InvColApplication invApp)
        {
            return string.Equals(invApp.InboxDriver, "true", StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
