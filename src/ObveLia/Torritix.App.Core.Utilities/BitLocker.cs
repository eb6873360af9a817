using System;
using System.Linq;
using System.Management;
using System.Threading;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// The BitLocker state of the system drive, read from WMI (Win32_EncryptableVolume). Where WMI is not
    /// available the call throws and the callers take BitLocker as off.
    /// </summary>
    public static class BitLocker
    {
        private const string SCOPE = @"root\CIMV2\Security\MicrosoftVolumeEncryption";

        // Win32_EncryptableVolume.ConversionStatus
        private const uint FULLY_DECRYPTED = 0;
        private const uint ENCRYPTION_IN_PROGRESS = 2;
        private const uint DECRYPTION_IN_PROGRESS = 3;

        // Win32_EncryptableVolume.ProtectionStatus
        private const uint PROTECTION_ON = 1;

        /// <summary>Whether the system drive is (being) encrypted with BitLocker.</summary>
        public static bool IsBitLockerEnabled()
        {
            return GetSystemVolumeValue("ConversionStatus") != FULLY_DECRYPTED;
        }

        /// <summary>Whether BitLocker is encrypting or decrypting the system drive right now.</summary>
        public static bool IsBitLockerOperationInProgress()
        {
            uint status = GetSystemVolumeValue("ConversionStatus");
            return status == ENCRYPTION_IN_PROGRESS || status == DECRYPTION_IN_PROGRESS;
        }

        /// <summary>Whether the protection of the system drive is on (not suspended).</summary>
        public static bool IsBitLockerResumed()
        {
            return GetSystemVolumeValue("ProtectionStatus") == PROTECTION_ON;
        }

        private static uint GetSystemVolumeValue(string property)
        {
            string systemDrive = Environment.GetEnvironmentVariable("SystemDrive") ?? "C:";
            string query = string.Format("SELECT {0} FROM Win32_EncryptableVolume WHERE DriveLetter = '{1}'", property, systemDrive);
            using (var searcher = new ManagementObjectSearcher(SCOPE, query))
            using (var results = searcher.Get())
            {
                ManagementBaseObject volume = results.Cast<ManagementBaseObject>().FirstOrDefault();
                return volume == null ? 0u : Convert.ToUInt32(volume[property]);
            }
        }
    }
}
