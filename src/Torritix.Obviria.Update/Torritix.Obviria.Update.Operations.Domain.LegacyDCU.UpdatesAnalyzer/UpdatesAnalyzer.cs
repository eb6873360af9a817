/*
 * Works out which catalog updates to offer a system, starting from an inventory file and a catalog
 * that is either preloaded or read from disk. DetermineUpdates runs a fixed pipeline on one
 * DupCatalogAnalyzer: it applies precedence green and block lists, splits results into ring
 * fallback buckets, then passes the chosen list through successive filters for recent release,
 * demotion, prior install, ISV lock and certification, delay, insecurity and missing dependencies,
 * and finally adds prerequisites. When a filter leaves nothing, it sets a matching auxiliary code
 * on the shared scan results object and returns an empty list. Requested SWB entries, held in a
 * static list, get not-applicable reasons along the way. GetHiddenApplicableUpdates separately
 * returns the dependency-free hidden-list updates that apply to the system.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    /// <summary>
    /// Holds all inputs of one analysis as readonly fields set by the constructor, so one instance
    /// analyses one inventory against one catalog configuration.
    /// </summary>
    public class UpdatesAnalyzer
    {
        /// <summary>
        /// Only the Greenlist, Blocklist and Ignore flags are tested, and each one gates its own
        /// precedence step.
        /// </summary>
        private readonly PrecedenceFlags _capabilities;
        /// <summary>
        /// Passed unchanged to every GetSystemUpdates call in the pipeline.
        /// </summary>
        private readonly string _forceSingleUpdateId;
        private readonly string _catalogPath;
        /// <summary>
        /// When non-null, GetCatalogData returns it instead of loading the catalog from
        /// _catalogPath.
        /// </summary>
        private readonly CatalogInfo _selectedCatalog;
        private readonly string _isvCatalogPath;
        private readonly string _precedenceCatalogPath;
        private readonly string _inventoryFilePath;
        /// <summary>
        /// Forwarded to PrecedenceCatalog.RemoveDelayedComponents. Unlike the
        /// ExcludeUpdatesFromLastNDays setting, it is not applied by this class itself.
        /// </summary>
        private readonly int _installDelayInDays;
        private readonly ClientCatalogType _catalogType;
        /// <summary>
        /// A null or empty list means FlagAsIsvLocked locks nothing.
        /// </summary>
        private readonly List<string> _ignoredComponentIds;
        /// <summary>
        /// When true, prior-install and prior-failure flagging and ISV locking are all skipped.
        /// </summary>
        private readonly bool _isCustomListsIgnored;
        /// <summary>
        /// Receives an auxiliary scan code each time a pipeline stage ends the scan early.
        /// </summary>
        private readonly ExtendedApplicableUpdatesData _extendedScanResults;

        /// <summary>
        /// The smallest number of ring buckets built, whatever the ring version.
        /// </summary>
        private const int _DefaultFallBackCount = 3;

        /// <summary>
        /// Only stores its arguments. The inventory file is checked for existence later, on each
        /// public call.
        /// </summary>
        public UpdatesAnalyzer(string inventoryFilePath, string catalogPath, string isvCatalogPath, string precedenceCatalogPath, PrecedenceFlags capabilities, ClientCatalogType catalogType, ExtendedApplicableUpdatesData scanResults, List<string> ignoreComponentIdList = null, string forceSingleUpdate = "", int installDelayInDays = 0, bool isCustomListIgnored = false, CatalogInfo selectedCatalog = null)
        {
            _inventoryFilePath = inventoryFilePath;
            _catalogPath = catalogPath;
            _isvCatalogPath = isvCatalogPath;
            _precedenceCatalogPath = precedenceCatalogPath;
            _catalogType = catalogType;
            _ignoredComponentIds = ignoreComponentIdList;
            _capabilities = capabilities;
            _forceSingleUpdateId = forceSingleUpdate;
            _installDelayInDays = installDelayInDays;
            _isCustomListsIgnored = isCustomListIgnored;
            _selectedCatalog = selectedCatalog;
            _extendedScanResults = scanResults;
        }

        /// <summary>
        /// The default testDate value means "now". testDate is used only by the delayed-precedence
        /// step. Any exception is traced together with both paths and then rethrown.
        /// </summary>
        public List<ComponentInfo> DetermineUpdates(string ApplicationName, DateTime testDate = new DateTime())
        {
            if (String.IsNullOrWhiteSpace(_inventoryFilePath) || !File.Exists(_inventoryFilePath))
            {
                _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.FailedInventoryValidation);
                return new List<ComponentInfo>();
            }
            if (testDate == new DateTime())
                testDate = DateTime.Now;

            try
            {
                // Entries in this shared list are mutated in place further down, so callers of
                // ListOfRequestedSWB see the reasons assigned here.
                var requestedSWB = ListOfRequestedSWB.GetListofRequestedSWB();

                // The inventory is parsed once here, and the catalog is either the preselected one
                // or loaded from disk.
                var dupCatalogAnalyzer = new DupCatalogAnalyzer(Utils.GetInventoryData(_inventoryFilePath), GetCatalogData(), _catalogType);

                // No precedence catalog is loaded for ISV catalogs. With it null, the green-list,
                // block-list and delayed-precedence steps below are all skipped.
                var precedenceCatalog = _catalogType != ClientCatalogType.Isv ? new PrecedenceCatalog(_precedenceCatalogPath) : null;
                List<SoftwareComponent> applicableGreenList = new List<SoftwareComponent>();
                if (_capabilities.HasFlag(PrecedenceFlags.Greenlist))
                {
                    if (precedenceCatalog?.GreenList != null)
                    {
                        // The green list is used as loaded, without narrowing to this system. The
                        // block list below, by contrast, is narrowed first.
                        applicableGreenList = precedenceCatalog.GreenList;
                        precedenceCatalog.GreenList = applicableGreenList;
                        precedenceCatalog.LogGreenListItems();
                    }
                }

                var applicablePromotedUpdate = new List<SoftwareComponent>();
                if (_capabilities.HasFlag(PrecedenceFlags.Blocklist))
                    if (precedenceCatalog?.BlockList != null)
                    {
                        // Narrows the block list to components applicable to this system. The
                        // narrowed list later drives demotion removal and the BlockListed reason.
                        applicablePromotedUpdate = dupCatalogAnalyzer.GetApplicableSoftwareComponentsForSystem(_extendedScanResults, precedenceCatalog.BlockList, _inventoryFilePath);
                        precedenceCatalog.BlockList = applicablePromotedUpdate;
                    }

                // Runs even when the green list is empty or disabled, in which case an empty list
                // is passed.
                dupCatalogAnalyzer.AddGreenListUpdates(applicableGreenList);

                var baseCatalogs = dupCatalogAnalyzer.GetCatalogData();

                // An unparsable ring version falls back to the default constant.
                int ringVersion;
                var ringVertmp = int.TryParse(UpdateOperation.RingVersion, out ringVersion) ?
                                             ringVersion : Convert.ToInt32(UpdateOperation.DEFAULT_RING_VERSION);

                // This list needs to be 3 minimum, for variable catalog's we do not know how nested a version 
                // might be and if we drop a fallback size that is lower than necessary we'll not get the appropriate 
                // supported payload
                var systemUpdatesList = Enumerable.Range(0, Math.Max(ringVertmp + 1, _DefaultFallBackCount)).Select(
                        arr => new List<ComponentInfo>()).ToList();

                // Bucket 0 holds what the full base catalog yields for this system.
                List<ComponentInfo> applicableSWComponentsList = dupCatalogAnalyzer.GetSystemUpdates(_extendedScanResults, _forceSingleUpdateId, baseCatalogs);

                systemUpdatesList[0] = applicableSWComponentsList.ToList();

                var ringCount = 1;
                // Loops over the same count used to size the buckets, so every bucket gets filled.
                var cnt = (ringVertmp < _DefaultFallBackCount) ? _DefaultFallBackCount : (ringVertmp + 1);
                for (; ringCount < (cnt); ringCount++)
                {
                    // Removes every release already picked in earlier buckets, comparing
                    // ReleaseIDs case-insensitively. Because of this, bucket N holds what the
                    // system would be offered if buckets 0 to N-1 were not available.
                    baseCatalogs.RemoveAll(x => applicableSWComponentsList.Any(sc =>
                        x.ReleaseID.ToUpperInvariant().Equals(sc.ReleaseID.ToUpperInvariant())));

                    systemUpdatesList[ringCount] = dupCatalogAnalyzer.GetSystemUpdates(_extendedScanResults, _forceSingleUpdateId, baseCatalogs).ToList();

                    // Accumulating across passes ensures that the next pass removes the releases
                    // from all earlier buckets, not only the last one.
                    applicableSWComponentsList.AddRange(systemUpdatesList[ringCount].ToList());
                }

                // The accumulated list is cleared and rebuilt from the buckets chosen for the
                // ring. For example, ring 3 builds four buckets and keeps only bucket 3.
                applicableSWComponentsList.Clear();
                switch (ringVertmp)
                {
                    case 0:
                        // Ring 0 takes buckets 0, 1 and 2 together.
                        applicableSWComponentsList.AddRange(systemUpdatesList.Take(_DefaultFallBackCount).SelectMany(x => x).ToList());
                        break;
                    case 1:
                        // Ring 1 skips bucket 0 and takes buckets 1 and 2.
                        applicableSWComponentsList.AddRange(systemUpdatesList.Skip(1).Take(2).SelectMany(x => x).ToList());
                        break;
                    default:
                        applicableSWComponentsList.AddRange(systemUpdatesList[ringVertmp].ToList());
                        break;
                }

                // Requested SWBs that still have no reason and were not picked for this ring are
                // marked obsolete. The comparison is by exact ReleaseID.
                if (requestedSWB != null && requestedSWB.Count > 0)
                {
                    foreach (RequestedSWB swb in requestedSWB.Where(r => !applicableSWComponentsList.Select(x => x.ReleaseID).Contains(r.ReleaseID) &&
                                                                         r.ExtendedNotApplicableReturnCode == ExtendedNotApplicableReturnCode.None))
                        swb.ExtendedNotApplicableReturnCode = ExtendedNotApplicableReturnCode.NotApplicableAsObselete;
                }

                // Applies only to DCU or DCDM client names and only for a positive setting. A
                // non-numeric setting makes Convert.ToInt32 throw FormatException, which the catch
                // logs and rethrows.
                if (Constants.Client.IsDCUorDCDMClient(ApplicationName) &&
                   Convert.ToInt32((string)Settings.General.ExcludeUpdatesFromLastNDays) > 0)
                {
                    applicableSWComponentsList =
                        GetUpdatesOlderThanNDays(applicableSWComponentsList,
                            Convert.ToInt32((string)Settings.General.ExcludeUpdatesFromLastNDays));
                }

                // A true result ends the whole scan with an empty list, not just the removal of
                // the demoted entries.
                if (dupCatalogAnalyzer.RemoveDemotedUpdates(applicablePromotedUpdate, applicableSWComponentsList))
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.RemoveDemotedUpdates);
                    return new List<ComponentInfo>();
                }

                // Fresh catalog data is reduced to the chosen releases, case-insensitively. It
                // then serves as the catalog for the final GetSystemUpdates pass.
                var scanInventoryComponents = dupCatalogAnalyzer.GetCatalogData();
                scanInventoryComponents.RemoveAll(x => !applicableSWComponentsList.Any(sc =>
                        x.ReleaseID.ToUpperInvariant().Equals(sc.ReleaseID.ToUpperInvariant())));

                if (requestedSWB != null)
                {
                    if (requestedSWB.Count > 0)
                    {
                        var blockReleaseId = applicablePromotedUpdate.Select(blockList => blockList.ReleaseID).ToList();

                        foreach (var swb in requestedSWB)
                        {
                            // Only entries that are still without a reason are classified. Block
                            // listing wins, and otherwise a prior success is checked before a
                            // prior failure. Entries matching none of these keep None.
                            if (swb.ExtendedNotApplicableReturnCode == ExtendedNotApplicableReturnCode.None)
                            {
                                if (blockReleaseId.Contains(swb.ReleaseID))
                                {
                                    swb.ExtendedNotApplicableReturnCode = ExtendedNotApplicableReturnCode.BlockListed;
                                }
                                else
                                {
                                    if (IgnoreList.CheckIfUpdatePreviouslySucceeded(swb.ReleaseID))
                                    {
                                        swb.ExtendedNotApplicableReturnCode = ExtendedNotApplicableReturnCode.InstallationSuccess;
                                    }
                                    else if (IgnoreList.CheckIfUpdatePreviouslyFailed(swb.ReleaseID))
                                    {
                                        swb.ExtendedNotApplicableReturnCode = ExtendedNotApplicableReturnCode.InstallationFailed;
                                    }
                                }
                            }
                        }
                    }
                }

                // Set before the final GetSystemUpdates pass. Nothing in this method resets it.
                ListOfRequestedSWB.ExecuteHigherVersionCheck = true;

                // Recomputes the applicable updates from the reduced catalog, so the result is
                // rebuilt for this system rather than reused from the ring buckets.
                applicableSWComponentsList = dupCatalogAnalyzer.GetSystemUpdates(_extendedScanResults, _forceSingleUpdateId, scanInventoryComponents);
                if (applicableSWComponentsList?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.GetSystemUpdates);
                    return new List<ComponentInfo>();
                }

                // Despite the name, only previously installed updates are removed here. Failed
                // ones are flagged but kept.
                applicableSWComponentsList = RemovedLockedComponents(applicableSWComponentsList);
                if (applicableSWComponentsList?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.RemovedLockedComponents);
                    return new List<ComponentInfo>();
                }

                // Marks matching driver components as ISV locked but does not remove them, so no
                // empty-list check follows.
                applicableSWComponentsList = FlagAsIsvLocked(applicableSWComponentsList);

                if (_catalogType == ClientCatalogType.Isv)
                {
                    // For ISV catalogs, components without certification data are dropped and
                    // their ReleaseIDs are traced.
                    applicableSWComponentsList = RemoveNonIsvComponents(applicableSWComponentsList);

                    if (applicableSWComponentsList?.Count == 0)
                    {
                        _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.RemoveNonIsvComponents);
                        return new List<ComponentInfo>();
                    }
                }

                // Apply delayed precedence if enabled
                if (!_capabilities.HasFlag(PrecedenceFlags.Ignore) && precedenceCatalog != null)
                {
                    // A null result from RemoveDelayedComponents keeps the list as it was before
                    // this step.
                    applicableSWComponentsList = precedenceCatalog.RemoveDelayedComponents(_installDelayInDays, applicableSWComponentsList, testDate, _capabilities.HasFlag(PrecedenceFlags.Greenlist)) ?? applicableSWComponentsList;
                }

                if (applicableSWComponentsList?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.DelayedPrecedence);
                    return new List<ComponentInfo>();
                }

                // Insecure components are removed by the analyzer. An empty result ends the scan
                // with its own code.
                applicableSWComponentsList = dupCatalogAnalyzer.RemoveInsecureComponents(applicableSWComponentsList);

                if (applicableSWComponentsList?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.RemoveInsecureComponents);
                    return new List<ComponentInfo>();
                }

                if (applicableSWComponentsList?.Count > 0)
                {
                    // Dependency information must be attached first, because the removal on the
                    // next line relies on it to find components with missing dependencies.
                    applicableSWComponentsList = dupCatalogAnalyzer.GetDependencyInformation(applicableSWComponentsList);
                }
                applicableSWComponentsList = dupCatalogAnalyzer.RemoveComponentsWithMissingDependencies(applicableSWComponentsList);

                if (applicableSWComponentsList?.Count == 0)
                {
                    _extendedScanResults.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.RemoveComponentsWithMissingDependencies);
                    return new List<ComponentInfo>();
                }

                // The final step adds prerequisite components and is not followed by an empty-list
                // check.
                applicableSWComponentsList = dupCatalogAnalyzer.GetPrerequisiteComponents(applicableSWComponentsList);
                return applicableSWComponentsList;
            }
            catch (Exception ex)
            {
                // Traces both input paths and the exception type. The bare throw then rethrows
                // while keeping the original stack trace.
                Trace.WriteLine($"CatalogPath {_catalogPath}");
                Trace.WriteLine($"InventoryPath {_inventoryFilePath}");
                Trace.WriteLine(ex);
                Trace.WriteLine($"Error :{ex.GetType()}");
                throw;
            }
        }

        /// <summary>
        /// Get the Hidden Applicable Updates
        /// </summary>
        /// <returns></returns>
        public List<ComponentInfo> GetHiddenApplicableUpdates()
        {
            // Unlike DetermineUpdates, this path sets no auxiliary scan codes on early returns.
            var response = new List<ComponentInfo>();
            if (String.IsNullOrWhiteSpace(_inventoryFilePath) || !File.Exists(_inventoryFilePath))
            {
                return new List<ComponentInfo>();
            }

            var inventoryData = Common.Utils.GetInventoryData(_inventoryFilePath);

            // An empty CatalogInfo is enough here because the analyzer works only on the hidden
            // list, not on the main catalog.
            var catalogInfo = new CatalogInfo();
            var dupCatalogAnalyzer = new DupCatalogAnalyzer(inventoryData, catalogInfo, _catalogType);

            // Loaded for every catalog type, including ISV, unlike in DetermineUpdates.
            var precedenceCatalog = new PrecedenceCatalog(_precedenceCatalogPath);

            var hiddenUpdates = new List<SoftwareComponent>();
            if (precedenceCatalog.HiddenList != null)
            {
                hiddenUpdates = precedenceCatalog.HiddenList;
            }

            // Narrows the hidden list to components matching this system's inventory.
            var hiddenUpdateSystemComponents = hiddenUpdates.GetSystemComponents(inventoryData);

            if (hiddenUpdateSystemComponents?.Count <= 0)
            {
                return response;
            }

            var systemComponentsWithNoDependency = new List<SoftwareComponent>();
            // Keeps only components whose devices all list zero dependencies. Legacy components
            // are checked through SupportedDevices and DCH components through SupportedDCHDevices,
            // and components of any other device type are dropped. A component with no devices
            // passes, because All is true on an empty sequence.
            foreach (var component in hiddenUpdateSystemComponents)
            {
                if (component.SupportedDeviceType == SupportedDeviceType.Legacy && component.SupportedDevices.Devices.All(x => x.Dependencies.Count == 0))
                {
                    systemComponentsWithNoDependency.Add(component);
                }
                else if (component.SupportedDeviceType == SupportedDeviceType.DCH && component.SupportedDCHDevices.Devices.All(x => x.Dependencies.Count == 0))
                {
                    systemComponentsWithNoDependency.Add(component);
                }
            }

            if (systemComponentsWithNoDependency.Count == 0)
            {
                return response;
            }
            // Older versions are dropped before the applicability check, so only the newest hidden
            // release per component is considered.
            systemComponentsWithNoDependency = dupCatalogAnalyzer.RemovePreviousVersions(systemComponentsWithNoDependency, true);
            response = dupCatalogAnalyzer.ApplicableSystemUpdates(systemComponentsWithNoDependency, true, false).ToComponentInfo();
            // Previously installed hidden updates are removed. Failed ones stay but carry
            // IsFailed.
            response = RemovedLockedComponents(response);

            return response;
        }

        /// <summary>
        /// A component counts as certified only when its ISVCertificationList exists and has at
        /// least one entry. Every other component is traced and then left out of the returned new
        /// list.
        /// </summary>
        private static List<ComponentInfo> RemoveNonIsvComponents(List<ComponentInfo> components)
        {
            var notIsvCertifiedComponents = components.Where(component => component.ISVCertifications?.ISVCertificationList == null
                || component.ISVCertifications.ISVCertificationList.Count < 1);
            // Materialises the query once, so that Any, Count and the ReleaseID join do not each
            // re-run the filter.
            var cnNotIsvCertifiedComponents = notIsvCertifiedComponents as IList<ComponentInfo> ?? notIsvCertifiedComponents.ToList();
            if (cnNotIsvCertifiedComponents.Any())
            {
                var releaseIDsOfNonComplientComponents = String.Join(", ", cnNotIsvCertifiedComponents.Select(component => component.ReleaseID).ToArray());
                Trace.WriteLine($"{cnNotIsvCertifiedComponents.Count()} ISV updates found in ISV " +
                                $"catalog with no certification data. ReleaseIDs: " +
                                $"{releaseIDsOfNonComplientComponents}");
            }
            components = components.Where(component =>
                    component.ISVCertifications?.ISVCertificationList != null && component.ISVCertifications.ISVCertificationList.Any()).ToList();
            return components;
        }

        /// <summary>
        /// Returns the same list unchanged when custom lists are ignored or when no component has a
        /// recorded success or failure.
        /// </summary>
        private List<ComponentInfo> RemovedLockedComponents(List<ComponentInfo> components)
        {
            if (_isCustomListsIgnored)
            {
                return components;
            }

            var installedComponents =
                components.Where(
                    component => IgnoreList.CheckIfUpdatePreviouslySucceeded(component.ReleaseID)).ToList();

            var failedComponents =
                components.Where(
                    component => IgnoreList.CheckIfUpdatePreviouslyFailed(component.ReleaseID)).ToList();

            if (installedComponents.Count < 1 && failedComponents.Count < 1)
            {
                return components;
            }

            return FlagInstalledAndFailedComponents(components, installedComponents, failedComponents);
        }

        /// <summary>
        /// Flags IsInstalled and IsFailed on the shared component objects so callers can see what
        /// was skipped. Only the installed ReleaseIDs are then pruned, starting from the root
        /// nodes.
        /// </summary>
        private static List<ComponentInfo> FlagInstalledAndFailedComponents(
            IEnumerable<ComponentInfo> components,
            List<ComponentInfo> installedComponents,
            List<ComponentInfo> failedComponents)
        {
            var installedGuids = installedComponents.Select(component => component.SoftwareComponent.ReleaseID).ToList();
            var failedGuids = failedComponents.Select(component => component.SoftwareComponent.ReleaseID).ToList();

            if (installedGuids.Count > 0 || failedGuids.Count > 0)
            {
                // Add info about installed Update, so that CI can know what was skipped.
                foreach (var component in components)
                {
                    if (installedGuids.Contains(component.ReleaseID))
                    {
                        component.SoftwareComponent.IsInstalled = true;
                    }
                    if (failedGuids.Contains(component.ReleaseID))
                    {
                        component.SoftwareComponent.IsFailed = true;
                    }
                }
            }

            // Copies the components so the pruning works on a new list. The caller's list is left
            // as it was, although its objects keep the flags set above.
            var filteredComponents = components.ToList();
            DupCatalogAnalyzer.RemoveNodesStartingAtRoot(filteredComponents, installedGuids);
            return filteredComponents;
        }

        /// <summary>
        /// Null input gives null back. The lock is a flag on the component, and locked components
        /// stay in the list.
        /// </summary>
        private List<ComponentInfo> FlagAsIsvLocked(List<ComponentInfo> components)
        {
            if (components == null) return null;

            // Clears earlier lock flags first, so the result reflects only the current ignore
            // list, even on the early returns below.
            components.ForEach(x => x.IsIsvLocked = false);

            if (_isCustomListsIgnored)
            {
                return components;
            }

            if (_ignoredComponentIds == null || !_ignoredComponentIds.Any())
            {
                return components;
            }

            foreach (var supportedComponent in components)
            {
                foreach (string id in _ignoredComponentIds)
                {
                    string compPayloadType = supportedComponent.SoftwareComponent.ComponentType.Value;
                    bool isIgnored = supportedComponent.HasSupportedDeviceComponentId(id);
                    if (isIgnored)
                    {
                        // Only ISVDRVR and DRVR payload types are locked. Any other type stays
                        // unlocked even when its device component id is on the ignore list.
                        if (compPayloadType == "ISVDRVR" || compPayloadType == "DRVR")
                        {
                            supportedComponent.IsIsvLocked = true;
                        }
                    }
                }
            }

            return components;
        }

        private CatalogInfo GetCatalogData()
        {
            if (_selectedCatalog != null)
            {
                return _selectedCatalog; // Already Loaded
            }

            var retainCasePath = _catalogPath;
            if (Uri.TryCreate(retainCasePath, UriKind.Absolute, out Uri catalogFileUri))
            {
                retainCasePath = catalogFileUri.LocalPath;
            }
            var catalog = CatalogInfo.LoadCatalogFile(retainCasePath, _isvCatalogPath, _catalogType);
            return new CatalogInfo(String.Empty, retainCasePath, catalog);
        }

        /// <summary>
        /// Narrows first by the inventory's system id and then by its operating system. If either
        /// stage yields nothing, the result is an empty list.
        /// </summary>
        private List<SoftwareComponent> GetSystemAndOSSpecificUpdates(List<SoftwareComponent> components, ScanInventory icData)
        {
            var applicableSWComponents = new List<SoftwareComponent>();

            var systemId = icData.GetSystemID();
            List<SoftwareComponent> inventorySystemIdComponents = components.GetInventorySystemIdComponents(true, systemId);

            if (inventorySystemIdComponents != null && inventorySystemIdComponents.Count > 0)
            {
                InvColOperatingSystem osInfo = icData.GetOperatingSystemInfo();
                var applicableOsSoftwareComponents = inventorySystemIdComponents.GetInventoryOsComponents(osInfo);
                if (applicableOsSoftwareComponents != null && applicableOsSoftwareComponents.Count > 0)
                {
                    applicableSWComponents = applicableOsSoftwareComponents;
                }
            }

            return applicableSWComponents;
        }

        private List<ComponentInfo> GetUpdatesOlderThanNDays(List<ComponentInfo> systemUpdates, int delayDays)
        {
            // The cutoff is midnight delayDays before today. With a delay of 7, an update released
            // exactly seven days ago is kept, and one released six days ago is dropped.
            var currentDate = DateTime.Now.Date;
            var cutoffDate = currentDate.AddDays(-delayDays);
            return systemUpdates.Where(update => IsReleasedOnOrBefore(update, cutoffDate)).ToList();
        }

        private bool IsReleasedOnOrBefore(ComponentInfo update, DateTime cutoffDate)
        {
            // Expects a full English month name, a one- or two-digit day, a comma and a four-digit
            // year, parsed with the invariant culture. A date that is empty or fails to parse
            // returns false, so that update is excluded.
            return DateTime.TryParseExact(update.Date, new[] { "MMMM dd, yyyy", "MMMM d, yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var updateDate) && updateDate.Date <= cutoffDate;
        }
    }
}
