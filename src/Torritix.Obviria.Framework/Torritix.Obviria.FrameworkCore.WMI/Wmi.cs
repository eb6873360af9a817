using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Win32_OperatingSystem. Where WMI is missing (Mono: NotImplementedException) the properties are null,
    /// the answer the callers take when WMI gives none.
    /// </summary>
    public sealed class OperatingSystem : IDisposable
    {
        private readonly ManagementObject _Instance;

        /// <summary>Reads the instance.</summary>
        public OperatingSystem()
        {
            _Instance = Wmi.Query("Win32_OperatingSystem").FirstOrDefault();
        }

        /// <summary>Architecture ("64-bit", "ARM 64-bit Processor", ...); null when unknown.</summary>
        public string OSArchitecture
        {
            get { return _Instance?["OSArchitecture"] as string; }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _Instance?.Dispose();
        }
    }

    /// <summary>
    /// Win32_ComputerSystem.
    /// </summary>
    public sealed class ComputerSystem
    {
        private ComputerSystem(ManagementObject instance)
        {
            Model = instance["Model"] as string;
        }

        /// <summary>The system's model.</summary>
        public string Model { get; }

        /// <summary>The instances (none where WMI is missing).</summary>
        public static IEnumerable<ComputerSystem> GetInstances()
        {
            return Wmi.Query("Win32_ComputerSystem").Select(instance =>
            {
                using (instance)
                {
                    return new ComputerSystem(instance);
                }
            }).ToList();
        }
    }

    /// <summary>
    /// The operating system's version.
    /// </summary>
    public static class OperatingSystemInfo
    {
        /// <summary>
        /// The version ("10.0.19045" on Windows, the kernel's elsewhere): Win32_OperatingSystem's, as Environment.OSVersion
        /// tells Windows 10 and later apart only for applications that declare them; Environment.OSVersion's without WMI.
        /// </summary>
        public static string GetOSVersion()
        {
            var instance = Wmi.Query("Win32_OperatingSystem").FirstOrDefault();
            using (instance)
            {
                return instance?["Version"] as string ?? Environment.OSVersion.Version.ToString();
            }
        }
    }

    /// <summary>
    /// WMI queries that answer no instances where WMI is missing (Mono's System.Management throws NotImplementedException),
    /// the namespace or the class is not there.
    /// </summary>
    public static class Wmi
    {
        /// <summary>The instances of the class in the namespace (root\cimv2 when none is given).</summary>
        public static List<ManagementObject> Query(string className, string scope = null)
        {
            try
            {
                using (var searcher = scope == null ? new ManagementObjectSearcher("SELECT * FROM " + className)
                                                    : new ManagementObjectSearcher(scope, "SELECT * FROM " + className))
                using (var results = searcher.Get())
                {
                    return results.Cast<ManagementObject>().ToList();
                }
            }
            catch (Exception exception) when (exception is NotImplementedException || exception is PlatformNotSupportedException
                                               || exception is ManagementException || exception is System.Runtime.InteropServices.COMException
                                               || exception is TypeInitializationException || exception is DllNotFoundException)
            {
                return new List<ManagementObject>();
            }
        }
    }
}
