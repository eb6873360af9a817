using System;
using System.Linq;
using System.Management;
using System.ServiceModel;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.WindowsManagement
{
    #region Win32_ComputerSystem

    /// <summary>
    /// Win32_ComputerSystem of this system: maker, model and system SKU (the system ID of the catalogs).
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public sealed class ComputerSystem : IComputerSystem
    {
        /// <summary>The instance; null where WMI has none.</summary>
        public ComputerSystemModel Get()
        {
            return WmiClass.Get("Win32_ComputerSystem", instance => new ComputerSystemModel
            {
                Manufacturer = instance["Manufacturer"] as string,
                Model = instance["Model"] as string,
                SystemSKUNumber = instance["SystemSKUNumber"] as string,
            }).FirstOrDefault();
        }
    }

    #endregion

    #region Win32_BIOS

    /// <summary>
    /// Win32_BIOS of this system: BIOS version and serial number (the service tag).
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public sealed class Win32_BIOS : IWin32_BIOS
    {
        /// <summary>The instance; null where WMI has none.</summary>
        public Win32_BIOSModel Get()
        {
            return WmiClass.Get("Win32_BIOS", instance => new Win32_BIOSModel
            {
                SMBIOSBIOSVersion = instance["SMBIOSBIOSVersion"] as string,
                SerialNumber = instance["SerialNumber"] as string,
            }).FirstOrDefault();
        }
    }

    #endregion

    #region Win32_OperatingSystem

    /// <summary>
    /// Win32_OperatingSystem: the running operating system, and its restart.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public sealed class Win32_OperatingSystem : IWin32_OperatingSystem
    {
        #region Logger

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Win32_OperatingSystem));

        #endregion

        private const string CLASS_NAME = "Win32_OperatingSystem";

        /// <summary>The instance; null where WMI has none.</summary>
        public Win32_OperatingSystemModel Get()
        {
            return WmiClass.Get(CLASS_NAME, instance => new Win32_OperatingSystemModel
            {
                Caption = instance["Caption"] as string,
                OSArchitecture = instance["OSArchitecture"] as string,
                Version = instance["Version"] as string,
                Manufacturer = instance["Manufacturer"] as string,
                Name = instance["Name"] as string,
            }).FirstOrDefault();
        }

        /// <summary>
        /// Restarts the system (Win32_OperatingSystem.Reboot, with the shutdown privilege enabled); throws when WMI
        /// refuses.
        /// </summary>
        public void Reboot()
        {
            using (var operatingSystem = new ManagementClass(CLASS_NAME))
            {
                operatingSystem.Scope.Options.EnablePrivileges = true;
                foreach (ManagementObject instance in operatingSystem.GetInstances())
                {
                    using (instance)
                    {
                        _Logger.Info("Restarting the system");
                        var result = instance.InvokeMethod("Reboot", null, null);
                        var returnValue = Convert.ToUInt32(result?["ReturnValue"] ?? 0u);
                        if (returnValue != 0)
                        {
                            throw new InvalidOperationException($"{CLASS_NAME}.Reboot returned {returnValue}");
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Win32_SystemEnclosure

    /// <summary>
    /// Win32_SystemEnclosure: the system's chassis.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public sealed class Win32_SystemEnclosure : IWin32_SystemEnclosure
    {
        /// <summary>The instances (none where WMI has none).</summary>
        public Win32_SystemEnclosureModel[] Get()
        {
            return WmiClass.Get("Win32_SystemEnclosure", instance => new Win32_SystemEnclosureModel
            {
                ChassisTypes = (instance["ChassisTypes"] as ushort[])?.Select(type => (Win32_SystemEnclosureModel.ChassisTypesValues)type).ToArray(),
            }).ToArray();
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Reads the instances of a class (of root\cimv2 when no namespace is given) into models.
    /// </summary>
    internal static class WmiClass
    {
        internal static T[] Get<T>(string className, Func<ManagementObject, T> toModel, string scope = null)
        {
            return Wmi.Query(className, scope).Select(instance =>
            {
                using (instance)
                {
                    return toModel(instance);
                }
            }).ToArray();
        }
    }

    #endregion
}
