using System;
using System.Linq;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// UEFI capsule firmware updates: a BIOS/firmware SoftwareComponent may carry a capsule payload that is used
    /// instead of the DUP when the platform accepts capsule updates.
    /// </summary>
    public static class CapsuleFirmwareUpdate
    {
        private const string CAPSULE_FILE_TYPE = "capsule";

        /// <summary>
        /// True when capsule updates are enabled on this platform and the component is BIOS or firmware with a
        /// capsule payload.
        /// </summary>
        public static bool IsCapsuleFirmwareUpdate(SoftwareComponent softwareComponent, CapsuleUpdate capsuleUpdateStatus)
        {
            if (softwareComponent == null || capsuleUpdateStatus != CapsuleUpdate.Enabled)
            {
                return false;
            }

            var componentType = ComponentType.Create(new ComponentTypeValue(softwareComponent.ComponentType?.Value), null);
            if (componentType != ComponentType.Bios && componentType != ComponentType.Firmware)
            {
                return false;
            }

            var payload = softwareComponent.Payloads?.FirstOrDefault();
            return payload != null && !string.IsNullOrWhiteSpace(payload.Path)
                && payload.FileType?.IndexOf(CAPSULE_FILE_TYPE, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True when the platform lets updates bypass the BIOS admin password; gives the platform's setting.
        /// </summary>
        public static bool IsBypassAdminPassword(out BypassPassword bypassAdminType)
        {
            bypassAdminType = LocalSystem.GetBypassPasswordStatus();
            return bypassAdminType == BypassPassword.Enabled;
        }
    }
}
