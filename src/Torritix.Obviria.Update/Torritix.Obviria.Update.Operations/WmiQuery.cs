/*
 * Builds a snapshot of the machine's identity from WMI. GetSystemDetailsWmi calls five private
 * readers; each opens its own WMI wrapper from the "WindowsManagement.Principal" pool and
 * normalises one value. Each reader catches its own exceptions, logs them at debug level and
 * returns an empty string. As a result, a failed query leaves only that one property empty instead
 * of aborting the whole snapshot.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.WindowsManagement;
using System;
using System.Linq;

namespace Torritix.Obviria.Update.Operations
{
    public class WmiQuery
    {
        const string ARM = "ARM";
        const string ARM64 = "arm64";

        public string Vendor { get; protected set; }
        public string Version { get; protected set; }
        public string SystemId { get; protected set; }
        public string Architecture { get; protected set; }
        public string OSName { get; protected set; }

        private WmiQuery(string vendor, string version, string systemId, string architecture, string osName)
        {
            Vendor = vendor;
            Version = version;
            SystemId = systemId;
            Architecture = architecture;
            OSName = osName;
        }

        /// <summary>
        /// The readers are independent, so their call order does not matter; the results are passed
        /// to the constructor in the order vendor, version, id, architecture, OS name.
        /// </summary>
        public static WmiQuery GetSystemDetailsWmi()
        {
            string systemId = GetSystemIdFromWmi();
            string systemVersion = GetSystemVersionFromWmi();
            string systemArch = GetSystemArchFromWmi();
            string systemVendor = GetSystemVendorFromWmi();
            string systemOSName = GetSystemOSNameFromWmi();

            return new WmiQuery(systemVendor, systemVersion, systemId, systemArch, systemOSName);
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(WmiQuery));

        private static string GetSystemVersionFromWmi()
        {
            try
            {
                using (var factory = ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IWin32_OperatingSystem>(out var operatingSystem))
                {
                    return operatingSystem.Get().Version.ToUpperInvariant();
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug("Unable to get system version from WMI", ex);
            }
            return string.Empty;
        }

        private static string GetSystemArchFromWmi()
        {
            try
            {
                using (var factory = ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IWin32_OperatingSystem>(out var operatingSystem))
                {
                    // The ARM check comes first and ignores case, so "ARM 64-bit" maps to "arm64"
                    // even though it contains "64". "64-bit" maps to "x64", and anything else,
                    // such as "32-bit", maps to "x86".
                    string systemArch = operatingSystem.Get().OSArchitecture;
                    // if value has ARM then we are default using ARM64
                    if (systemArch.IndexOf(ARM, StringComparison.OrdinalIgnoreCase) >= 0)
                        systemArch = ARM64;
                    else if (systemArch.Contains("64"))
                        systemArch = "x64";
                    else
                        systemArch = "x86";

                    return systemArch;
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug("Unable to get system Architecture from WMI", ex);
            }
            return string.Empty;
        }

        private static string GetSystemVendorFromWmi()
        {
            try
            {
                using (var factory = ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IWin32_OperatingSystem>(out var operatingSystem))
                {
                    // Keeps only the first space-separated word of the manufacturer; for example,
                    // "Example Corp" becomes "Example".
                    return (operatingSystem.Get().Manufacturer).Split(' ')[0];
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug("Unable to get system vendor from WMI", ex);
            }
            return string.Empty;
        }

        private static string GetSystemIdFromWmi()
        {
            try
            {
                using (var factory = ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IComputerSystem>(out var operatingSystem))
                {
                    // An SKU number that fails IsValidSystemId falls through to the empty-string
                    // return.
                    string systemId = operatingSystem.Get().SystemSKUNumber;
                    if (IsValidSystemId(systemId))
                    {
                        return systemId.ToUpperInvariant();
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug("Unable to get system ID from WMI", ex);
            }
            return string.Empty;
        }
        private static string GetSystemOSNameFromWmi()
        {
            try
            {
                using (var factory = ServiceFactoryPool.Get("WindowsManagement.Principal").Create<IWin32_OperatingSystem>(out var operatingSystem))
                {
                    // Win32_OperatingSystem.Name has the form "Microsoft Windows 10
                    // Pro|C:\WINDOWS|...", so joining words 1 and 2 gives "Windows10". A name with
                    // fewer than three words throws, and the method returns an empty string.
                    string[] values = (operatingSystem.Get().Name).Split(' ');
                    string osName = values[1] + values[2];
                    return osName;
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug("Unable to get system vendor from WMI", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Accepts exactly four hexadecimal digits in either case. For example, "0a1f" passes and
        /// is returned as "0A1F", "0G12" fails on the character check, and "12345" fails on length.
        /// </summary>
        private static bool IsValidSystemId(string systemId)
        {
            if (string.IsNullOrWhiteSpace(systemId))
            {
                return false;
            }

            if (systemId.Length != 4)
            {
                return false;
            }

            return systemId.ToUpperInvariant().ToCharArray().All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F'));
        }
    }

}
