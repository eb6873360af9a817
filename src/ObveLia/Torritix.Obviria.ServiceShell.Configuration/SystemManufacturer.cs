using System;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Obviria.WindowsManagement;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>The maker of the system, as the service reads it.</summary>
    public static class SystemManufacturer
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemManufacturer));

        /// <summary>
        /// Asks the service (its WindowsManagement module, Win32_ComputerSystem) for the manufacturer:
        /// Manufacturer.Torritix for a Torritix system, Manufacturer.Unknown when it can't be told, else the name.
        /// </summary>
        public static string GetSystemManufacturerViaService()
        {
            try
            {
                ComputerSystemModel computerSystem;
                using (ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IComputerSystem>(out var channel))
                {
                    computerSystem = channel.Get();
                }

                string name = computerSystem?.Manufacturer?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    return Manufacturer.Unknown;
                }
                return name.IndexOf("Torritix", StringComparison.OrdinalIgnoreCase) >= 0 ? Manufacturer.Torritix : name;
            }
            catch (Exception ex)
            {
                _Logger.Error("The system manufacturer could not be read from the service", ex);
                return Manufacturer.Unknown;
            }
        }
    }
}
