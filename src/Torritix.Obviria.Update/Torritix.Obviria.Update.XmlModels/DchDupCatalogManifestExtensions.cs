/*
 * Sorts catalog software components into legacy and DCH updates for the scanned operating system,
 * and keeps only those that qualify. DetermineSoftwareComponentDeviceType walks the list once.
 * Legacy candidates go through AddLegacyComponentToResultList, which requires supported devices.
 * DCH candidates need a device group matching the OS, found by exact match or through
 * FindClosestDeviceGroupMatch, and then pass through AddDCHComponentToResultList. Qualifying
 * components get SupportedDeviceType set and are appended to one result list under a shared lock
 * object, and the DCH path edits the component's DeviceGroup and SupportedDCHDevices lists in
 * place.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using Logger;
    using Operations.Domain.LegacyDCU.Common.ICObjects;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extensions for DCH DUP catalog manifest, organized by file type and class
    /// </summary>
    public class DchDupCatalogManifestExtensions
    {
        static readonly ILog _Logger = LogManager.GetLogger(typeof(DchDupCatalogManifestExtensions));

        /// <summary>
        /// Windows 10 OS major version.
        /// </summary>
        private const int WINDOWS_10_MAJOR_VERSION = 10;

        /// <summary>
        /// Build number of value 0
        /// </summary>
        private const string BUILD_NUMBER_0 = "0";

        /// <summary>
        /// Valid device groups for OS count
        /// </summary>
        private const int VALID_DEVICE_GROUP_OS_COUNT = 1;

        /// <summary>
        /// Valid device group count
        /// </summary>
        private const int VALID_DEVICE_GROUP_COUNT = 1;

        /// <summary>
        /// Determine software component device type.
        /// </summary>
        /// <returns>List of SoftwareComponent</returns>
        public static List<SoftwareComponent> DetermineSoftwareComponentDeviceType(List<SoftwareComponent> listSoftwareComponents, InvColOperatingSystem invOS)
        {
            List<SoftwareComponent> activeComponents = new List<SoftwareComponent>();
            // Filled by the TryParse in the validation below and reused for every build
            // comparison.
            long invOSBuildNumber;

            //
            // Prevalidate if OS parameters is not valid
            //
            if (string.IsNullOrWhiteSpace(invOS.BuildNumber) ||
                !long.TryParse(invOS.BuildNumber, out invOSBuildNumber) ||
                string.IsNullOrWhiteSpace(invOS.MajorVersion) ||
                string.IsNullOrWhiteSpace(invOS.MinorVersion) ||
                string.IsNullOrWhiteSpace(invOS.Arch))
            {
                // A missing or non-numeric OS attribute returns an empty list, so no component
                // survives.
                _Logger.Error("Invalid IC operating system attributes.");
                return activeComponents;
            }

            // Handed to the helpers, which hold it while appending to activeComponents.
            object sync = new object();

            foreach (var component in listSoftwareComponents)
            {
                // Each component has its own try, so a parse failure, such as a non-numeric
                // BaseBuildNumber or OS major version, drops only that component after logging.
                try
                {
                    //
                    // Legacy
                    //
                    if (string.IsNullOrWhiteSpace(component.BaseBuildNumber))
                    {
                        // The helper keeps the component only if it lists supported devices, but
                        // the trace below is written either way.
                        AddLegacyComponentToResultList(sync, component, activeComponents);
                        System.Diagnostics.Trace.WriteLine("[" + component.ReleaseID + "] is flagged as legacy update since the OS base build number is not present.");
                        continue;
                    }

                    //Check if the major version is lower than windows 10. If less, flag component as legacy.
                    //Reason for this is, windows 10 build number comparison will fail if the baseBuildNumber is 0 and OS build number is greather than 0.
                    if (int.Parse(invOS.MajorVersion) < WINDOWS_10_MAJOR_VERSION)
                    {
                        AddLegacyComponentToResultList(sync, component, activeComponents);
                        System.Diagnostics.Trace.WriteLine("[" + component.ReleaseID + "] is flagged as legacy update as the update supports OS version older than Windows 10.");
                        continue;
                    }

                    // A base build of "0" never forces legacy here. Otherwise a lower OS build
                    // does: with base 17763, OS build 17134 is legacy, while 19045 goes on to the
                    // DCH checks.
                    if (!component.BaseBuildNumber.Equals(BUILD_NUMBER_0) && invOSBuildNumber < long.Parse(component.BaseBuildNumber))
                    {
                        AddLegacyComponentToResultList(sync, component, activeComponents);
                        System.Diagnostics.Trace.WriteLine("[" + component.ReleaseID + "] is flagged as legacy update.");
                        continue;
                    }

                    //
                    // DCH
                    //
                    _Logger.Info("Checking if [" + component.ReleaseID + "] is DCH component.");
                    // Every device group must name exactly one OS. A null DeviceGroup fails this
                    // test, while an empty list passes it.
                    if (component.DeviceGroup?.All(deviceGroup => deviceGroup.OperatingSystem.Count() == VALID_DEVICE_GROUP_OS_COUNT) != true)
                    {
                        _Logger.Info("[" + component.ReleaseID + "] is excluded as it has a device group that contains zero or multiple OS's.");
                        continue;
                    }

                    // Exact match: the group OS must have the same major, minor and architecture
                    // (case-insensitive) and the same build text as the inventory, e.g. "19045".
                    if (component.DeviceGroup.FirstOrDefault(
                        device => device.OperatingSystem.Any(os =>
                         os.MajorVersion.Equals(invOS.MajorVersion, StringComparison.OrdinalIgnoreCase) &&
                         os.MinorVersion.Equals(invOS.MinorVersion, StringComparison.OrdinalIgnoreCase) &&
                         os.CpuArchitecture.Equals(invOS.Arch, StringComparison.OrdinalIgnoreCase) &&
                         os.BuildNumber.Equals(invOSBuildNumber.ToString())))
                        != null)
                    {
                        AddDCHComponentToResultList(invOSBuildNumber.ToString(), sync, component, invOS, activeComponents);
                        continue;
                    }

                    // This fallback checks only architecture and a lower build, not the major or
                    // minor version.
                    Dictionary<string, DeviceGroupInformation> applicableDeviceGroups = new Dictionary<string, DeviceGroupInformation>();
                    if (FindClosestDeviceGroupMatch(invOSBuildNumber, component, invOS, applicableDeviceGroups))
                    {
                        // The highest build wins, compared as numbers. With OS build 19045 and x64
                        // groups at 17763, 18362 and 22000, the keys are 17763 and 18362, so 18362
                        // is used. If nothing was collected, First throws and the catch below logs
                        // it.
                        AddDCHComponentToResultList(applicableDeviceGroups.OrderByDescending(devGrpBuildNum => long.Parse(devGrpBuildNum.Key)).First().Key, sync, component, invOS, activeComponents);
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error(e.Message + ". Could not evaluate legacy or DCH component for [" + component.ReleaseID + "]");
                }
            }

            return activeComponents;
        }

        /// <summary>
        /// Collects the device groups with the OS architecture and a build number lower than the OS build number.
        /// Fails if two of them have the same build number.
        /// </summary>
        /// <returns>bool</returns>
        private static bool FindClosestDeviceGroupMatch(long invOSBuildNumber, SoftwareComponent softwareComponent, InvColOperatingSystem invOS, Dictionary<string, DeviceGroupInformation> applicableDeviceGroups)
        {
            // Reading OperatingSystem[0] relies on the caller's check that every group has exactly
            // one OS. The method returns true even when nothing was collected; only a repeated
            // build makes it false.
            foreach (var deviceGroup in softwareComponent.DeviceGroup)
            {
                ComponentOS deviceOS = deviceGroup.OperatingSystem[0];
                // The comparison is strict, so a group with the same build as the OS is not
                // collected here.
                if (deviceOS.CpuArchitecture.Equals(invOS.Arch, StringComparison.OrdinalIgnoreCase) && long.Parse(deviceOS.BuildNumber) < invOSBuildNumber)
                {
                    //If there is another device group item with the same build number and architecture, the component is excluded.
                    if (applicableDeviceGroups.ContainsKey(deviceOS.BuildNumber))
                    {
                        _Logger.Info("[" + softwareComponent.ReleaseID + "] is excluded as it has zero or multiple device group with the same OS build number and OS architecture.");
                        return false;
                    }

                    // Keys are build strings as written, so repeats are detected by exact text.
                    applicableDeviceGroups.Add(deviceOS.BuildNumber, deviceGroup);
                }
            }

            return true;
        }

        /// <summary>
        /// Flags component as legacy.
        /// </summary>
        private static void AddLegacyComponentToResultList(object sync, SoftwareComponent softwareComponent, List<SoftwareComponent> result)
        {
            // A component without supported devices is dropped and its SupportedDeviceType is left
            // unchanged.
            if (HasLegacySupportedDevices(softwareComponent))
            {
                softwareComponent.SupportedDeviceType = SupportedDeviceType.Legacy;
                lock (sync)
                {
                    result.Add(softwareComponent);
                }
            }
        }

        /// <summary>
        /// Checks if supported by component.
        /// </summary>
        private static bool HasLegacySupportedDevices(SoftwareComponent softwareComponent)
        {
            // True only when SupportedDevices exists and its Devices list is non-null and
            // non-empty.
            if (softwareComponent.SupportedDevices != null && softwareComponent.SupportedDevices.Devices?.Any() == true)
            {
                return true;
            }

            _Logger.Info("[" + softwareComponent.ReleaseID + "] is excluded as the supported devices is invalid.");
            return false;
        }

        /// <summary>
        /// Adds component on active components list.
        /// </summary>
        private static void AddDCHComponentToResultList(string applicableDevBuildNumber, object sync, SoftwareComponent softwareComponent, InvColOperatingSystem invOS, List<SoftwareComponent> result)
        {
            // Keeps only groups that have an OS with the chosen build and architecture. When a
            // group has none, FirstOrDefault gives null, Contains(null) is false, and the group is
            // removed.
            softwareComponent.DeviceGroup.RemoveAll(deviceGroup => !deviceGroup.OperatingSystem.Contains(
                deviceGroup.OperatingSystem.FirstOrDefault(os =>
                 os.BuildNumber.Equals(applicableDevBuildNumber) &&
                 os.CpuArchitecture.Equals(invOS.Arch, StringComparison.OrdinalIgnoreCase))));

            // Exactly one group must remain; zero or several means no usable match.
            if (softwareComponent.DeviceGroup.Count() == VALID_DEVICE_GROUP_COUNT)
            {
                // Drops DCH devices whose Guid is not in the remaining group, and the next check
                // requires every group Guid to still be present. For example, group {A, B} with
                // DCH devices {A, C} leaves {A}, and the check fails because B is missing.
                softwareComponent.SupportedDCHDevices.Devices.RemoveAll(device => !softwareComponent.DeviceGroup.First().Device.Contains(device.Guid));

                if (softwareComponent.DeviceGroup[0].Device.All(deviceGroupItem => softwareComponent.SupportedDCHDevices.Devices?.Any(dchDevice => dchDevice.Guid == deviceGroupItem) == true))
                {
                    softwareComponent.SupportedDeviceType = SupportedDeviceType.DCH;
                    lock (sync)
                    {
                        result.Add(softwareComponent);
                    }

                    System.Diagnostics.Trace.WriteLine("[" + softwareComponent.ReleaseID + "] is flagged as DCH update as there is a device group with build number " + applicableDevBuildNumber + ".");
                    return;
                }

                _Logger.Info("[" + softwareComponent.ReleaseID + "] is excluded as the devices in the applicable device group is not available in the supported DCH devices.");
                return;
            }

            _Logger.Info("[" + softwareComponent.ReleaseID + "] is excluded as it has zero or multiple device group with the same OS build number and OS architecture.");
        }
    }
}
