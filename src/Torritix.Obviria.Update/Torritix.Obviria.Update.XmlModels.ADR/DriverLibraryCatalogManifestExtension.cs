/*
 * Picks the one driver package from a parsed catalog that fits a machine described by a WmiQuery.
 * GetDriverPackageBySystem first narrows the catalog's packages to those of type WIN whose
 * supported models match the system ID, testing them in parallel. It then walks that list and
 * returns the first package with a supported OS entry that matches the architecture, major and
 * minor version, vendor and OS code. System IDs are compared through a regex that ignores case and
 * leading zeros, and null comes back whenever a stage finds nothing.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Update.Operations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update.XmlModels.ADR
{
    public static class DriverLibraryCatalogManifestExtension
    {
        /// <summary>
        /// Returns null when the catalog has no packages, when no package lists the system ID, or
        /// when none of the packages listing it fits the OS. The WmiQuery fields are read once and
        /// passed down.
        /// </summary>
        public static DriverPackage GetDriverPackageBySystem(this DriverLibraryCatalogManifest objThis, WmiQuery wmiQuery)
        {
            var systemId = wmiQuery.SystemId;
            var arch = wmiQuery.Architecture;
            var vendor = wmiQuery.Vendor;
            var version = wmiQuery.Version;
            var osName = wmiQuery.OSName;

            DriverPackage drivrPackage = null;
            if (objThis.DriverPackages != null && objThis.DriverPackages.Count > 0)
            {
                var driverPackages = GetListOfDriverPackagesByModel(systemId, objThis.DriverPackages);
                if (driverPackages != null && driverPackages.Count > 0)
                {
                    var driverPkg = GetDriverLibraryByOs(driverPackages, arch, vendor, version, osName);
                    if (driverPkg != null)
                    {
                        drivrPackage = driverPkg;
                    }
                }
            }

            return drivrPackage;
        }

        /// <summary>
        /// Get driver package by model and OS filter
        /// </summary>
        /// <param name="driverPackages"></param>
        /// <param name="pArch"></param>
        /// <param name="vendor"></param>
        /// <param name="version"></param>
        /// <param name="osName"></param>
        /// <returns></returns>
        private static DriverPackage GetDriverLibraryByOs(List<DriverPackage> driverPackages, string pArch, string vendor, string version, string osName)
        {
            // Packages are checked in list order, and each package's OS entries in turn. The first
            // package with any matching entry wins, so later matches are never looked at.
            foreach (var driverPkg in driverPackages)
            {
                if (driverPkg.SupportedOperatingSystems != null && driverPkg.SupportedOperatingSystems.OSs.Count > 0)
                {
                    foreach (var supportedOs in driverPkg.SupportedOperatingSystems.OSs)
                    {
                        var arch = supportedOs.OsArchitecture;
                        // An entry with no osArch attribute is treated as x86, and the value "any"
                        // accepts every architecture. The lowercased entry value is compared with
                        // pArch exactly as passed, so pArch must already be lowercase to match.
                        if (string.IsNullOrEmpty(arch))
                        {
                            arch = "x86";
                        }
                        if (arch.ToLower() == pArch || arch.ToLower() == "any")
                        {
                            // Only the major and minor parts of the parsed versions must agree, so
                            // a query for 10.0 fits an entry for 10.0. Vendor and OS code must
                            // match ignoring case.
                            if (VersionEx.Parse(supportedOs.Version).Major == VersionEx.Parse(version).Major
                                && VersionEx.Parse(supportedOs.Version).Minor == VersionEx.Parse(version).Minor
                                && supportedOs.Vendor.ToLower() == vendor.ToLower()
                                && supportedOs.Code.ToLower() == osName.ToLower())
                            {
                                return driverPkg;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets list of driver packages by model
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="driverPackages"></param>
        /// <returns></returns>
        private static List<DriverPackage> GetListOfDriverPackagesByModel(string systemId, List<DriverPackage> driverPackages)
        {
            var result = new List<DriverPackage>();
            var sync = new Object();
            // Packages are tested in parallel, so the shared result list is only touched under the
            // lock. Items land in whatever order the iterations finish, which need not be catalog
            // order.
            Parallel.ForEach(driverPackages, (driverPkg) =>
            {
                if (string.Equals(driverPkg.DriverPackageType.ToUpperInvariant(), "WIN", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (driverPkg.SupportedSystems != null)
                    {
                        // A package qualifies if any model under any of its brands has a system ID
                        // matching the query.
                        if (driverPkg.SupportedSystems.Brands.Any(b => b.Models.Any(m => CompareSystemId(m.SystemID, systemId))))
                        {
                            lock (sync)
                            {
                                result.Add(driverPkg);
                            }
                        }
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Compare system id using regex
        /// </summary>
        /// <param name="platformBiosId">Driver package model id</param>
        /// <param name="systemId">Given model id</param>
        /// <returns>true if the system id is a match; false otherwise</returns>
        private static bool CompareSystemId(string platformBiosId, string systemId)
        {
            bool returnStatus = false;
            // A new case-insensitive regex is built for every comparison. systemId supplies the
            // pattern, and platformBiosId is the text being tested.
            var instance = new Regex(GetSystemIdRegEx(systemId), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (instance.IsMatch(platformBiosId))
            {
                returnStatus = true;
            }
            return returnStatus;
        }

        /// <summary>
        /// Build regex by for driver package model id
        /// </summary>
        /// <param name="id">Given model id</param>
        /// <returns></returns>
        private static string GetSystemIdRegEx(string id)
        {
            // Leading zeros are stripped from the id and replaced by "0*", so any count of leading
            // zeros matches. For "0A5C" the pattern is "^0*A5C$", which matches "A5C", "0a5c" and
            // "000A5C" but not "A5C1".
            return String.Format("^0*{0}$", id.TrimStart(new char[] { '0' }));
        }
    }
}
