/*
 * Locates the driver folders for one machine on a content root. GetDriverReleases picks the first
 * System entry that matches the system ID or model name, then that entry's first OS with the
 * query's major and minor version and architecture. For each release under that OS,
 * FillDriverFilePath probes a fixed sequence of folder layouts, falls back to searching the tree,
 * and stores the result on the release. GetSystemDriversRootDirectory resolves the root for the
 * whole set. Only releases whose folder was found are returned, or null when no entry matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    public static class DriverLibraryManifestExtension
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DriverLibraryManifestExtension));
        /// <summary>
        /// rootDriversPath is assigned on every path: the resolved system folder on a match,
        /// otherwise rootContentDirectory itself alongside a null result.
        /// </summary>
        public static List<ReleaseDriverInfo> GetDriverReleases(this DriverLibraryManifest objThis,
            string rootContentDirectory, WmiQuery wmiQuery, String model, out string rootDriversPath)
        {
            var systemId = wmiQuery.SystemId;
            var arch = wmiQuery.Architecture;
            var version = wmiQuery.Version;

            foreach (SystemComponent system in objThis.SystemComponent)
            {
                if (system.IsModelMatch(systemId, model))
                {
                    foreach (SystemOS osComponent in system.OperatingSystems)
                    {
                        // Versions must agree in major and minor parts. The architecture is
                        // compared with ==, so case matters.
                        if (VersionEx.Parse(version).Major == VersionEx.Parse(osComponent.Version).Major 
                            && VersionEx.Parse(version).Minor == VersionEx.Parse(osComponent.Version).Minor
                            && arch == osComponent.OsArchitechture)
                        {
                            foreach (ReleaseDriverInfo r in osComponent.ReleaseDrivers)
                            {
                                // Each call sets DriverFilePath on the release object itself, so
                                // the manifest passed in is changed in place.
                                FillDriverFilePath(rootContentDirectory, system, osComponent, arch, r);
                            }
                     
                            rootDriversPath = GetSystemDriversRootDirectory(rootContentDirectory, system, osComponent, arch);

                            // Releases left with an empty or null DriverFilePath are dropped, so
                            // the list can be empty even when the OS matched.
                            return osComponent.ReleaseDrivers.Where(r => !string.IsNullOrEmpty(r.DriverFilePath)).ToList();
                        }
                    }
                }
            }

            rootDriversPath = rootContentDirectory;
            return null;
        }

        /// <summary>
        /// Get driver packages root directory.
        /// </summary>
        /// <param name="rootContentDirectory"></param>
        /// <param name="system"></param>
        /// <param name="osComponent"></param>
        /// <param name="osArch"></param>
        /// <returns></returns>
        private static string GetSystemDriversRootDirectory(string rootContentDirectory, SystemComponent system, SystemOS osComponent, string osArch)
        {
            // Candidates are tried in order: root\Type\arch, then root\Model\Type\arch, then the
            // root alone. For root "E:\", Type "Win10" and arch "x64", the first candidate is
            // "E:\Win10\x64".
            var path = Path.Combine(rootContentDirectory, osComponent.Type, osArch);
            var isValid = Directory.Exists(path);
            if (!isValid)
            {
                path = Path.Combine(rootContentDirectory, system.Model, osComponent.Type, osArch);
                isValid = Directory.Exists(path);
            }
            if (!isValid)
            {
                path = rootContentDirectory;
            }
            return path;
        }
       
        /// <summary>
        /// Find driver packages path under root path(Removable media) 
        /// </summary>
        /// <param name="rootContentDirectory"></param>
        /// <param name="system"></param>
        /// <param name="osComponent"></param>
        /// <param name="osArch"></param>
        /// <param name="driverInfo"></param>
        /// <returns></returns>
        private static bool FillDriverFilePath(string rootContentDirectory, SystemComponent system, SystemOS osComponent, string osArch, ReleaseDriverInfo driverInfo)
        {
            try
            {
                var isValid = false;
                // A release with no packages keeps its existing DriverFilePath, empty by default,
                // and is reported as not found.
                if (driverInfo.Packages != null && driverInfo.Packages.Count > 0)
                {
                    var driverPackage = driverInfo.Packages[0];
                    // Check file path from package captured in the list
                    var parentDirectory = driverPackage.SourcePath.Substring(0, driverPackage.SourcePath.IndexOf(driverInfo.ReleaseID, StringComparison.InvariantCultureIgnoreCase) + driverInfo.ReleaseID.Length);
                    driverInfo.DriverFilePath = Path.Combine(rootContentDirectory, parentDirectory);
                    isValid = Directory.Exists(driverInfo.DriverFilePath);
                    if (!isValid)
                    {
                        // Check file path using OS and Category type
                        parentDirectory = Path.Combine(osComponent.Type, osArch, driverInfo.Category, driverInfo.ReleaseID);
                        driverInfo.DriverFilePath = Path.Combine(rootContentDirectory, parentDirectory);
                        isValid = Directory.Exists(driverInfo.DriverFilePath);
                    }
                    if (!isValid)
                    {
                        // Check file path using OS and Category type
                        parentDirectory = Path.Combine(system.Model, osComponent.Type, osArch, driverInfo.Category, driverInfo.ReleaseID);
                        driverInfo.DriverFilePath = Path.Combine(rootContentDirectory, parentDirectory);
                        isValid = Directory.Exists(driverInfo.DriverFilePath);
                    }
                    if (!isValid)
                    {
                        // Last resort: lists every directory under the root whose name matches the
                        // release ID, at any depth. The first whose full path contains the
                        // architecture string, compared case-sensitively, is taken.
                        foreach (var directory in System.IO.Directory.GetDirectories(rootContentDirectory, driverInfo.ReleaseID, System.IO.SearchOption.AllDirectories))
                        {
                            if (directory.Contains(osArch))
                            {
                                driverInfo.DriverFilePath = directory;
                                break;
                            }
                        }
                        // If the search found nothing, DriverFilePath still holds the last probed
                        // path, which does not exist, so it is cleared to null.
                        isValid = Directory.Exists(driverInfo.DriverFilePath);
                        if (!isValid)
                        {
                            driverInfo.DriverFilePath = null;
                        }
                    }
                }

                return isValid;
            }
            catch (Exception ex)
            {
                // Ignore exceptions since this is not critical currently
                Logger.Debug(ex.ToString(), ex);
                // Any exception, such as a folder that cannot be listed during the search, is
                // logged at debug level and reported as not found without rethrowing.
                return false;
            }
        }
    }
}
