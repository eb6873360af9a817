using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Package and list helpers the update operations call as extensions.
    /// </summary>
    internal static class UpdatePackageExtensions
    {
        /// <summary>
        /// True for an audio driver (its category is "Audio"): while it installs the service pauses the
        /// conference-call query (ServiceCfg.UpdateScheduler.IsAudioInstallationRunning).
        /// </summary>
        public static bool IsAudioPackage(this TorritixUpdatePackageInfo package)
        {
            return package?.Category != null && package.ComponentType == ComponentType.Driver
                && (string.Equals(package.Category.Name, "Audio", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(package.Category.Value, "AU", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True for a package that counts for the best known configuration (BKC): a platform update of the catalog
        /// (BIOS, firmware or driver), not an application nor a plugin's update.
        /// </summary>
        public static bool IsBkcSupportedPackage(this TorritixUpdatePackageInfo package)
        {
            return package != null && package.PluginId == null && package.ComponentType != null
                && package.ComponentType != ComponentType.Application;
        }

        /// <summary>
        /// True for a 3.x DUP (<see cref="Domain.Updates.Is3XDup"/>), as the exit-code mapping calls it.
        /// </summary>
        public static bool Is3XDup(this TorritixUpdatePackageInfo package)
        {
            return Domain.Updates.Is3XDup(package);
        }

        /// <summary>
        /// The log file a DUP writes by default (<see cref="Domain.Updates.DefaultLogPath"/>), as the exit-code mapping
        /// calls it.
        /// </summary>
        public static string DefaultLogPath(this TorritixUpdatePackageInfo package)
        {
            return Domain.Updates.DefaultLogPath(package);
        }

        /// <summary>
        /// Removes the items that match from the list and returns them, in their order.
        /// </summary>
        public static List<T> MoveAll<T>(this List<T> list, Predicate<T> match)
        {
            var moved = list.FindAll(match);
            list.RemoveAll(match);
            return moved;
        }
    }
}
