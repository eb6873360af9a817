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
    public sealed partial class OperatingSystem : IDisposable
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
    public sealed partial class ComputerSystem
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
    public static partial class OperatingSystemInfo
    {
        /// <summary>The version ("10.0.19045" on Windows, the kernel's elsewhere).</summary>
        public static string GetOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }
    }

    internal static class Wmi
    {
        internal static List<ManagementObject> Query(string className)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM " + className))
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
