/*
 * Matches catalog DCH components against inventory devices and prunes catalog components that
 * cover the same device. IsInventoryNewerThanDCHCatalog and IsComponentADchDeviceUpdate both pair
 * each supported DCH device of a component with inventory data. They match by PCI info or by INF
 * type (base generic hardware IDs, component class ID, extension ID or app package family name),
 * then compare against the inventory application of the same component type.
 * IsComponentADchDeviceUpdate returns a ComponentDeviceUpdateResult and also appends matched
 * inventory devices to the component's PnPGroups. RemoveDCHCompsPrevVersions compares components
 * pairwise through IsLatestDchComponent and GetComponentForRemoval and removes the losers from the
 * list it was given. When no catalog device pair matches, IsSameInventoryDeviceMapped falls back
 * to the PnPGroups contents, so devices added there by the update pass can make two components
 * count as duplicates.
 */
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.XmlModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations.Domain.Legacy_DCU.UpdatesAnalyzer
{
    /// <summary>
    /// Stateless static helpers; the only shared mutable data are the SoftwareComponent objects
    /// (PnPGroups and the component list) passed in by callers.
    /// </summary>
    public class DchDupCatalogAnalyzer
    {
        /// <summary>
        /// Info-level log for PnPGroups additions and duplicate detection; the detailed matching
        /// steps go to Trace instead.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DchDupCatalogAnalyzer));
        /// <summary>
        /// INF type names; every comparison against ComponentDCHDevice.InfType in the match checks
        /// ignores case.
        /// </summary>
        private const string INF_TYPE_BASE = "Base";
        private const string INF_TYPE_COMPONENT = "Component";
        private const string INF_TYPE_EXTENSION = "Extension";
        private const string INF_TYPE_APP = "App";
        /// <summary>
        /// Read with DateTime.ParseExact under the invariant culture, so the offset part must carry
        /// the colon form that zzz expects.
        /// </summary>
        private const string TIME_STAMP_FORMAT = "yyyy-MM-ddTHH:mm:sszzz"; //1900-01-01T00:00:00-05:00       


        /// <summary>
        /// Returns true at the first supported-device/inventory-device pair that matches and
        /// already has an inventory application of the same component type that passes
        /// CommonCatalogAnalyzer.IsComponentVersionLowerOrEqual against the catalog version;
        /// returns false when no pair qualifies.
        /// </summary>
        internal static bool IsInventoryNewerThanDCHCatalog(SoftwareComponent catalogComponent, List<InvColDevice> inventoryDevices)
        {
            Trace.WriteLine("Determining if " + catalogComponent.ReleaseID + " is already installed or not.");
            foreach (var supportedComponent in catalogComponent.SupportedDCHDevices.Devices)
            {
                foreach (InvColDevice invDevice in inventoryDevices)
                {
                    // PCI match works only with DCH BASE devices
                    if (supportedComponent.InfType.Equals(INF_TYPE_BASE, StringComparison.OrdinalIgnoreCase) &&
                        supportedComponent?.PCI != null && supportedComponent.PCI.Any())
                    {
                        foreach (ComponentDevicePciInfo pci in supportedComponent.PCI)
                        {
                            if (CommonCatalogAnalyzer.IsPciMatch(invDevice, pci))
                            {
                                Trace.WriteLine("PCI device match found for device id:" + invDevice.DeviceID + " vendor id:" + invDevice.VendorID + ".");

                                // A PCI hit alone does not end the search; the loop goes on to the
                                // remaining PCI entries and inventory devices when the version
                                // test fails.
                                if (IsDCHComponentNotApplicable(supportedComponent, invDevice))
                                {
                                    Trace.WriteLine("Component type and version match found.");
                                    return true;
                                }
                            }
                        }
                    }
                    else if (IsInfTypeDeviceIdMatch(supportedComponent, invDevice) && IsDCHComponentNotApplicable(supportedComponent, invDevice))
                    {
                        Trace.WriteLine("Component type and version match found.");
                        return true;
                    }
                }
            }

            Trace.WriteLine("Inf type match not found or higher version found for " + catalogComponent.ReleaseID + ".");
            return false;
        }

        /// <summary>
        /// True when any application on the inventory device has a non-empty ComponentType equal,
        /// ignoring case, to the catalog one and passes the shared version test; a device with no
        /// applications yields false.
        /// </summary>
        private static bool IsDCHComponentNotApplicable(ComponentDCHDevice supportedComponent, InvColDevice invDevice)
        {
            foreach (InvColApplication invApp in invDevice.DeviceApplications)
            {
                if (!String.IsNullOrEmpty(invApp.ComponentType) && String.Equals(invApp.ComponentType, supportedComponent.ComponentType, StringComparison.OrdinalIgnoreCase)
                    && CommonCatalogAnalyzer.IsComponentVersionLowerOrEqual(supportedComponent.Version, invApp, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each check first tests its own InfType constant, so for one catalog device at most one
        /// of the four can succeed; they are tried in base, component, extension, app order.
        /// </summary>
        private static bool IsInfTypeDeviceIdMatch(ComponentDCHDevice componentSupportedDCHDevice, InvColDevice invDevice)
        {
            if (BaseDeviceMatchCheck(componentSupportedDCHDevice, invDevice)
                || ComponentDeviceMatchCheck(componentSupportedDCHDevice, invDevice)
                || ExtensionDeviceMatchCheck(componentSupportedDCHDevice, invDevice)
                || AppDeviceMatchCheck(componentSupportedDCHDevice, invDevice))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the single HardwareID first and then the HardwareIDs list. Example: Generic
        /// ["A","B"] against HardwareIDs ["b","C"] intersects on "B" because the comparer ignores
        /// case.
        /// </summary>
        internal static bool BaseDeviceMatchCheck(ComponentDCHDevice componentSupportedDCHDevice, InvColDevice invDevice)
        {
            if (componentSupportedDCHDevice.InfType.Equals(INF_TYPE_BASE, StringComparison.OrdinalIgnoreCase))
            {
                if (componentSupportedDCHDevice?.Generic != null)
                {
                    if (!string.IsNullOrWhiteSpace(invDevice?.HardwareID))
                    {
                        if (componentSupportedDCHDevice.Generic.Any(
                            item => string.Equals(item, invDevice.HardwareID, StringComparison.OrdinalIgnoreCase)))
                        {
                            Trace.WriteLine("Base device match found with inventory HardwareID " + invDevice.HardwareID + ".");
                            return true;
                        }
                    }
                }

                // Runs even when HardwareID was blank or matched nothing, so a device found only
                // through its HardwareIDs list still counts.
                if (componentSupportedDCHDevice?.Generic != null)
                {
                    if (invDevice?.HardwareIDs != null)
                    {
                        if (componentSupportedDCHDevice.Generic.Intersect(invDevice.HardwareIDs, StringComparer.OrdinalIgnoreCase).Any())
                        {
                            Trace.WriteLine("Base device match found with inventory HardwareIDs.");
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses string.Equals without a comparison type, so class IDs must match in case as well,
        /// unlike the base, extension and app checks.
        /// </summary>
        internal static bool ComponentDeviceMatchCheck(ComponentDCHDevice componentSupportedDCHDevice, InvColDevice invDevice)
        {
            if (componentSupportedDCHDevice.InfType.Equals(INF_TYPE_COMPONENT, StringComparison.OrdinalIgnoreCase))
            {
                if (componentSupportedDCHDevice?.Generic != null)
                {
                    if (!string.IsNullOrWhiteSpace(invDevice?.SoftwareComponentClassID))
                    {
                        if (componentSupportedDCHDevice.Generic.Any(
                            item => string.Equals(item, invDevice.SoftwareComponentClassID)))
                        {
                            Trace.WriteLine("Component device match found with inventory SoftwareComponentClassID " +
                                        invDevice.SoftwareComponentClassID + ".");
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An extension device matches when its Id equals the inventory ExtensionID ignoring case;
        /// a null Id or blank ExtensionID gives false.
        /// </summary>
        internal static bool ExtensionDeviceMatchCheck(ComponentDCHDevice componentSupportedDCHDevice, InvColDevice invDevice)
        {
            if (componentSupportedDCHDevice.InfType.Equals(INF_TYPE_EXTENSION, StringComparison.OrdinalIgnoreCase) && componentSupportedDCHDevice != null && componentSupportedDCHDevice.Id != null)
            {
                if (!string.IsNullOrWhiteSpace(invDevice?.ExtensionID))
                {
                    if (componentSupportedDCHDevice.Id.Equals(invDevice.ExtensionID, StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.WriteLine("Extension device match found with inventory ExtensionID " +
                                        invDevice.ExtensionID + ".");
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An app device matches when its Id equals the inventory PackageFamilyName ignoring case;
        /// a null Id or blank name gives false.
        /// </summary>
        internal static bool AppDeviceMatchCheck(ComponentDCHDevice componentSupportedDCHDevice, InvColDevice invDevice)
        {
            if (componentSupportedDCHDevice.InfType.Equals(INF_TYPE_APP, StringComparison.OrdinalIgnoreCase) && componentSupportedDCHDevice != null && componentSupportedDCHDevice.Id != null)
            {
                if (!string.IsNullOrWhiteSpace(invDevice?.PackageFamilyName))
                {
                    if (componentSupportedDCHDevice.Id.Equals(invDevice.PackageFamilyName, StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.WriteLine("Application match found with inventory PackageFamilyName " +
                                        invDevice.PackageFamilyName + ".");
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the component's supported DCH devices and returns at the first one that yields an
        /// update. With compareVersion false, a matching component type alone is enough. Otherwise
        /// the inventory version must be lower than or equal to the catalog version. When nothing
        /// qualifies, the result returned has IsUpdate unset.
        /// </summary>
        internal static ComponentDeviceUpdateResult IsComponentADchDeviceUpdate(InvColDevice inventoryDevice, SoftwareComponent softwareComponent, bool compareVersion = true)
        {
            try
            {
                bool isDchDeviceFound = false;
                ComponentDeviceUpdateResult retVal = new ComponentDeviceUpdateResult();
                // retVal is reassigned per device, so the value returned after the loop reflects
                // the last device that reached an assignment, not an accumulation.
                foreach (ComponentDCHDevice componentDchDevice in softwareComponent.SupportedDCHDevices.Devices)
                {
                    // Only base devices with a non-empty PCI list take this branch; base devices
                    // without PCI entries reach BaseGeneric through the else-if below.
                    if (componentDchDevice.InfType.Equals(INF_TYPE_BASE, StringComparison.OrdinalIgnoreCase) && componentDchDevice != null && componentDchDevice.PCI.Any())
                    {
                        // The PCI pass is done first and its result is what this branch returns;
                        // the generic check that follows only records the device in PnPGroups.
                        retVal = FindPCIDeviceMatch(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);

                        // The trailing isDchDeviceFound accepts an equal version. Example: catalog
                        // 2.0 with inventory 2.0 gives applicable false but equal true, so it
                        // passes, while inventory 3.0 gives false for both.
                        if (FindInfTypeDeviceMatch(componentDchDevice, inventoryDevice, out DchDeviceMatchType matchType)
                            && matchType == DchDeviceMatchType.BaseGeneric
                            && (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isDchDeviceFound) || isDchDeviceFound))
                        {
                            if (componentDchDevice?.Generic != null)
                            {
                                if (inventoryDevice?.HardwareIDs != null)
                                {
                                    // The intersected ID is only tested for null here; it tells
                                    // whether the match came from the HardwareIDs list.
                                    string hardwareId = componentDchDevice.Generic.Intersect(inventoryDevice.HardwareIDs, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
                                    if (hardwareId != null && softwareComponent.PnPGroups != null)
                                    {
                                        // Duplicate detection relies on InvColDevice.Equals, so
                                        // one inventory device is added once per component.
                                        if (!softwareComponent.PnPGroups.Any(device => device.Equals(inventoryDevice)))
                                        {
                                            _Logger.Info("Adding inventoryDevice " + inventoryDevice.PnpID + "_" + inventoryDevice.AcpiID + "_" + inventoryDevice.PnpProductID + " to SWC #" + softwareComponent.ReleaseID);
                                            softwareComponent.PnPGroups?.Add(inventoryDevice);
                                        }
                                    }
                                }
                            }
                            Trace.WriteLine("[" + softwareComponent.ReleaseID + "] found a base generic device match.");
                        }

                        // A generic-only match on a PCI-bearing base device never produces an
                        // update result; the loop moves on to the next supported device.
                        if (retVal.IsUpdate)
                        {
                            return retVal;
                        }
                    }
                    else if (FindInfTypeDeviceMatch(componentDchDevice, inventoryDevice, out DchDeviceMatchType infMatchType))
                    {
                        switch (infMatchType)
                        {
                            case DchDeviceMatchType.BasePCI:
                                _Logger.Info("[" + softwareComponent.ReleaseID + "] is encountered an error.");
                                return retVal;
                            case DchDeviceMatchType.Component:
                                // Records the inventory class ID and the first Generic entry equal
                                // to it, using the same case-sensitive comparison as
                                // ComponentDeviceMatchCheck.
                                if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isDchDeviceFound) || isDchDeviceFound)
                                {
                                    retVal = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);
                                    retVal.DchDeviceMatchType = DchDeviceMatchType.Component;
                                    retVal.ICSoftwareComponentClassID = inventoryDevice.SoftwareComponentClassID;
                                    retVal.CatalogDchComponentDeviceGenericID =
                                        componentDchDevice.Generic.FirstOrDefault(generic =>
                                            inventoryDevice.SoftwareComponentClassID.Equals(generic));
                                    Trace.WriteLine("[" + softwareComponent.ReleaseID + "] found a component device match.");
                                    return retVal;
                                }

                                break;
                            // The match may have come from HardwareID or from HardwareIDs; the
                            // fields are first filled from HardwareID and then overwritten below
                            // with the intersected ID when the list overlaps.
                            case DchDeviceMatchType.BaseGeneric:
                                if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isDchDeviceFound) || isDchDeviceFound)
                                {
                                    retVal = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);
                                    retVal.DchDeviceMatchType = DchDeviceMatchType.BaseGeneric;
                                    retVal.ICHardwareID = inventoryDevice.HardwareID;
                                    retVal.CatalogDchBaseDeviceGenericID =
                                        componentDchDevice.Generic.FirstOrDefault(generic =>
                                            inventoryDevice.HardwareID.Equals(generic, StringComparison.OrdinalIgnoreCase));

                                    if (componentDchDevice?.Generic != null)
                                    {
                                        if (inventoryDevice?.HardwareIDs != null)
                                        {
                                            string hardwareId = componentDchDevice?.Generic.Intersect(inventoryDevice.HardwareIDs, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
                                            if (hardwareId != null)
                                            {
                                                retVal.ICHardwareID = hardwareId;
                                                // Both the inventory side and the catalog side get
                                                // the same intersected ID, because the intersection
                                                // value comes from the Generic list.
                                                retVal.CatalogDchBaseDeviceGenericID = hardwareId;

                                                // Mirrors the PCI branch: the matched inventory
                                                // device is added to PnPGroups so later duplicate
                                                // pruning can see which components share it.
                                                if (softwareComponent.PnPGroups != null)
                                                {
                                                    if (!softwareComponent.PnPGroups.Any(device => device.Equals(inventoryDevice)))
                                                    {
                                                        _Logger.Info("Adding inventoryDevice " + inventoryDevice.PnpID + "_" + inventoryDevice.AcpiID + "_" + inventoryDevice.PnpProductID + " to SWC #" + softwareComponent.ReleaseID);
                                                        softwareComponent.PnPGroups?.Add(inventoryDevice);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    Trace.WriteLine("[" + softwareComponent.ReleaseID + "] found a base generic device match.");
                                    return retVal;
                                }

                                break;
                            // Records the inventory ExtensionID against the catalog device Id that
                            // matched it.
                            case DchDeviceMatchType.Extension:
                                if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isDchDeviceFound) || isDchDeviceFound)
                                {
                                    retVal = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);
                                    retVal.DchDeviceMatchType = DchDeviceMatchType.Extension;
                                    retVal.ICExtensionID = inventoryDevice.ExtensionID;
                                    retVal.CatalogDchExtensionID = componentDchDevice.Id;
                                    Trace.WriteLine("[" + softwareComponent.ReleaseID + "] found a extension device match.");
                                    return retVal;
                                }

                                break;
                            // Records the inventory PackageFamilyName against the catalog device
                            // Id that matched it.
                            case DchDeviceMatchType.Appx:
                                if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out isDchDeviceFound) || isDchDeviceFound)
                                {
                                    retVal = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);
                                    retVal.DchDeviceMatchType = DchDeviceMatchType.Appx;
                                    retVal.ICPackageFamilyName = inventoryDevice.PackageFamilyName;
                                    retVal.CatalogDchAppxID = componentDchDevice.Id;
                                    Trace.WriteLine("[" + softwareComponent.ReleaseID + "] found a appx device match.");
                                    return retVal;
                                }

                                break;
                        }

                        // Reached when the type matched but the version test failed; the loop
                        // continues with the next supported device.
                        _Logger.Info(string.Format("{0} in [{1}] is not a DCH device update.", infMatchType,
                            softwareComponent.ReleaseID));
                    }
                }

                // Returns whatever retVal was last assigned, typically a result with IsUpdate
                // unset, either freshly created or from a PCI pass without an update.
                return retVal;
            }
            catch (Exception ex)
            {
                // Traces and rethrows with the bare throw so the original stack trace is kept.
                Trace.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Checks every PCI entry without stopping at the first hit; each hit rebuilds the result
        /// from the same component and inventory device. A result with IsUpdate unset is returned
        /// when none qualifies.
        /// </summary>
        private static ComponentDeviceUpdateResult FindPCIDeviceMatch(SoftwareComponent softwareComponent,
             ComponentDCHDevice componentDchDevice, InvColDevice inventoryDevice, bool compareVersion)
        {
            ComponentDeviceUpdateResult pciUpdateResult = new ComponentDeviceUpdateResult();
            foreach (ComponentDevicePciInfo pci in componentDchDevice.PCI)
            {
                if (CommonCatalogAnalyzer.IsPciMatch(inventoryDevice, pci))
                {
                    if (IsDCHComponentApplicable(componentDchDevice, inventoryDevice, compareVersion, out bool isDchDeviceFound) || isDchDeviceFound)
                    {
                        pciUpdateResult = SetComponentDeviceUpdateResultValues(softwareComponent, componentDchDevice, inventoryDevice, compareVersion);
                        pciUpdateResult.IsPciInfoMatch = true;
                        pciUpdateResult.DchDeviceMatchType = DchDeviceMatchType.BasePCI;
                        // Human-readable summary of the inventory device, vendor, sub-device and
                        // sub-vendor IDs, stored for reporting.
                        pciUpdateResult.ICPCIInfo = $"PCI device ID:" +
                            inventoryDevice.DeviceID + ", Vendor ID:" + inventoryDevice.VendorID + ", Sub device ID:" + inventoryDevice.SubDeviceID + ", Sub vendor ID:" + inventoryDevice.SubVendorID;
                        Trace.WriteLine("[" + softwareComponent.ReleaseID + "] found a PCI device match. " + pciUpdateResult.ICPCIInfo);
                    }
                }
            }

            return pciUpdateResult;
        }

        /// <summary>
        /// The first inventory application with a non-empty, case-insensitively equal ComponentType
        /// decides the outcome. Example: catalog 1.3 with inventory 1.2 returns true and the flag
        /// stays false, inventory 1.3 returns false with the flag true, and inventory 1.4 returns
        /// false for both. No application of that type gives false and false.
        /// </summary>
        private static bool IsDCHComponentApplicable(ComponentDCHDevice componentDchDevice, InvColDevice inventoryDevice, bool isVersionConsidered, out bool isInventoryEqualVersion)
        {
            isInventoryEqualVersion = false;
            foreach (InvColApplication invColApp in inventoryDevice.DeviceApplications)
            {
                if (!String.IsNullOrEmpty(invColApp.ComponentType))
                {
                    // Computed for every typed application before the type filter, but used only
                    // once the type matches.
                    string invColAppVersion = CommonCatalogAnalyzer.GetIcAppVersion(invColApp, isDCHDeviceType: true);

                    bool isInboxDriver = CommonCatalogAnalyzer.IsInboxDriver(invColApp);

                    bool isAppComponentTypeMatched = String.Equals(invColApp.ComponentType, componentDchDevice.ComponentType, StringComparison.OrdinalIgnoreCase);

                    if (!isAppComponentTypeMatched)
                    {
                        continue;
                    }

                    // When versions are ignored or the inventory driver is an inbox driver, a type
                    // match alone makes the component applicable and the equal-version flag stays
                    // false.
                    if (!isVersionConsidered || isInboxDriver)
                    {
                        return isAppComponentTypeMatched;
                    }

                    bool isVersionLower =
                                                    Versioning.VersionCompare(invColAppVersion, componentDchDevice.Version) == VersionCompareResult.VersionLesser;

                    // The out flag lets callers treat an equal version as a match even though the
                    // return value is reserved for a strictly lower inventory version.
                    isInventoryEqualVersion = (Versioning.VersionCompare(invColAppVersion, componentDchDevice.Version) == VersionCompareResult.VersionEqual) && isAppComponentTypeMatched;

                    return isAppComponentTypeMatched && isVersionLower;
                }
            }
            return false;
        }
        /// <summary>
        /// Runs the same four checks as IsInfTypeDeviceIdMatch in the same order and reports which
        /// one matched; the out value is Unknown and the method returns false when none does.
        /// </summary>
        private static bool FindInfTypeDeviceMatch(ComponentDCHDevice componentDchDevice, InvColDevice inventoryDevice, out DchDeviceMatchType dchInfType)
        {
            if (BaseDeviceMatchCheck(componentDchDevice, inventoryDevice))
            {
                dchInfType = DchDeviceMatchType.BaseGeneric;
            }
            else if (ComponentDeviceMatchCheck(componentDchDevice, inventoryDevice))
            {
                dchInfType = DchDeviceMatchType.Component;
            }
            else if (ExtensionDeviceMatchCheck(componentDchDevice, inventoryDevice))
            {
                dchInfType = DchDeviceMatchType.Extension;
            }
            else if (AppDeviceMatchCheck(componentDchDevice, inventoryDevice))
            {
                dchInfType = DchDeviceMatchType.Appx;
            }
            else
            {
                dchInfType = DchDeviceMatchType.Unknown;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds a fresh result with IsUpdate set. The inventory version and display name come
        /// from the first entry in DeviceApplications, which can differ from the application that
        /// passed the type and version test. Callers only get here after that test found an
        /// application, so the list is not empty.
        /// </summary>
        private static ComponentDeviceUpdateResult SetComponentDeviceUpdateResultValues(SoftwareComponent softwareComponent, ComponentDCHDevice componentDchDevice, InvColDevice inventoryDevice, bool compareVersion)
        {
            ComponentDeviceUpdateResult componentDeviceUpdateResult = new ComponentDeviceUpdateResult();
            string icAppVersion = CommonCatalogAnalyzer.GetIcAppVersion(inventoryDevice.DeviceApplications.FirstOrDefault(), isDCHDeviceType: true);
            componentDeviceUpdateResult.IsUpdate = true;
            componentDeviceUpdateResult.CatalogDeviceComponentID = componentDchDevice.ComponentID;
            componentDeviceUpdateResult.ICDevName = inventoryDevice.DeviceApplications.FirstOrDefault().Display;
            componentDeviceUpdateResult.ICVersion = icAppVersion;
            componentDeviceUpdateResult.CatalogName = softwareComponent.Name.Display;
            componentDeviceUpdateResult.CatalogVersion = componentDchDevice.Version;
            componentDeviceUpdateResult.ICComponentID = inventoryDevice.ComponentID;
            return componentDeviceUpdateResult;
        }

        /// <summary>
        /// True only when the first timestamp is strictly later. An unparsable first value gives
        /// false, and an unparsable second value with a valid first gives true. Only
        /// FormatException is caught, so other parse exceptions still propagate.
        /// </summary>
        private static bool IsTimeStampLatest(string firstCompTimeStamp, string secondCompTimeStamp)
        {
            DateTime firstDateTime;
            try
            {
                firstDateTime = DateTime.ParseExact(firstCompTimeStamp, TIME_STAMP_FORMAT, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return false;
            }

            DateTime secondDateTime;
            try
            {
                secondDateTime = DateTime.ParseExact(secondCompTimeStamp, TIME_STAMP_FORMAT, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return true;
            }

            return DateTime.Compare(firstDateTime, secondDateTime) > 0;
        }

        /// <summary>
        /// compareResult is the first component's vendor version compared with the second's.
        /// Without a device match, both components are kept. An equal version removes the first,
        /// and a greater version removes the second. Any other result, including a lesser first
        /// version, is settled by timestamp, so a newer first timestamp still removes the second.
        /// </summary>
        internal static SoftwareComponent GetComponentForRemoval(SoftwareComponent firstDchComponent, SoftwareComponent secondDchComponent, VersionCompareResult compareResult, bool isMatchFound)
        {
            // Return null to ignore the component for removal,
            if (!isMatchFound)
            {
                return null;
            }

            // Assuming both components list the same device,
            // Remove the first component.
            if (compareResult == VersionCompareResult.VersionEqual)
            {
                return firstDchComponent;
            }

            // firstDchComponent is latest component,
            // Remove the second component.
            else if (compareResult == VersionCompareResult.VersionGreater)
            {
                return secondDchComponent;
            }
            else
            {
                if (IsTimeStampLatest(firstDchComponent.Timestamp, secondDchComponent.Timestamp))
                {
                    return secondDchComponent;
                }
                else
                {
                    return firstDchComponent;
                }
            }
        }

        /// <summary>
        /// Compares every later component with each earlier one that is still kept, marks the loser
        /// of each matching pair and removes all losers at the end. Example: A 1.0, B 2.0 and C 2.0
        /// sharing a device. A versus B is lesser, so the timestamps decide; if A's is older, A is
        /// removed. B versus C is equal, so B goes, leaving [C].
        /// </summary>
        internal static void RemoveDCHCompsPrevVersions(List<SoftwareComponent> dchComponents, bool report,  out List<SoftwareComponent> updatedDCHComponents, out List<string> removedDCHSWBReleaseIDs)
        {
            string reportMessage = string.Empty;
            removedDCHSWBReleaseIDs = new List<string>();
            // With report false, only the removal itself happens; neither the header nor the
            // per-pair removal logs are written.
            if (report)
            {
                reportMessage = "Eliminating redundant/obsolete DCH package versions ...";
                AddReportMessage(reportMessage);
                _Logger.Info(reportMessage);
            }

            updatedDCHComponents = new List<SoftwareComponent>();
            List<SoftwareComponent> compsToRemove = new List<SoftwareComponent>();
            VersionCompareResult compareResult;
            bool isMatchFound;
            SoftwareComponent compToRemove;
            for (int component1Index = 0; component1Index < dchComponents.Count; component1Index++)
            {
                // Components already marked for removal are skipped as the outer item, so a loser
                // never removes another component later.
                if (!compsToRemove.Contains(dchComponents[component1Index]))
                {
                    for (int component2Index = component1Index + 1; component2Index < dchComponents.Count; component2Index++)
                    {
                        // Marked components are also skipped as the inner item, so each later
                        // comparison is between two survivors.
                        if (!compsToRemove.Contains(dchComponents[component2Index]))
                        {
                            compareResult = IsLatestDchComponent(dchComponents[component1Index], dchComponents[component2Index], out isMatchFound);
                            compToRemove = GetComponentForRemoval(dchComponents[component1Index], dchComponents[component2Index], compareResult, isMatchFound);
                            if (compToRemove != null)
                            {
                                if (report)
                                {
                                    Tuple<string, string, string> removedDCHPkg = Tuple.Create(Utils.DCH, compToRemove.ReleaseID, compToRemove.VendorVersion);
                                    Tuple<string, string, string> swbPkgToRemove2 = Tuple.Create(Utils.DCH, dchComponents[component2Index].ReleaseID, dchComponents[component2Index].VendorVersion);
                                    Tuple<string, string, string> swbPkgToRemove1 = Tuple.Create(Utils.DCH, dchComponents[component1Index].ReleaseID, dchComponents[component1Index].VendorVersion);
                                    // The removed package is logged against the other member of
                                    // the pair, the one that stays.
                                    if (compToRemove.Equals(dchComponents[component1Index]))
                                    {
                                        Utils.Log4RemoveSWBComponents(removedDCHPkg, swbPkgToRemove2);
                                    }
                                    else
                                    {
                                        Utils.Log4RemoveSWBComponents(removedDCHPkg, swbPkgToRemove1);
                                    }
                                }

                                // Guards against adding the same component twice to the removal
                                // list.
                                if (!compsToRemove.Contains(compToRemove))
                                {
                                    compsToRemove.Add(compToRemove);
                                }

                                // Once the outer component is marked, comparing it with further
                                // components is pointless, so the inner loop stops.
                                if (compToRemove.Equals(dchComponents[component1Index]))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Removal happens after both loops so the indexes used above stay valid; List.Remove
            // takes out the first element equal to each loser.
            compsToRemove.ForEach(component =>
            {
                dchComponents.Remove(component);
            });

            // Release IDs are listed in the order the components were marked.
            removedDCHSWBReleaseIDs = compsToRemove.Select(item => item.ReleaseID).ToList<string>();
            // The out list is the same list instance passed in, now without the removed
            // components.
            updatedDCHComponents = dchComponents;
        }

        /// <summary>
        /// Every path returns the comparison of the two components' vendor versions; the device
        /// checks only set isMatchFlag. InfType and ComponentType are compared with ==, so they
        /// must match in case as well. The three checks are PCI overlap for base devices, shared
        /// Generic IDs and equal Id.
        /// </summary>
        private static VersionCompareResult CompareDCHDevices(ComponentDCHDevice firstComponentDevice, ComponentDCHDevice secondComponentDevice,  SoftwareComponent firstComponent,
          SoftwareComponent secondComponent, out bool isMatchFlag)
        {
            VersionCompareResult compareResult = VersionCompareResult.VersionEqual;
           
            isMatchFlag = false;
            compareResult = Versioning.VersionCompare(firstComponent.VendorVersion, secondComponent.VendorVersion);

            if (firstComponentDevice.InfType == secondComponentDevice.InfType && firstComponentDevice.ComponentType == secondComponentDevice.ComponentType)
            {
                if (String.Equals(firstComponentDevice.InfType, INF_TYPE_BASE, StringComparison.OrdinalIgnoreCase) &&
                    firstComponentDevice.PCI.Count != 0 && secondComponentDevice.PCI.Count != 0)
                {
                    if (CommonCatalogAnalyzer.IsComponentPciMatch(firstComponentDevice.PCI,
                            secondComponentDevice.PCI))
                    {
                        isMatchFlag = true;
                        // With unequal versions there is no need to look further once a match is
                        // known, so it returns early; with equal versions the remaining checks
                        // run, which leaves the flag and the result unchanged.
                        if (compareResult != VersionCompareResult.VersionEqual)
                        {
                            return compareResult;
                        }
                    }
                }

                // Any shared Generic entry, ignoring case, counts as a match whatever the INF
                // type.
                if (firstComponentDevice.Generic.Any(
                    genericID => secondComponentDevice.Generic.Contains(genericID, StringComparer.OrdinalIgnoreCase)))
                {
                    isMatchFlag = true;
                    if (compareResult != VersionCompareResult.VersionEqual)
                    {
                        return compareResult;
                    }                    
                }

                if (!string.IsNullOrEmpty(firstComponentDevice.Id) && !string.IsNullOrEmpty(secondComponentDevice.Id) &&
                    string.Equals(firstComponentDevice.Id, secondComponentDevice.Id, StringComparison.OrdinalIgnoreCase))
                {
                    isMatchFlag = true;                    
                    return compareResult;
                }
            }

            return compareResult;
        }

        
        /// <summary>
        /// Tries every device pair of the two components. The first matching pair with unequal
        /// vendor versions returns immediately. Pairs that match with equal versions only set
        /// isMatchFound. With no match at all, it reports VersionEqual and isMatchFound false,
        /// which GetComponentForRemoval treats as keeping both.
        /// </summary>
        internal static VersionCompareResult IsLatestDchComponent(SoftwareComponent firstComponent, SoftwareComponent secondComponent, out bool isMatchFound)
        {
            isMatchFound = false;

            foreach (ComponentDCHDevice firstComponentDevice in firstComponent.SupportedDCHDevices.Devices)
            {
                foreach (ComponentDCHDevice secondComponentDevice in secondComponent.SupportedDCHDevices.Devices)
                {
                    VersionCompareResult compareResult = CompareDCHDevices(firstComponentDevice, secondComponentDevice,
                        firstComponent, secondComponent, out var tempIsMatchFlag);
                    if (tempIsMatchFlag && compareResult != VersionCompareResult.VersionEqual)
                    {
                        isMatchFound = true;
                        return compareResult;
                    }

                    if (tempIsMatchFlag)
                    {
                        isMatchFound = true;
                    }
                }
            }

            // Fallback for components whose catalog devices never overlap but which were both
            // attached to the same inventory device in PnPGroups.
            if (!isMatchFound && IsSameInventoryDeviceMapped(firstComponent, secondComponent))
            {
                isMatchFound = true;
            }

            if (!isMatchFound)
            {
                return VersionCompareResult.VersionEqual;
            }

            // Reached only when a match was found and no early return happened, in practice after
            // the PnPGroups fallback or matches whose versions compared equal.
            return Versioning.VersionCompare(firstComponent.VendorVersion, secondComponent.VendorVersion);
        }

        private static void AddReportMessage(string message, params object[] values)
        {
            // The message is used as a composite format string, so any braces in it must be valid
            // placeholders or escaped.
            Trace.WriteLine(String.Format(message, values));
        }

        /// <summary>
        /// True when the two components' PnPGroups share any device by InvColDevice.Equals; the
        /// first shared device is logged with its display, ACPI, PnP and component IDs.
        /// </summary>
        internal static bool IsSameInventoryDeviceMapped(SoftwareComponent firstComponent, SoftwareComponent secondComponent)
        {
            foreach (InvColDevice firstDevice in firstComponent.PnPGroups)
            {
                foreach (InvColDevice secondDevice in secondComponent.PnPGroups)
                {
                    if (secondDevice.Equals(firstDevice))
                    {
                        string matchedDeviceID = string.Join("_", firstDevice.Display, firstDevice.AcpiID, firstDevice.PnpID, firstDevice.PnpProductID, firstDevice.ComponentID);
                        _Logger.Info(matchedDeviceID + " is matching IC device for " + firstComponent.ReleaseID + " & " + secondComponent.ReleaseID);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
