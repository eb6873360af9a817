using System.IO;
using System.Reflection;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    /// Manages invocation of inventory collector tool.
    /// </summary>
    internal class InventoryCollector
    {
        #region Constants

        /// <summary>
        /// The inventory collector executable is looked up in the install folder or, failing that,
        /// beside this assembly. The updater exe is expected in the same folder as it.
        /// </summary>
        public const string ExecutableName = "InvColPC.exe";
        public const string UpdateExecutableName = "InvColPC_Update.exe";
        public const string ProcessName = "InvColPC";
        public const string ChildProcessName = "invcol";
        public const string Temp = "Temp";

        public const string ELM_BM = "Manifest";

        #endregion

        #region Fields

        /// <summary>
        /// These are process-wide mutable statics. An empty string means the value was not
        /// supplied.
        /// </summary>
        public static string DRIVER_IMAGE_PATH = string.Empty;
        public static string DRIVER_IMAGE_VERSION = string.Empty;
        public static string APP_COMPONENT_ID = string.Empty;

        #endregion

        #region Properties
        /// <summary>
        /// Returns the IC update exe path
        /// </summary>
        public static string UpdateExecutablePathName => 
            Path.Combine(Path.GetDirectoryName(ExecutablePathName), UpdateExecutableName);

        /// <summary>
        /// Returns the ic exe path as defined in update config or assembly path
        /// </summary>
        public static string ExecutablePathName
        {
            get
            {
                if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                {
                    // If ICHostExecutablePath is rooted, Path.Combine returns it unchanged and
                    // ExecutablePath is ignored. GetFullPath then resolves any ".." segments.
                    return Path.GetFullPath(Path.Combine(ExecutablePath, ServiceCfg.ICHostExecutablePath));
                }
                else
                {
                    return Path.GetFullPath(Path.Combine(ExecutablePath, ExecutableName));
                }
            }
        }

        /// <summary>
        /// Returns the physical folder of DCU install path or assembly path. 
        /// </summary>
        private static string ExecutablePath
        {
            get
            {
                var inventoryCollectorLocation = ServiceCfg.InstallPath;
                // A null or empty install path falls back to the executing assembly's folder.
                if (!string.IsNullOrEmpty(inventoryCollectorLocation))
                {
                    return inventoryCollectorLocation;
                }
                else
                {
                    return ExecutingAssemblyPath;
                }
            }
        }

        /// <summary>
        /// Returns the folder path of the executing assembly
        /// </summary>
        private static string ExecutingAssemblyPath
        {
            get
            {
                return Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
        }

        #endregion

        #region Methods

        public static bool IsRemediationParametersSet()
        {
            // Both values must be non-empty. Whitespace-only counts as set here, unlike the
            // component id check.
            return !string.IsNullOrEmpty(DRIVER_IMAGE_PATH) && !string.IsNullOrEmpty(DRIVER_IMAGE_VERSION);
        }

        public static bool IsComponentIdParameterSet()
        {
            // A whitespace-only id is treated as not set.
            return !string.IsNullOrWhiteSpace(APP_COMPONENT_ID);
        }

        /// <summary>
        /// Get the ic directory of current inventory
        /// </summary>
        public static string GetNewInventoryDirectory()
        {
            // This always resolves under the assembly folder, even when InstallPath is configured.
            return Path.Combine(ExecutingAssemblyPath, InventoryDomainManifest.SanitizeRelativePaths(ServiceCfg.ICRootDir));
        }

        /// <summary>
        /// Get the ic directory where the inventory will be generated as of latest inventory package or latest remediation version.
        /// </summary>
        public static string GetTempNewInventoryDirectory()
        {
            // Temp is appended with no separator, so "IC" becomes "ICTemp" and "IC\" becomes
            // "IC\Temp".
            return Path.Combine(ExecutingAssemblyPath, InventoryDomainManifest.SanitizeRelativePaths(string.Format($"{ServiceCfg.ICRootDir}{Temp}")));
        }

        #endregion
    }
}
