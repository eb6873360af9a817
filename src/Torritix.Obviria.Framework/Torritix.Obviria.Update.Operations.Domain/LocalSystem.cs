using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// A BitLocker-encryptable volume (Win32_EncryptableVolume).
    /// </summary>
    public class EncryptableVolume
    {
        public string DeviceId { get; set; }
        public string DriveLetter { get; set; }
    }

    /// <summary>
    /// State of this machine an update depends on: BIOS settings (capsule updates, password, password bypass),
    /// BitLocker, power adapter, server OS, restore points. Read from WMI; where WMI or the Win32 API is not
    /// there (Mono/Linux) the answer is the one a host gives when it says no (not determined, not enabled).
    /// </summary>
    public static class LocalSystem
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LocalSystem));

        private const string BIOS_NAMESPACE = @"root\dcim\sysman\biosattributes";
        private const string BITLOCKER_NAMESPACE = @"root\cimv2\Security\MicrosoftVolumeEncryption";
        private const int OS_VOLUME = 0;
        private const int PROTECTION_ON = 1;

        #region BIOS

        public static CapsuleUpdate GetCapsuleUpdateStatus()
        {
            var value = GetBiosAttribute("CapsuleFirmwareUpdate");
            return value == null ? CapsuleUpdate.NotDetermined : IsEnabled(value) ? CapsuleUpdate.Enabled : CapsuleUpdate.Disabled;
        }

        public static BypassPassword GetBypassPasswordStatus()
        {
            // On, the attribute names its bypass mode (e.g. "RebootBypass"), not "Enabled"
            var value = GetBiosAttribute("PasswordBypass");
            return value == null ? BypassPassword.NotDetermined : IsDisabled(value) ? BypassPassword.Disabled : BypassPassword.Enabled;
        }

        /// <summary>Whether the BIOS password of the given type ("Admin", "System") is set.</summary>
        public static BiosPasswordStatus GetBiosPasswordStatusFromWmi(string passwordType)
        {
            try
            {
                foreach (var item in Query(@"root\dcim\sysman\wmisecurity", "SELECT * FROM PasswordObject WHERE NameId='" + passwordType + "'"))
                {
                    return Convert.ToInt32(item["IsPasswordSet"]) == 1 ? BiosPasswordStatus.Yes : BiosPasswordStatus.NO_PASSWORD;
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"BIOS password status not available: {ex.Message}");
            }
            return BiosPasswordStatus.NotDetermined;
        }

        #endregion

        #region BitLocker

        public static bool IsBitLockerEnabledOnAnyOSVolume(ref bool isStatusLogged)
        {
            var volumes = GetProtectedOsVolumes();
            if (!isStatusLogged)
            {
                _Logger.Info($"BitLocker protection on OS volume: {(volumes.Any() ? "On" : "Off")}");
                isStatusLogged = true;
            }
            return volumes.Any();
        }

        public static bool IsBitLockerOperationInProgress()
        {
            try
            {
                foreach (var volume in Query(BITLOCKER_NAMESPACE, "SELECT * FROM Win32_EncryptableVolume"))
                {
                    var args = InvokeOn(volume, "GetConversionStatus");
                    var status = Convert.ToInt32(args?["ConversionStatus"] ?? 0);
                    if (status == 2 || status == 3)
                    {
                        // 2 encryption in progress, 3 decryption in progress
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"BitLocker state not available: {ex.Message}");
            }
            return false;
        }

        /// <summary>Suspends BitLocker protection (one reboot) on the protected OS volumes.</summary>
        public static bool SuspendBitLockerOnOSVolume(out IList<EncryptableVolume> suspendedVolumes)
        {
            suspendedVolumes = new List<EncryptableVolume>();
            try
            {
                foreach (var volume in Query(BITLOCKER_NAMESPACE, "SELECT * FROM Win32_EncryptableVolume WHERE VolumeType=" + OS_VOLUME))
                {
                    if (Convert.ToInt32(InvokeOn(volume, "GetProtectionStatus")?["ProtectionStatus"] ?? 0) != PROTECTION_ON)
                    {
                        continue;
                    }
                    var result = InvokeOn(volume, "DisableKeyProtectors", ("DisableCount", (object)1u));
                    if (Convert.ToUInt32(result?["ReturnValue"] ?? 1u) == 0)
                    {
                        suspendedVolumes.Add(ToVolume(volume));
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn($"BitLocker could not be suspended: {ex.Message}");
            }
            return suspendedVolumes.Any();
        }

        /// <summary>Resumes BitLocker protection on the volumes suspended before.</summary>
        public static bool ReEnableBitLockerOnOSVolume(List<EncryptableVolume> volumes)
        {
            bool allEnabled = true;
            foreach (var suspended in volumes ?? new List<EncryptableVolume>())
            {
                try
                {
                    foreach (var volume in Query(BITLOCKER_NAMESPACE, "SELECT * FROM Win32_EncryptableVolume WHERE DeviceID='" + suspended.DeviceId?.Replace(@"\", @"\\") + "'"))
                    {
                        allEnabled &= Convert.ToUInt32(InvokeOn(volume, "EnableKeyProtectors")?["ReturnValue"] ?? 1u) == 0;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Warn($"BitLocker could not be resumed on {suspended.DriveLetter}: {ex.Message}");
                    allEnabled = false;
                }
            }
            return allEnabled;
        }

        /// <summary>Suspends BitLocker before a reboot when an OS volume is protected.</summary>
        public static bool SuspendBitLockerIfEnabled()
        {
            bool logged = true;
            return IsBitLockerEnabledOnAnyOSVolume(ref logged) && SuspendBitLockerOnOSVolume(out _);
        }

        #endregion

        #region Power, OS, restore point

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);

        /// <summary>
        /// True when the machine runs on AC power (or has no battery to run on).
        /// </summary>
        public static bool IsPowerAdapterConnected()
        {
            try
            {
                if (GetSystemPowerStatus(out var status))
                {
                    return status.ACLineStatus != 0;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Not Windows: the kernel's power supply classes tell.
                const string supplies = "/sys/class/power_supply";
                if (Directory.Exists(supplies))
                {
                    var mains = Directory.GetDirectories(supplies)
                        .Where(dir => ReadText(Path.Combine(dir, "type")) == "Mains").ToList();
                    var batteries = Directory.GetDirectories(supplies)
                        .Where(dir => ReadText(Path.Combine(dir, "type")) == "Battery").ToList();
                    if (mains.Any())
                    {
                        return mains.Any(dir => ReadText(Path.Combine(dir, "online")) == "1");
                    }
                    return !batteries.Any();
                }
            }
            return true;
        }

        public static bool IsServer()
        {
            try
            {
                foreach (var os in Query(@"root\cimv2", "SELECT ProductType FROM Win32_OperatingSystem"))
                {
                    return Convert.ToUInt32(os["ProductType"]) != 1;
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"OS product type not available: {ex.Message}");
            }
            return false;
        }

        /// <summary>Creates a system restore point; false when it could not be made.</summary>
        public static bool CreateSystemRestore(string description)
        {
            try
            {
                using (var restore = new ManagementClass(new ManagementScope(@"\\.\root\default"), new ManagementPath("SystemRestore"), null))
                {
                    var args = restore.GetMethodParameters("CreateRestorePoint");
                    args["Description"] = description;
                    args["RestorePointType"] = 0;   // APPLICATION_INSTALL
                    args["EventType"] = 100;        // BEGIN_SYSTEM_CHANGE
                    var result = restore.InvokeMethod("CreateRestorePoint", args, null);
                    return Convert.ToUInt32(result?["ReturnValue"] ?? 1u) == 0;
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn($"Restore point not created: {ex.Message}");
                return false;
            }
        }

        #endregion

        #region Helpers

        private static string GetBiosAttribute(string name)
        {
            try
            {
                foreach (var item in Query(BIOS_NAMESPACE, "SELECT * FROM EnumerationAttribute WHERE AttributeName='" + name + "'"))
                {
                    return item["CurrentValue"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"BIOS attribute {name} not available: {ex.Message}");
            }
            return null;
        }

        private static bool IsEnabled(string value)
        {
            return value.Equals("Enabled", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        private static bool IsDisabled(string value)
        {
            return value.Equals("Disabled", StringComparison.OrdinalIgnoreCase) || value == "0";
        }

        private static List<ManagementObject> Query(string scope, string query)
        {
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                return searcher.Get().Cast<ManagementObject>().ToList();
            }
        }

        private static ManagementBaseObject InvokeOn(ManagementObject target, string method, params (string Name, object Value)[] parameters)
        {
            var args = target.GetMethodParameters(method);
            foreach (var (name, value) in parameters)
            {
                args[name] = value;
            }
            return target.InvokeMethod(method, args, null);
        }

        private static List<EncryptableVolume> GetProtectedOsVolumes()
        {
            var volumes = new List<EncryptableVolume>();
            try
            {
                foreach (var volume in Query(BITLOCKER_NAMESPACE, "SELECT * FROM Win32_EncryptableVolume WHERE VolumeType=" + OS_VOLUME))
                {
                    if (Convert.ToInt32(volume["ProtectionStatus"] ?? 0) == PROTECTION_ON)
                    {
                        volumes.Add(ToVolume(volume));
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Info($"BitLocker volumes not available: {ex.Message}");
            }
            return volumes;
        }

        private static EncryptableVolume ToVolume(ManagementObject volume)
        {
            return new EncryptableVolume { DeviceId = volume["DeviceID"]?.ToString(), DriveLetter = volume["DriveLetter"]?.ToString() };
        }

        private static string ReadText(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        #endregion
    }
}
