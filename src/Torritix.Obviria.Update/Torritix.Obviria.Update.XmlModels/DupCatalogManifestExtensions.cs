/*
 * Filters a catalog's software components down to those that apply to a scanned system. Both
 * GetSystemComponents overloads run the same chain: drop Linux packages by package type, then keep
 * components whose supported models match the system ID or that name none. Next they keep
 * components whose supported OS list matches the inventory OS or is empty, and pass the rest to
 * the DCH/legacy classification. The manifest overload also drops any component whose path
 * contains "..". The system-ID and OS filters run in parallel, so their output order need not
 * follow the input order.
 */
namespace Torritix.Obviria.Update.XmlModels
{
    using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Logger;
    /// <summary>
    /// Extensions for DUP Catalog Manifest, organized by file type and class
    /// </summary>
    public static class DupCatalogManifestExtensions
    {
        static readonly ILog _Logger = LogManager.GetLogger(typeof(DupCatalogManifestExtensions));

        private const string LinuxPkgcode = "LLXP";

        /// <summary>
        /// When true, components listing no supported models pass the system-ID filter.
        /// </summary>
        private const bool IncludeUndefinedComponents = true;

        public static List<SoftwareComponent> GetSystemComponents(this DupCatalogManifest manifest,
               ScanInventory inventory)
        {
            // The nested calls run innermost first. Copying into a new list leaves
            // manifest.SoftwareComponents unchanged, but the component objects are shared, and the
            // DCH step edits them in place.
            var filteredComponents = DchDupCatalogManifestExtensions.DetermineSoftwareComponentDeviceType(GetInventoryOsComponents(
                                        GetInventorySystemIdComponents(
                                        RemoveLinuxComponents(
                                        new List<SoftwareComponent>(
                                        manifest.SoftwareComponents.Where(component => !component.ManifestPath.Contains(".."))))// filter out potentially hacked update
                                        , IncludeUndefinedComponents, inventory.GetSystemID()),
                                        inventory.GetOperatingSystemInfo()),
                                        inventory.GetOperatingSystemInfo());
            return filteredComponents;
        }

        public static List<SoftwareComponent> GetSystemComponents(this List<SoftwareComponent> components, ScanInventory inventory)
        {
            // remove linux components if exists
            components = RemoveLinuxComponents(components);

            string systemID = inventory.GetSystemID();

            components = GetInventorySystemIdComponents(components, IncludeUndefinedComponents, systemID);

            InvColOperatingSystem OS = inventory.GetOperatingSystemInfo();

            components = GetInventoryOsComponents(components, OS);

            components = DchDupCatalogManifestExtensions.DetermineSoftwareComponentDeviceType(components, OS);

            return components;
        }

        /// <summary>
        /// A component with models is kept if any model's SystemID matches. One without models,
        /// meaning no SupportedSystems or only empty brands, is kept only when includeUndefined is
        /// true.
        /// </summary>
        public static List<SoftwareComponent> GetInventorySystemIdComponents(this List<SoftwareComponent> listComponents, bool includeUndefined,
               string systemId)
        {
            var result = new List<SoftwareComponent>();
            object sync = new object();
            try
            {
                // Each component is handled as its own iteration. The lock serialises appends to
                // the shared list, and return ends only that component's iteration.
                Parallel.ForEach(listComponents, component =>
                {
                    var models = new List<ComponentModel>();
                    if (component.SupportedSystems != null)
                    {
                        foreach (var brand in component.SupportedSystems.Brands)
                        {
                            models.AddRange(brand.Models);
                        }
                    }
                    if (models.Count > 0)
                    {
                        foreach (var model in models)
                        {
                            if (SystemIDsAreSame(model.SystemID, systemId))
                            {
                                lock (sync)
                                {
                                    result.Add(component);
                                }
                                return; 
                            }
                        }
                    }
                    else if (includeUndefined)
                    {
                        lock (sync)
                        {
                            result.Add(component);
                        }
                    }
                });
                return result;
            }
            catch (Exception ex)
            {
                // Parallel.ForEach reports body exceptions as an AggregateException, which is
                // traced and rethrown as is.
                Trace.WriteLine(ex);
                throw;
            }
        }
        
        /// <summary>
        /// A component with no supported OS list is kept. Otherwise the first matching OS entry
        /// adds it once.
        /// </summary>
        public static List<SoftwareComponent> GetInventoryOsComponents(this List<SoftwareComponent> catalog, InvColOperatingSystem invOs)
        {
            var result = new List<SoftwareComponent>();
            object sync = new object();
            Parallel.ForEach(catalog, comp =>
            {
                if (comp.SupportedOperatingSystems != null && comp.SupportedOperatingSystems.OSs.Count > 0)
                {
                    foreach (var os in comp.SupportedOperatingSystems.OSs)
                    {
                        // Look only for a match
                        if (!IsOsMismatch(os, invOs))
                        {
                            lock (sync)
                            {
                                result.Add(comp);
                            }
                            return;
                        }
                    }
                }
                else
                {
                    lock (sync)
                    {
                        result.Add(comp);
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Vendor and version must match case-insensitively, and so must architecture unless it is
        /// "all". An empty component architecture counts as x86, so it matches an x86 inventory but
        /// not an x64 one.
        /// </summary>
        private static bool IsOsMismatch(ComponentOS componentOs, InvColOperatingSystem inventoryOs)
        {
            var componentOsArchitecture = componentOs.CpuArchitecture;
            if (String.IsNullOrEmpty(componentOsArchitecture))
                componentOsArchitecture = "x86";
            var mismatchedArchitecture = !String.Equals(componentOsArchitecture, inventoryOs.Arch,
                StringComparison.CurrentCultureIgnoreCase);
            var isArchValid = componentOsArchitecture.ToLower() != "all";

            var mismatchedVendor = !String.Equals(componentOs.Vendor, inventoryOs.Vendor,
                StringComparison.CurrentCultureIgnoreCase);
            var mismatchedVersion = !String.Equals(componentOs.Version, inventoryOs.Version,
                StringComparison.CurrentCultureIgnoreCase);

            return ((isArchValid && mismatchedArchitecture) || mismatchedVendor || mismatchedVersion);
        }

        private static List<SoftwareComponent> RemoveLinuxComponents(List<SoftwareComponent> listComponents)
        {
            var result = new List<SoftwareComponent>();

            // Codes are space-separated. With the single code, the result is every component whose
            // upper-cased PackageType differs from it.
            var listLinuxPackageTypeCodes = LinuxPkgcode.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var packageTypeCode in listLinuxPackageTypeCodes)
            {
                result = listComponents.FindAll(component => component.PackageType.ToUpper() != packageTypeCode);
            }

            return result;
        }

        private static bool SystemIDsAreSame(string platformBiosId, string systemId)
        {
            var result = false;

            // The regex is built for each call from the inventory system ID, so leading zeros on
            // either side are ignored and letters compare case-insensitively.
            var sysIdRegEx = new Regex(GetSystemIdRegEx(systemId),
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (sysIdRegEx.IsMatch(platformBiosId))
                result = true;

            return result;
        }

        private static string GetSystemIdRegEx(string id)
        {
            // For id "007A" the pattern is ^0*7A$, which matches "7A", "07a" and "0007A" but not
            // "17A". An all-zero id gives ^0*$.
            return String.Format("^0*{0}$", id.TrimStart(new Char[] { '0' }));
        }
    }
}
