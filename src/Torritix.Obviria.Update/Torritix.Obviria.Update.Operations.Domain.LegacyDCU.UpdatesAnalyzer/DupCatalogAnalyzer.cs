/*
 * Works out which catalog packages apply to a scanned system and turns them into update lists.
 * GetSystemUpdates is the main entry point and builds two lists. The catalog-side list keeps the
 * latest versions for Pdk and CustomPdk, or attaches device reports for Isv. The inventory-side
 * list comes from testing each package against every inventory device: by component ID, PCI and
 * PnP for legacy packages, through DchDupCatalogAnalyzer for DCH ones. The two lists are then
 * merged. Other public methods edit the shared catalog manifest, drop packages with unmet
 * prerequisites, swap in prerequisite packages and build dependency trees.
 * GetDependencyInformation reads the static package list that GetSystemUpdates stores, so
 * GetSystemUpdates should run first.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Common;
    using Common.ICObjects;
    using Torritix.Obviria.Update.XmlModels;
    using Torritix.Obviria.Update.Operations.Domain.Legacy_DCU.UpdatesAnalyzer;
    using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
    using CommonCatalogAnalyzer = Torritix.Obviria.Update.Operations.Domain.Legacy_DCU.UpdatesAnalyzer.CommonCatalogAnalyzer;

    /// <summary>
    /// Each instance works on one inventory, one catalog and one catalog type. Instance methods
    /// read the inventory devices again on every call through _inventory.GetSystemDevices(). The
    /// two static lists declared below are shared by every instance in the process.
    /// </summary>
    public class DupCatalogAnalyzer
    {
        #region Constants
        private static readonly Logger.ILog _Logger =
            Logger.LogManager.GetLogger( typeof( DupCatalogAnalyzer ) );

        /// <summary>
        /// Trimmed from the ends of DCH extension IDs and of each report line in
        /// GetInventoryDeviceComponents. String.Trim removes characters only at the start and end,
        /// so a brace in the middle of a string stays.
        /// </summary>
        private readonly char[] BRACES_TRIM = {
            '{',
            '}'
        };

        /// <summary>
        /// Its Manifest.SoftwareComponents list is edited in place by AddGreenListUpdates and
        /// RemoveDemotedUpdates. It also answers the GetComponentByIdentifier lookups used in
        /// prerequisite searches, so every holder of the same catalog object sees those edits.
        /// </summary>
        private readonly CatalogInfo _catalog;
        private readonly ScanInventory _inventory;
        /// <summary>
        /// Selects the branch in GetCatalogTypeComponents and GetUpdateDeviceComponents. Pdk and
        /// CustomPdk prune older versions and Isv builds device reports. Any other value makes both
        /// methods throw ArgumentOutOfRangeException.
        /// </summary>
        private readonly ClientCatalogType _catalogType;

        /// <summary>
        /// Lookup pool for the dependency tree builders. GetDependencyInformation replaces it with
        /// a copy of its input on each call, so BuildDependencyTree only finds prerequisites among
        /// the components passed to that call.
        /// </summary>
        private List<ComponentInfo> _componentsToProcess =
            new List<ComponentInfo>();

        /// <summary>
        /// Package type codes compared with ==, so the match is case-sensitive.
        /// GetSystemArchitectureComponents uses both to choose by OS architecture.
        /// RemoveLegacyCompsPrevVersions prefers the PACKAGETYPE_32BIT entry when two same-version
        /// entries share a release ID.
        /// </summary>
        private const string PACKAGETYPE_32BIT = "LWXP";
        private const string PACKAGETYPE_64BIT = "LW64";
        /// <summary>
        /// Compared against upper-cased type strings. An inventory application of type
        /// COMPONENT_TYPE_DRIVER counts as matching a catalog package of type
        /// COMPONENT_TYPE_ISVDRIVER in IsComponentApplicable and CheckPciDataMatched.
        /// </summary>
        private const string COMPONENT_TYPE_DRIVER = "DRVR";
        private const string COMPONENT_TYPE_ISVDRIVER = "ISVDRVR";
        private const string OS_ARCH_32BIT = "x86";
        private const string LINUX_PKGCODE = "LLXP";
        /// <summary>
        /// Used only by the driver and firmware pruning in GetUpdateDeviceComponents. There the two
        /// IDs are compared with MatchedIcComponentId, and the name parts are tested with
        /// case-sensitive Contains.
        /// </summary>
        private const string THUNDERBOLT_COMPONENT_ID = "103992";
        private const string THUNDERBOLT_DOCK_FW_ID = "108342";
        private const string THUNDERBOLT_NAME = "Thunderbolt";
        private const string THUNDERBOLT_DRIVER = "Driver";
        private const string THUNDERBOLT_FIRMWARE = "Firmware";

        /// <summary>
        /// Static, so shared by every instance. Each GetSystemUpdates call overwrites it, with null
        /// too, and GetDependencyInformation reads whatever the most recent call stored.
        /// </summary>
        private static List<SoftwareComponent> _systemComponents =
            new List<SoftwareComponent>();

        /// <summary>
        /// Static list filled by GetDependencyInformation and read by GetUniqueDependencyList. This
        /// class only appends to it, so entries from earlier calls and from other instances remain
        /// for the life of the process.
        /// </summary>
        private static readonly List<SoftwareComponent> SystemComponentsAndCatalogPrereqs = new List<SoftwareComponent>();
        #endregion

        public DupCatalogAnalyzer( ScanInventory inventory, CatalogInfo catalog, ClientCatalogType catalogType )
        {
            // No argument is checked here. A null inventory or catalog only shows up later, as a
            // NullReferenceException in the first method that reads it.
            _inventory = inventory;
            _catalog = catalog;
            _catalogType = catalogType;
        }

        /// <summary>
        /// Reads the catalog data.
        /// </summary>
        /// <returns></returns>
        public List<SoftwareComponent> GetCatalogData()
        {
            // Returns the manifest components that the GetSystemComponents extension selects for
            // this inventory.
            return _catalog.Manifest.GetSystemComponents( _inventory );
        }

        /// <summary>
        /// gets the updates from catalog
        /// </summary>
        /// <param name="results"></param>
        /// <param name="singleUpdateReleaseId"></param>
        /// <param name="catalogComponents"></param>
        /// <returns>ComponentInfo List</returns>
        public List<ComponentInfo> GetSystemUpdates( ExtendedApplicableUpdatesData results, string singleUpdateReleaseId, List<SoftwareComponent> catalogComponents )
        {
            // The catch only traces the exception and rethrows it, so callers still receive every
            // failure raised by the steps below.
            try
            {
                // A null list skips only the logging. The same null value is still stored in the
                // static field and passed to the steps below.
                if ( catalogComponents != null )
                {
                    _Logger.Info( string.Format( "Packages for current system/model/OS: {0}",
                        catalogComponents.Count ) );
                    LogSoftwareComponentList( catalogComponents );
                }

                // Stored before any filtering so that a later GetDependencyInformation call can
                // treat these packages as known system components. Because the field is static,
                // this replaces what any other instance stored.
                _systemComponents = catalogComponents;

                List<ComponentInfo> catalogTypeUpdates;
                List<SoftwareComponent> updateDeviceComponents;
                // An empty or whitespace release ID runs the normal scan over all packages. Any
                // other value runs the forced path for that single release ID.
                if ( string.IsNullOrWhiteSpace( singleUpdateReleaseId ) )
                {
                    // Catalog-side list. For Pdk and CustomPdk, packages with ISV certifications
                    // and packages already installed at the same or a newer version are dropped,
                    // then the latest version per device and type is kept. For Isv, every package
                    // is kept with device reports attached.
                    catalogTypeUpdates = GetCatalogTypeUpdates( catalogComponents );
                    // Inventory-side list: packages that match at least one inventory device whose
                    // installed version is lower than or equal to the package version. For Pdk and
                    // CustomPdk it is then pruned to the latest versions and the driver/firmware
                    // rule.
                    updateDeviceComponents = GetUpdateDeviceComponents( catalogComponents );
                }
                else
                {
                    // GetForcedUpdates returns null when no package carries the release ID. The
                    // device check on the next line runs over the whole catalogComponents list,
                    // not only the forced package. It passes isVersionConsidered as false, so an
                    // application matches on type alone, but CheckComponentCompliesToIcDevices
                    // still requires the catalog version to be greater than the installed one.
                    catalogTypeUpdates = GetForcedUpdates( singleUpdateReleaseId, catalogComponents );
                    updateDeviceComponents = GetForcedUpdateDeviceComponents( catalogComponents, false, false );
                }

                //Return and empty list in case both the lists are null, which can be the case if the single release id provided for Force is invalid or not in latest catalog
                if ( catalogTypeUpdates == null ||
                     updateDeviceComponents == null )
                {
                    return new List<ComponentInfo>();
                }

                // These flags only record the outcome on results, which may be null. Processing
                // continues with the empty list.
                if ( catalogTypeUpdates?.Count <= 0 )
                {
                    _Logger.Info( "No system components found." );
                    results?.SetScanAuxiliaryFlags( ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoSystemComponentsFound );
                }

                if ( updateDeviceComponents?.Count <= 0 )
                {
                    _Logger.Info( "No applicable system components found." );
                    results?.SetScanAuxiliaryFlags( ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoApplicableComponentsFound );
                }

                // Every catalog-side entry is marked Catalog and every inventory-side package is
                // marked Inventory. The catalog-side ComponentInfo object is reused when release
                // IDs are equal.
                var updateDeviceComponentsWithUpdatedApplicability =
                    GetUpdatesWithUpdatedApplicability( catalogTypeUpdates, updateDeviceComponents ) ??
                    new List<ComponentInfo>();

                // Inventory entries come first. Union drops elements that are equal under
                // ComponentInfo's equality. The reused catalog-side objects are the same instances
                // that appear in catalogTypeUpdates, so reference equality alone removes those
                // repeats.
                return updateDeviceComponentsWithUpdatedApplicability.Union( catalogTypeUpdates ).ToList();
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Part of new functionality to adda list of latest software component from Base Catalog to ISV Catalog for critical paks
        /// </summary>
        /// <param name="priorityComponentList">list of software component from Base Catalog to add to ISV Catalog</param>
        public void AddGreenListUpdates( List<SoftwareComponent> priorityComponentList )
        {
            try
            {
                // Null and empty lists both return here: null?.Count > 0 evaluates to false, and
                // its negation is true.
                if ( !( priorityComponentList?.Count > 0 ) )
                {
                    return;
                }

                foreach ( SoftwareComponent component in priorityComponentList )
                {
                    // Release IDs are compared case-insensitively by upper-casing both sides. For
                    // example, a01 and A01 count as the same package, so an existing manifest
                    // entry is never replaced by the priority copy.
                    bool exists =
                        _catalog.Manifest.SoftwareComponents
                            .Any( x => x.ReleaseID.ToUpperInvariant().Equals( component.ReleaseID.ToUpperInvariant() ) );
                    if ( ! exists )
                    {
                        // Added to the shared manifest list straight away. A later priority entry
                        // with the same release ID in this loop therefore finds this one and is
                        // skipped.
                        _catalog.Manifest.SoftwareComponents.Add( component );
                    }
                }
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Removes the components from network blocklist and component list out of ISV Catalog
        /// as those components should be removed from catalog before doing any applicable component
        /// comparison.
        /// </summary>
        /// <param name="demotedComponents"></param>
        /// <param name="updateComponents"></param>
        /// <returns>Returns true if all the components are removed else returns false</returns>
        public bool RemoveDemotedUpdates( List<SoftwareComponent> demotedComponents, List<ComponentInfo> updateComponents )
        {
            try
            {
                // A null or empty demoted list skips the removals. The method still reports
                // whether the manifest is empty.
                if ( demotedComponents?.Count > 0 )
                {
                    foreach ( SoftwareComponent component in demotedComponents )
                    {
                        // Both removals use the same case-insensitive release ID test.
                        // updateComponents must not be null whenever demotedComponents has
                        // entries.
                        _catalog.Manifest.SoftwareComponents.RemoveAll(
                            x => x.ReleaseID.ToUpperInvariant().Equals( component.ReleaseID.ToUpperInvariant() ) );
                        updateComponents.RemoveAll(
                            x => x.ReleaseID.ToUpperInvariant().Equals( component.ReleaseID.ToUpperInvariant() ) );
                    }

                    // The remaining manifest packages may still list demoted packages inside their
                    // dependency trees, so those nodes are pruned too. That pruning matches
                    // release IDs exactly, unlike the case-insensitive removals above.
                    List<string> identifiers =
                        demotedComponents.Select( blockList => blockList.ReleaseID ).ToList();
                    RemoveNodesStartingAtRoot( SoftwareComponentExtentions.ToComponentInfo( _catalog.Manifest.SoftwareComponents ), identifiers );
                }

                // True only when the manifest list exists and is now empty. For a null list, null
                // == 0 is false.
                return _catalog.Manifest.SoftwareComponents?.Count == 0;
            }
            catch ( Exception e )
            {
                Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Gets the applicable software components for the system.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="componentList"></param>
        /// <param name="inventoryFile"></param>
        /// <returns></returns>
        public List<SoftwareComponent> GetApplicableSoftwareComponentsForSystem( ExtendedApplicableUpdatesData results, List<SoftwareComponent> componentList, string inventoryFile = null )
        {
            try
            {
                // Only an empty list returns here. For a null list the lifted comparison null <= 0
                // is false, so execution continues.
                if ( componentList?.Count <= 0 )
                {
                    return new List<SoftwareComponent>();
                }

                // The inventory file to validate defaults to Models.InventoryCatalog.FilePath only
                // when inventoryFile is null. An empty string is used as given.
                if ( ScanInventory.IsICDataInvalid( inventoryFile ??
                                                    Models.InventoryCatalog.FilePath ) )
                {
                    _Logger.Info( "Invalid inventory data found " +
                                  Models.InventoryCatalog.FilePath );
                    // results is dereferenced without a null check in this method, so callers must
                    // pass one. GetSystemUpdates, by contrast, tolerates a null results.
                    results.SetScanAuxiliaryFlags( ExtendedApplicableUpdatesData.AuxiliaryScanCodes
                        .MalformedInventoryFile );
                    return new List<SoftwareComponent>();
                }

                // The same filtering as GetCatalogData, but applied to the given list instead of
                // the manifest.
                var systemComponents =
                    componentList.GetSystemComponents( _inventory );
                if ( systemComponents?.Count <= 0 )
                {
                    _Logger.Info( "No system components found." );
                    results.SetScanAuxiliaryFlags( ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoSystemComponentsFound );
                    return new List<SoftwareComponent>();
                }

                _Logger.Info( string.Format( "Demoted updates for current system/model/OS: {0}",
                    systemComponents.Count ) );
                LogSoftwareComponentList( systemComponents );

                return systemComponents;
            }
            catch ( Exception e )
            {
                _Logger.Debug( e.Message, e );
                throw;
            }
        }

        /// <summary>
        /// This function will remove components that does not satisfy the security level
        /// </summary>
        internal List<ComponentInfo> RemoveInsecureComponents( List<ComponentInfo> updateList )
        {
            // When MD5 is still supported, or the list is empty, nothing is checked and the same
            // list instance is returned.
            if ( CatalogDomain.IsMd5Supported() || updateList?.Count == 0 )
            {
                return updateList;
            }

            var componentsToRemove = new List<ComponentInfo>();
            foreach ( ComponentInfo item in updateList )
            {
                var comparisonType = default( HashAlgorithm );
                // Only entries with exactly one declared hash are examined. Entries with no hash
                // data, or with several hashes, are kept.
                List<ComponentHash> hashObjs = item?.SoftwareComponent?.Cryptography?.Hashes;
                if ( hashObjs?.Count == 1 )
                {
                    HashAlgorithm algo;
                    // The algorithm name is parsed case-insensitively into HashAlgorithm. A name
                    // that fails to parse leaves comparisonType at the enum's default value, so
                    // that entry is removed just like one that names the default member.
                    if ( Enum.TryParse( hashObjs.First().Algorithm, true, out algo ) )
                    {
                        comparisonType = algo;
                    }

                    if ( comparisonType == default( HashAlgorithm ) )
                    {
                        // The Contains check keeps an item from being queued twice when updateList
                        // holds it more than once. Remove below then deletes only its first
                        // occurrence.
                        if ( !componentsToRemove.Contains( item ) )
                        {
                            componentsToRemove.Add( item );
                        }

                        _Logger.Warn( $"Removed update {item?.Name} because it does not implement the required security level" );
                    }
                }
            }

            // Removal happens after the loop because changing updateList while it is enumerated
            // would throw InvalidOperationException. The input list is modified in place and
            // returned.
            componentsToRemove.ForEach( component =>
            {
                updateList.Remove( component );
            } );
            return updateList;
        }

        /// <summary>
        /// Returns a list of component info that have a prerequisite pkg
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        public List<ComponentInfo> GetPrerequisiteComponents( List<ComponentInfo> components )
        {
            // A null input returns null, not an empty list.
            if ( components == null )
            {
                return null;
            }

            var prerequisiteComponents = new List<ComponentInfo>();
            AddReportMessage( "Checking packages for prerequisites ..." );

            try
            {
                //Inventory loop inside component loop for prior code may need inventory to determine applicability
                foreach ( ComponentInfo item in components )
                {
                    // Set only when this item brought in a new prerequisite entry. The item itself
                    // is added at the end only if the flag is still false.
                    var isPrereqComponentPresent = false;

                    // Each item is tested against every inventory device with version comparison
                    // on. An item matched on several devices can therefore contribute several
                    // different prerequisites.
                    foreach ( InvColDevice inventoryDevice in _inventory.GetSystemDevices() )
                    {
                        SoftwareComponent prereqComponent;

                        var resultForDependencies = new ComponentDeviceUpdateResult();
                        // A package whose device type is neither Legacy nor DCH keeps the newly
                        // constructed result and goes on to the IsUpdate test with it.
                        if ( item.SoftwareComponent.SupportedDeviceType == SupportedDeviceType.Legacy )
                        {

                            resultForDependencies = IsComponentADeviceUpdate( inventoryDevice, item.SoftwareComponent, true );
                        }
                        else if ( item.SoftwareComponent.SupportedDeviceType == SupportedDeviceType.DCH )
                        {
                            resultForDependencies = DchDupCatalogAnalyzer.IsComponentADchDeviceUpdate( inventoryDevice, item.SoftwareComponent, true );
                        }
                        if ( resultForDependencies.IsUpdate )
                        {
                            //First, see if this update has an undiscovered prerequisite component
                            prereqComponent = SearchDependencies( item.SoftwareComponent,
                                resultForDependencies.CatalogDeviceComponentID, resultForDependencies.ICVersion,
                                inventoryDevice );
                            if ( prereqComponent != null )
                            {
                                //If so, don't use the original update, use the prerequisite update instead.
                                if ( !prerequisiteComponents.Any( info => info.SoftwareComponent == prereqComponent ) )
                                {
                                    // The replacement keeps the original item's applicability and
                                    // links back to it through PrerequisiteFor.
                                    ComponentInfo prereqCompInfo =
                                        new ComponentInfo( prereqComponent )
                                        {
                                            SystemApplicability =
                                                item.SystemApplicability,
                                            PrerequisiteFor = item
                                        };
                                    AddReportMessage( "Replace {0} (version {1}) with prerequisite {2} (version {3})",
                                        item.ReleaseID, item.Version,
                                        prereqCompInfo.ReleaseID, prereqCompInfo.Version );
                                    prerequisiteComponents.Add( prereqCompInfo );
                                    isPrereqComponentPresent = true;
                                }
                            }
                        }
                    }

                    // Items with no new prerequisite pass through unchanged. The output holds each
                    // input item or the prerequisites that replace it.
                    if ( !isPrereqComponentPresent )
                    {
                        prerequisiteComponents.Add( item );
                    }
                }
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }

            return prerequisiteComponents;
        }

        /// <summary>
        /// Remove components whose dependencies are missing from the catalog
        /// </summary>
        /// <param name="componentList"></param>
        /// <returns></returns>
        public List<ComponentInfo> RemoveComponentsWithMissingDependencies( List<ComponentInfo> componentList )
        {
            // Only an empty list returns here. A null list gets past this lifted comparison.
            if ( componentList?.Count <= 0 )
            {
                return componentList;
            }

            // Only components whose Legacy or DCH devices declare at least one dependency are
            // examined. All other components are kept as they are.
            List<ComponentInfo> componentsWithDependencies = GetComponentsWithDependencies( componentList );
            if ( componentsWithDependencies?.Count <= 0 )
            {
                return componentList;
            }

            var missingDependencyComponents = new List<ComponentInfo>();
            // Identifiers are lower-cased, matching the lower-cased prerequisite IDs from
            // GetPrerequisiteIdentifiers, so membership tests ignore case.
            List<string> identifierList = componentList?.Select( e => e.SoftwareComponent.Identifier.ToLowerInvariant() ).ToList();
            foreach ( ComponentInfo info in componentsWithDependencies )
            {
                List<string> prerequisiteIds = GetPrerequisiteIdentifiers( info );

                var dependentComponents = new List<SoftwareComponent>();
                // Prerequisites that the catalog cannot resolve are not added. dependentComponents
                // therefore ends up shorter than prerequisiteIds whenever one of them is unknown
                // to the catalog.
                foreach ( string id in prerequisiteIds )
                {
                    SoftwareComponent prereqComp =
                        _catalog.GetComponentByIdentifier( Convert.ToString( id ) );
                    if ( prereqComp != null )
                    {
                        dependentComponents.Add( prereqComp );
                    }
                }

                // A component whose prerequisites are all in the list is kept at once. For
                // example, if A needs p1 and p2 and both are in the list, A skips the checks
                // below.
                if ( !( identifierList?.Count <= 0 ) )
                {
                    if ( !prerequisiteIds.Any( prereq => identifierList?.Contains( prereq ) == false ) )
                    {
                        continue;
                    }
                }

                //Detect broken dependency
                if ( dependentComponents.Count < prerequisiteIds.Count || CheckDependentComponentIsUpdatedOrBlocklisted( dependentComponents, identifierList ) )
                {
                    missingDependencyComponents.Add( info );
                }
            }

            // Except removes the flagged entries. It also returns only distinct elements, so
            // duplicates in componentList collapse as well.
            List<ComponentInfo> relevantComponentList =
                componentList?.Except( missingDependencyComponents ).ToList();

            // Repeats until a pass removes nothing, because dropping one component can strand
            // another. Example: C needs B, and B needs a missing X. The first pass drops only B,
            // since B is still listed when C is checked. The second pass drops C, unless B is
            // already installed at the same or a newer version. Each recursive call gets a
            // strictly shorter list, so the recursion ends.
            return relevantComponentList?.Count == componentList?.Count ?
                relevantComponentList : RemoveComponentsWithMissingDependencies( relevantComponentList );
        }

        /// <summary>
        /// Returns true at the first Legacy or DCH prerequisite that the inventory lacks at the
        /// same or a newer version and that is also absent from identifiersList. Prerequisites of
        /// any other device type never make it true.
        /// </summary>
        private bool CheckDependentComponentIsUpdatedOrBlocklisted( List<SoftwareComponent> dependentComponent, List<string> identifiersList )
        {
            foreach ( SoftwareComponent component in dependentComponent )
            {
                if ( component.SupportedDeviceType == SupportedDeviceType.Legacy
                     && !IsInventoryNewerThanCatalog( component, _inventory.GetSystemDevices() )
                     && identifiersList?.Contains( component.Identifier ) == false )
                {
                    return true;
                }
                else if ( component.SupportedDeviceType == SupportedDeviceType.DCH
                          && !DchDupCatalogAnalyzer.IsInventoryNewerThanDCHCatalog( component, _inventory.GetSystemDevices() )
                          && identifiersList?.Contains( component.Identifier ) == false )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the lower-cased PrerequisiteID of every dependency on every device and keeps
        /// duplicates. A prerequisite named on two devices appears twice, matching the two lookups
        /// it gets in the caller.
        /// </summary>
        private List<string> GetPrerequisiteIdentifiers( ComponentInfo component )
        {
            var prerequisiteIds = new List<string>();

            if ( component.SoftwareComponent.SupportedDeviceType == SupportedDeviceType.Legacy )
            {
                foreach ( ComponentDevice devices in component.SoftwareComponent.SupportedDevices.Devices )
                {
                    List<string> tmpPrerequisiteIds =
                        devices.Dependencies.Select( update => update.PrerequisiteID.ToLowerInvariant() ).ToList();
                    if ( tmpPrerequisiteIds?.Count > 0 )
                    {
                        prerequisiteIds.AddRange( tmpPrerequisiteIds );
                    }
                }
            }
            else if ( component.SoftwareComponent.SupportedDeviceType == SupportedDeviceType.DCH )
            {
                foreach ( ComponentDCHDevice device in component.SoftwareComponent.SupportedDCHDevices.Devices )
                {
                    List<string> tmpPrerequisiteIds =
                        device.Dependencies.Select( update => update.PrerequisiteID.ToLowerInvariant() ).ToList();
                    if ( tmpPrerequisiteIds?.Count > 0 )
                    {
                        prerequisiteIds.AddRange( tmpPrerequisiteIds );
                    }
                }
            }
            else
            {
                _Logger.Error( $"Unsupported device type {component.SoftwareComponent.SupportedDeviceType} encountered in {component.ReleaseID}." );
                // Reached only for device types other than Legacy and DCH.
                // GetComponentsWithDependencies adds only those two types, so calls from
                // RemoveComponentsWithMissingDependencies do not get here.
                throw new NotImplementedException( "Supported device type not defined." );
            }

            return prerequisiteIds;
        }

        /// <summary>
        /// Returns each component at most once, even when several of its devices declare
        /// dependencies. AddDependenciesComponentsToResultList checks release IDs, ignoring case,
        /// before adding.
        /// </summary>
        private List<ComponentInfo> GetComponentsWithDependencies( List<ComponentInfo> componentList )
        {
            var components = new List<ComponentInfo>();
            try
            {
                foreach ( ComponentInfo item in componentList )
                {
                    if ( item.SoftwareComponent.SupportedDeviceType ==
                         SupportedDeviceType.Legacy )
                    {
                        var tmpSoftwareDevices =
                            item?.SoftwareComponent?.SupportedDevices?.Devices;

                        if ( tmpSoftwareDevices != null && tmpSoftwareDevices.Any() )
                        {
                            foreach ( var tmpSoftwareComponent in tmpSoftwareDevices )
                            {
                                AddDependenciesComponentsToResultList( tmpSoftwareComponent.Dependencies, item, components );
                            }
                        }
                    }
                    else if ( item.SoftwareComponent.SupportedDeviceType == SupportedDeviceType.DCH )
                    {
                        var tmpSoftwareDevices =
                            item?.SoftwareComponent?.SupportedDCHDevices?.Devices;
                        if ( tmpSoftwareDevices != null && tmpSoftwareDevices.Any() )
                        {
                            foreach ( var device in tmpSoftwareDevices )
                            {
                                AddDependenciesComponentsToResultList( device.Dependencies, item, components );
                            }
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                _Logger.Debug( e.Message, e );
                throw;
            }

            return components;
        }

        private void AddDependenciesComponentsToResultList( List<ComponentDependency> componentDependency, ComponentInfo componentInfo, List<ComponentInfo> result )
        {
            try
            {
                List<string> prerequisiteIds =
                    componentDependency.Select( update => update.PrerequisiteID.ToLowerInvariant() ).ToList();

                // A component is added when this device lists at least one dependency and result
                // does not already hold an entry with the same release ID, ignoring case.
                if ( prerequisiteIds != null &&
                     prerequisiteIds.Any() &&
                     !result.Any( e => e.ReleaseID.ToLowerInvariant().Equals( componentInfo.ReleaseID.ToLowerInvariant() ) ) )
                {
                    result.Add( componentInfo );
                }
            }
            catch ( Exception e )
            {
                _Logger.Debug( e.Message, e );
                throw;
            }
        }

        /// <summary>
        /// Gets the applicable software components for the system.
        /// </summary>
        /// <param name="updates"></param>
        /// <param name="isVersionConsidered"></param>
        /// <param name="checkNonIcDevice"></param>
        /// <returns></returns>
        public List<SoftwareComponent> ApplicableSystemUpdates( List<SoftwareComponent> updates, bool isVersionConsidered = true, bool checkNonIcDevice = false )
        {
            // Unlike GetForcedUpdateDeviceComponents, this never returns null. Null input and the
            // case where no package applies both give an empty list.
            return GetForcedUpdateDeviceComponents( updates, isVersionConsidered, checkNonIcDevice ) ??
                   new List<SoftwareComponent>();
        }

        /// <summary>
        /// Gets the catalog type updates.
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        private List<ComponentInfo> GetCatalogTypeUpdates( List<SoftwareComponent> components )
        {
            //Inventory based ISV paks should not contain IsvDriver type - remove if any found
            if ( _catalogType == ClientCatalogType.Pdk ||
                 _catalogType == ClientCatalogType.CustomPdk )
            {
                // For Pdk and CustomPdk, packages with ISV certifications and packages already
                // installed at the same or a newer version are removed before the latest-version
                // pruning.
                components = RemoveIsvFromPdkComponents( components );
            }

            // GetCatalogTypeComponents throws for catalog types other than Pdk, CustomPdk and Isv,
            // so no list is produced for them.
            return GetCatalogTypeComponents( components ).ToComponentInfo();
        }

        /// <summary>
        /// ISV paks should not contain IsvDriver type.
        /// </summary>
        /// <param name="components">List of software components</param>
        /// <returns></returns>
        private List<SoftwareComponent> RemoveIsvFromPdkComponents( List<SoftwareComponent> components )
        {
            var isvComps =
                components.Where( component =>
                    component.ISVCertifications != null ).ToList();

            if ( isvComps.Any() )
            {
                string.Join( ", ",
                    isvComps.Select( x => x.ReleaseID ).ToArray() );
            }

            // Any non-null ISVCertifications value, even an empty one, removes the package.
            components = components.Where( component => component.ISVCertifications == null )
                .ToList();
            components = GetNotInstalledComponents( components );
            if ( components != null )
            {
                AddReportMessage( "Packages not already installed: {0}", components.Count );
            }

            return components;
        }

        /// <summary>
        /// Remove packages already installed on ISV systems.
        /// </summary>
        /// <param name="listComponents"></param>
        /// <returns></returns>
        private List<SoftwareComponent> GetNotInstalledComponents( List<SoftwareComponent> listComponents )
        {
            var resultComponents = new List<SoftwareComponent>();
            try
            {
                _Logger.Info( "Determining packages that are not already installed.." );
                List<InvColDevice> inventoryDevices =
                    _inventory.GetSystemDevices();

                // Filter out software components that already exist on the ISV system

                foreach ( SoftwareComponent softwareComponent in listComponents )
                {
                    // A package of any other device type keeps the false default and is always
                    // kept.
                    bool isInventoryNewerThanCatalog = false;
                    if ( softwareComponent.SupportedDeviceType == SupportedDeviceType.Legacy )
                    {
                        isInventoryNewerThanCatalog = IsInventoryNewerThanCatalog( softwareComponent, inventoryDevices );
                    }
                    else if ( softwareComponent.SupportedDeviceType == SupportedDeviceType.DCH )
                    {
                        isInventoryNewerThanCatalog = DchDupCatalogAnalyzer.IsInventoryNewerThanDCHCatalog( softwareComponent, inventoryDevices );
                    }

                    // A package is kept when no inventory device has it at the same or a newer
                    // version. Otherwise it is dropped with a report line.
                    if ( !isInventoryNewerThanCatalog )
                    {
                        resultComponents.Add( softwareComponent );
                    }
                    else
                    {
                        // This message goes to AddReportMessage with no format arguments. A brace
                        // in the package name makes string.Format throw, and the text then reaches
                        // the logger fallback instead of the trace.
                        var message = " Package [" +
                                      softwareComponent.ReleaseID + "] (" +
                                      softwareComponent.Name.Display.Value +
                                      " ; version : " +
                                      softwareComponent.VendorVersion +
                                      ") or better is already installed";
                        AddReportMessage( message );
                        _Logger.Info( message );
                    }
                }

                return resultComponents;
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Check if inventory system has any newer version of device.
        /// Ex: If catalog update is BIOS A01 and inventory has A02. 
        /// Ans: Yes, inventory BIOS version is the highest.
        /// </summary>
        /// <param name="catalogComponent">Softwarecomponent from catalog</param>
        /// <param name="inventoryDevices">List of InvColDevice from inventory</param>
        /// <returns></returns>
        private bool IsInventoryNewerThanCatalog( SoftwareComponent catalogComponent, List<InvColDevice> inventoryDevices )
        {
            // Tests every supported device against every inventory device. Returns true on the
            // first hit, whether it came from a component ID, a PCI or a PnP match.
            foreach ( ComponentDevice supportedComponent in catalogComponent.SupportedDevices.Devices )
            {
                foreach ( InvColDevice invDevice in inventoryDevices )
                {
                    var deviceIdMatched = string.Equals( invDevice.ComponentID,
                        supportedComponent.ComponentID,
                        StringComparison.CurrentCultureIgnoreCase );
                    // True if any application on the inventory device has the package's component
                    // type, compared ignoring case.
                    var componentTypeMatched = invDevice.DeviceApplications.Any( application =>
                        string.Equals( application.ComponentType,
                            catalogComponent.ComponentType.Value,
                            StringComparison.InvariantCultureIgnoreCase ) );

                    //Component Typematch is required in the case of ComponentID hardcoded to 0
                    if ( deviceIdMatched && componentTypeMatched )
                    {
                        // Once both ID and type match, every application on the device is
                        // version-checked, not only the ones of the matching type.
                        foreach ( InvColApplication invApp in invDevice.DeviceApplications )
                        {
                            if ( CommonCatalogAnalyzer.IsComponentVersionLowerOrEqual(
                                    catalogComponent.VendorVersion,
                                    invApp,
                                    false ) )
                            {
                                return true;
                            }
                        }
                        // An ID-and-type match that finds no qualifying version skips the PCI and
                        // PnP checks for this inventory device. A device whose ID matches but
                        // whose types do not still goes on to those checks.
                        continue;
                    }

                    if ( CheckPciDataMatched( catalogComponent, supportedComponent, invDevice ) )
                    {
                        return true;
                    }

                    if ( CheckPnpDataMatched( catalogComponent, supportedComponent.PnP, invDevice ) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when a PCI entry of the supported device matches the inventory device and
        /// one of its typed applications passes IsComponentVersionLowerOrEqual against the catalog
        /// version. Applications with an empty type are ignored.
        /// </summary>
        private bool CheckPciDataMatched( SoftwareComponent catalogComponent, ComponentDevice supportedComponent, InvColDevice invDevice )
        {
            foreach ( ComponentDevicePciInfo pciInformation in supportedComponent.PCI )
            {
                if ( CommonCatalogAnalyzer.IsPciMatch( invDevice, pciInformation ) )
                {
                    foreach ( InvColApplication invApp in invDevice.DeviceApplications )
                    {
                        if ( !string.IsNullOrEmpty( invApp.ComponentType ) )
                        {
                            var isInventoryNotEqualPrimaryType = !string.Equals( invApp.ComponentType, catalogComponent.ComponentType.Value, StringComparison.CurrentCultureIgnoreCase );
                            // This is false only for an inventory COMPONENT_TYPE_DRIVER
                            // application paired with a catalog COMPONENT_TYPE_ISVDRIVER package.
                            // That is the one pair of differing types that still gets a version
                            // check. Example: inventory type Drvr and catalog type IsvDrvr become
                            // DRVR and ISVDRVR after upper-casing, so the version test below runs.
                            var isCatalogComponentTypeNotEqualToIsvDriver = invApp.ComponentType.ToUpperInvariant() !=
                                                                            COMPONENT_TYPE_DRIVER ||
                                                                            catalogComponent.ComponentType.Value
                                                                                .ToUpperInvariant() !=
                                                                            COMPONENT_TYPE_ISVDRIVER;

                            //If both component type does not matched then no need to check version.
                            if ( isInventoryNotEqualPrimaryType && isCatalogComponentTypeNotEqualToIsvDriver )
                            {
                                continue;
                            }

                            if ( CommonCatalogAnalyzer.IsComponentVersionLowerOrEqual( catalogComponent.VendorVersion,
                                    invApp,
                                    false ) )
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Works like the PCI check, but the application type must equal the package type, ignoring
        /// case, with no driver exemption.
        /// </summary>
        private bool CheckPnpDataMatched( SoftwareComponent catalogComponent, List<ComponentDevicePnPInfo> supportedComponentPnP, InvColDevice invDevice )
        {
            foreach ( ComponentDevicePnPInfo pnpInformation in supportedComponentPnP )
            {
                if ( CommonCatalogAnalyzer.IsPnPMatch( invDevice, pnpInformation ) )
                {
                    foreach ( InvColApplication invApp in invDevice.DeviceApplications )
                    {
                        if ( !string.IsNullOrEmpty( invApp.ComponentType ) )
                        {
                            if ( string.Equals( invApp.ComponentType,
                                    catalogComponent.ComponentType.Value,
                                    StringComparison
                                        .CurrentCultureIgnoreCase ) )
                            {
                                if ( CommonCatalogAnalyzer.IsComponentVersionLowerOrEqual( catalogComponent.VendorVersion,
                                       invApp,
                                       false ) )
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the latest catalog components for the current catalog type.
        /// </summary>
        /// <param name="components">List of software components</param>
        /// <param name="requestedSWBs">Requested software bundles</param>
        /// <returns></returns>
        private List<SoftwareComponent> GetCatalogTypeComponents( List<SoftwareComponent> components, List<RequestedSWB> requestedSWBs = null )
        {
            List<SoftwareComponent> catalogComponents;
            // Pdk and CustomPdk keep the latest version per device and type and write no
            // per-replacement report lines. Isv keeps every package and attaches device data
            // reports.
            switch ( _catalogType )
            {
                case ClientCatalogType.Pdk:
                case ClientCatalogType.CustomPdk:
                    catalogComponents = RemovePreviousVersions( components, false );
                    break;
                case ClientCatalogType.Isv:
                    catalogComponents = GetIsvComponentDataReports( components );
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if ( catalogComponents != null )
            {
                AddDebugModeReportMessage( "Packages for system/model: {0} (latest only)", catalogComponents.Count );
            }

            return catalogComponents;
        }

        /// <summary>
        /// Remove previous versions of software component
        /// </summary>
        /// <param name="listComponents"></param>
        /// <returns></returns>
        public List<SoftwareComponent> RemovePreviousVersions( List<SoftwareComponent> listComponents, bool report = true )
        {
            var listSoftwareComponents =
                new List<SoftwareComponent>( listComponents );
            var listRemoveComponents = new List<SoftwareComponent>();
            var strReport = string.Empty;

            try
            {
                if ( report )
                {
                    strReport = "Eliminating redundant/obsolete package versions ...";
                    AddReportMessage( strReport );
                    _Logger.Info( strReport );
                }

                // Legacy and DCH packages are pruned separately. Packages of any other device type
                // are passed to neither step.
                List<SoftwareComponent> legacyComponents = listComponents.Where( item => item.SupportedDeviceType == SupportedDeviceType.Legacy ).ToList();
                RemoveLegacyCompsPrevVersions( legacyComponents, report, out var updateLegacyComponents, out List<string> removedLegReleaseIds );

                List<SoftwareComponent> dchComponents = listComponents.Where( item => item.SupportedDeviceType == SupportedDeviceType.DCH ).ToList();
                var i = 0;

                //Log the components under consideration with matching inventory pnp device(s)
                foreach ( var component in dchComponents )
                {
                    // Logging only. Each DCH package is listed once per inventory PnP device
                    // attached to its PnPGroups, numbered by a counter shared across all packages.
                    if ( component.PnPGroups.Count > 0 )
                    {
                        foreach ( InvColDevice dch in component.PnPGroups )
                        {
                            var inventory = string.Join( "_", dch.Display, dch.AcpiID, dch.PnpID, dch.PnpProductID, dch.ComponentID );
                            _Logger.Info( $"[{++i}] {component.ReleaseID} has matching IC PnP device : {inventory}" );
                        }
                    }
                }

                // The DCH pruning lives in DchDupCatalogAnalyzer. Like the legacy step, it reports
                // its removals through an out list.
                DchDupCatalogAnalyzer.RemoveDCHCompsPrevVersions( dchComponents, report, out List<SoftwareComponent> updateDchComponents, out List<string> removedDchReleaseIds );
                // Combines both pruned sets. partialRemoved carries any further release IDs
                // dropped while combining them.
                List<SoftwareComponent> components = CommonCatalogAnalyzer.ProcessUpdatedLegacyAndDCHComponents( updateLegacyComponents, updateDchComponents, out List<string> partialRemoved );
                // Static flag. When it is set, requested bundles whose release IDs were pruned
                // here and that have no not-applicable code yet are marked HigherVersionAvailable.
                // The flag is then cleared, so later calls skip this block until something sets it
                // again.
                if ( ListOfRequestedSWB.ExecuteHigherVersionCheck )
                {
                    var removedReleaseIdDueToHigherVersionAvailable = new List<string>();
                    List<RequestedSWB> requestedSwbs = ListOfRequestedSWB.GetListofRequestedSWB();
                    removedReleaseIdDueToHigherVersionAvailable.AddRange( removedLegReleaseIds );
                    removedReleaseIdDueToHigherVersionAvailable.AddRange( removedDchReleaseIds );
                    removedReleaseIdDueToHigherVersionAvailable.AddRange( partialRemoved );


                    if ( requestedSwbs != null && requestedSwbs.Count > 0 )
                    {
                        // A bundle that already has another code keeps it. For example, a
                        // requested release ID found in removedLegReleaseIds with code None
                        // becomes HigherVersionAvailable.
                        requestedSwbs.Where( requestedSWB =>
                            removedReleaseIdDueToHigherVersionAvailable.Contains( requestedSWB.ReleaseID ) &&
                            requestedSWB.ExtendedNotApplicableReturnCode == ExtendedNotApplicableReturnCode.None ).ToList().ForEach( requestedSWB =>
                            {
                                requestedSWB.ExtendedNotApplicableReturnCode =
                                    ExtendedNotApplicableReturnCode.HigherVersionAvailable;
                            } );
                    }

                    ListOfRequestedSWB.ExecuteHigherVersionCheck = false;
                }

                return components;
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Removes previous versions of legacy software components
        /// </summary>
        /// <param name="legacyComponents">List of software components</param>
        /// <param name="report">True - show report message false - hide report message</param>
        /// <param name="updatedLegacyComponents">List of software components after removing previous versions</param>
        /// <param name="removedLegacyReleaseIds">List of release ids removed</param>
        private void RemoveLegacyCompsPrevVersions( List<SoftwareComponent> legacyComponents, bool report, out List<SoftwareComponent> updatedLegacyComponents, out List<string> removedLegacyReleaseIds )
        {
            // Both out values are assigned here because C# requires it before any exit. Both are
            // replaced at the end.
            updatedLegacyComponents = new List<SoftwareComponent>();
            removedLegacyReleaseIds = new List<string>();
            // Maps each device ComponentID to the packages currently kept for that device. A
            // package that targets several devices can sit in several lists.
            var dicSoftwareComponents = new Dictionary<string, List<SoftwareComponent>>();
            var removedComponents = new List<SoftwareComponent>();
            string strReport = string.Empty;

            if ( report )
            {
                strReport = "Eliminating redundant/obsolete package versions ...";
                AddReportMessage( strReport );
                _Logger.Info( strReport );
            }

            // Sorted in place by SoftwareComponent's own comparison. This order decides which of
            // two equal-version packages is met first, and in the plain equal case below the one
            // met first is kept.
            legacyComponents.Sort();

            foreach ( SoftwareComponent component in legacyComponents )
            {
                foreach ( ComponentDevice device in component.SupportedDevices.Devices )
                {
                    // A device ID seen before is compared against its kept packages. The first
                    // package for a device ID is handled by the block after the continue.
                    if ( dicSoftwareComponents.ContainsKey( device.ComponentID ) )
                    {
                        List<SoftwareComponent> listComponents =
                            dicSoftwareComponents[device.ComponentID];

                        // This iterates the list fetched from the dictionary. Each replacement
                        // below therefore builds a new list and stores it under the key, instead
                        // of changing the list being enumerated.
                        foreach ( SoftwareComponent softwareComponent in listComponents )
                        {
                            // The package can already be in this list when it targets the same
                            // device ID more than once.
                            if ( softwareComponent == component )
                            {
                                continue;
                            }

                            // Only packages of the same component type compete. A different type
                            // goes to the else branch further down.
                            if ( softwareComponent.ComponentType.Value ==
                                 component.ComponentType.Value )
                            {
                                //Replacing package if has same component type but higher version.
                                if ( Domain.LegacyDCU.Common.Versioning.VersionCompare(
                                        softwareComponent.VendorVersion,
                                        component.VendorVersion ) ==
                                    VersionCompareResult.VersionLesser )
                                {
                                    if ( report )
                                    {
                                        strReport = $"Replace {softwareComponent.ReleaseID} (version {softwareComponent.VendorVersion}) with {component.ReleaseID} (version {component.VendorVersion})";
                                        AddReportMessage( strReport );
                                        _Logger.Info( strReport );
                                    }

                                    // Reached when the kept package is older than the incoming
                                    // one. Example: kept 1.0 and incoming 1.2 means the incoming
                                    // package replaces it in this device's list, and the older one
                                    // is queued for removal.
                                    List<SoftwareComponent>
                                        tmpSoftwareComponent =
                                            new List<SoftwareComponent>(
                                                listComponents );
                                    tmpSoftwareComponent.Remove( softwareComponent );
                                    tmpSoftwareComponent.Add( component );
                                    dicSoftwareComponents.Remove( device.ComponentID );
                                    dicSoftwareComponents.Add( device.ComponentID,
                                        tmpSoftwareComponent );
                                    removedComponents.Add( softwareComponent );
                                }
                                //Replacing package if has same component type but same version and is a staging component
                                else if ( Domain.LegacyDCU.Common.Versioning.VersionCompare(
                                            softwareComponent.VendorVersion,
                                            component.VendorVersion ) ==
                                        VersionCompareResult.VersionEqual &&
                                        component.StagedDockComponent &&
                                        !softwareComponent.StagedDockComponent )
                                {
                                    if ( report )
                                    {
                                        strReport = "Replace " +
                                                    softwareComponent.ReleaseID + " of category type " +
                                                    softwareComponent.Category.Value + "with " +
                                                    component.ReleaseID + " of category type " +
                                                    component.Category.Value;
                                        AddReportMessage( strReport );
                                        _Logger.Info( strReport );
                                    }

                                    // Reached at equal versions when the incoming package is a
                                    // StagedDockComponent and the kept one is not, so the staged
                                    // package replaces it.
                                    List<SoftwareComponent>
                                        tmpSoftwareComponent =
                                            new List<SoftwareComponent>(
                                                listComponents );
                                    tmpSoftwareComponent.Remove( softwareComponent );
                                    tmpSoftwareComponent.Add( component );
                                    dicSoftwareComponents.Remove( device.ComponentID );
                                    dicSoftwareComponents.Add( device.ComponentID,
                                        tmpSoftwareComponent );
                                    removedComponents.Add( softwareComponent );
                                }
                                else if ( Domain.LegacyDCU.Common.Versioning.VersionCompare(
                                            softwareComponent.VendorVersion,
                                            component.VendorVersion ) ==
                                        VersionCompareResult.VersionEqual )
                                {
                                    //Same version can be AA & AB - created by package admin which should be omitted.
                                    if ( component.ReleaseID ==
                                            softwareComponent.ReleaseID &&
                                        component.PackageType ==
                                        PACKAGETYPE_32BIT &&
                                        softwareComponent.PackageType !=
                                        PACKAGETYPE_32BIT )
                                    {
                                        if ( report )
                                        {
                                            strReport = "Replace " +
                                                        softwareComponent.ReleaseID + " of package type " +
                                                        softwareComponent.PackageType + " with " +
                                                        component.ReleaseID + " of package type " +
                                                        component.PackageType;
                                            AddReportMessage( strReport );
                                            _Logger.Info( strReport );
                                        }

                                        // Reached at equal versions with the same release ID, when
                                        // the incoming entry has PACKAGETYPE_32BIT and the kept
                                        // one does not. The 32-bit entry replaces the kept one.
                                        List<SoftwareComponent>
                                            tmpSoftwareComponent =
                                                new List<
                                                    SoftwareComponent>(
                                                    listComponents );
                                        tmpSoftwareComponent.Remove(
                                            softwareComponent );
                                        tmpSoftwareComponent.Add( component );
                                        dicSoftwareComponents.Remove(
                                            device.ComponentID );
                                        dicSoftwareComponents.Add(
                                            device.ComponentID,
                                            tmpSoftwareComponent );
                                        removedComponents.Add(
                                            softwareComponent );
                                    }
                                    else
                                    {
                                        if ( report )
                                        {
                                            strReport = "Remove " +
                                                        component.ReleaseID + " (version " +
                                                        component.VendorVersion +
                                                        ") already have " +
                                                        softwareComponent.ReleaseID + " (version " +
                                                        softwareComponent.VendorVersion + ")";
                                            AddReportMessage( strReport );
                                            _Logger.Info( strReport );
                                        }

                                        // Any other equal-version pair keeps the package met first
                                        // and queues the incoming one for removal.
                                        removedComponents.Add( component );
                                    }
                                }
                                else
                                {
                                    //Remove else case with component with lesser version
                                    if ( report )
                                    {
                                        strReport = "Remove " +
                                                    component.ReleaseID + " (version " +
                                                    component.VendorVersion +
                                                    ") already have " +
                                                    softwareComponent.ReleaseID + " (version " +
                                                    softwareComponent.VendorVersion + ")";
                                        AddReportMessage( strReport );
                                        _Logger.Info( strReport );
                                    }

                                    // Reached for any other comparison result, such as a kept
                                    // package newer than the incoming one. The incoming package is
                                    // queued for removal.
                                    removedComponents.Add( component );
                                }
                            }
                            else
                            {
                                // Different component type on the same device. The incoming
                                // package joins this device's list unless it is already there, or
                                // the list already holds a package of its type at the same
                                // version.
                                List<SoftwareComponent>
                                    tmpSoftwareComponent =
                                        new List<SoftwareComponent>(
                                            listComponents );

                                List<SoftwareComponent>
                                list =
                                    tmpSoftwareComponent.Where(
                                        lisItem =>
                                            lisItem.ComponentType.Value ==
                                            component.ComponentType
                                                .Value &&
                                            Domain.LegacyDCU.Common.Versioning.VersionCompare(
                                                lisItem
                                                    .VendorVersion,
                                                component
                                                    .VendorVersion ) ==
                                            VersionCompareResult
                                                .VersionEqual )
                                        .ToList<SoftwareComponent>();

                                if ( !tmpSoftwareComponent.Contains( component ) &&
                                     list.Count == 0 )
                                {
                                    tmpSoftwareComponent.Add( component );
                                    dicSoftwareComponents.Remove( device.ComponentID );
                                    dicSoftwareComponents.Add( device.ComponentID,
                                        tmpSoftwareComponent );
                                }
                            }
                        }

                        // Skips the new-key block below, which runs only for a device ID seen for
                        // the first time.
                        continue;
                    }

                    {
                        var tmpComponents =
                            new List<SoftwareComponent>
                            {
                                component
                            };
                        // The first package for this device ID starts its list.
                        dicSoftwareComponents.Add( device.ComponentID, tmpComponents );
                    }
                }
            }

            // Remove packages with older versions
            removedComponents.ForEach( component =>
            {
                // Removals wait until the loop ends because legacyComponents was being enumerated.
                // Remove deletes one occurrence per call and does nothing when no occurrence is
                // left, so a package queued for several devices is removed once.
                legacyComponents.Remove( component );
            } );
            // This list can hold the same release ID more than once when a package was queued for
            // several devices.
            removedLegacyReleaseIds = removedComponents.Select( x => x.ReleaseID ).ToList();
            // Returns the caller's list object, now pruned in place.
            updatedLegacyComponents = legacyComponents;
        }

        /// <summary>
        /// This method will create report using which ISV  should take decision that
        /// they can display to their end users.  Since ISV will be reading the values
        /// from DDIC device scan, they should have all the values to compare the actual
        /// device state to determine whether the user has the updated packages or not?
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        private List<SoftwareComponent> GetIsvComponentDataReports( List<SoftwareComponent> components )
        {
            // Every package is returned, matched or not. A package with no matching device only
            // produces a report line.
            List<InvColDevice> listInventoryDevices =
                _inventory.GetSystemDevices();

            // Create a device report fo each compatible device [multiple adapters]

            foreach ( SoftwareComponent softwareComponent in components )
            {
                // Build device report for all devices targeted by this software component

                foreach ( ComponentDevice supportedDevice in softwareComponent.SupportedDevices.Devices )
                {
                    InvColDevice isvDataDevice = null;
                    // Without PCI data the device is looked up by component ID alone. With PCI
                    // data, each PCI tuple is tried in order and the first device found is used.
                    if ( supportedDevice.PCI == null ||
                         !supportedDevice.PCI.Any() )
                    {
                        isvDataDevice = _inventory.GetDevice(
                            string.Empty, string.Empty,
                            string.Empty, string.Empty, supportedDevice.ComponentID );
                    }
                    else
                    {
                        foreach ( ComponentDevicePciInfo device in supportedDevice.PCI )
                        {
                            isvDataDevice = _inventory.GetDevice(
                                device.DeviceID, device.SubDeviceID,
                                device.SubVendorID, device.VendorID, supportedDevice.ComponentID );
                            if ( isvDataDevice != null )
                            {
                                break;
                            }
                        }
                    }

                    if ( isvDataDevice != null )
                    {
                        // The system has this device, create report
                        var dataReport = new ISVDataReport( supportedDevice.ComponentID,
                            isvDataDevice.DeviceApplications[0].Version,
                            isvDataDevice.DeviceApplications[0].Display,
                            isvDataDevice.DeviceApplications[0].PackageVersion );

                        // The report takes version, display name and package version from the
                        // device's first application only. It is attached to the package object
                        // that is returned in the list.
                        softwareComponent.ISVDataReports.Add( dataReport );
                    }
                }

                if ( softwareComponent.ISVDataReports == null ||
                     !softwareComponent.ISVDataReports.Any() )
                {
                    AddReportMessage( "Compatible device not found for the update: {0}",
                        softwareComponent.ReleaseID );
                }
            }

            return components;
        }

        /// <summary>
        /// Gets the update device components.
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        private List<SoftwareComponent> GetUpdateDeviceComponents( List<SoftwareComponent> components )
        {
            var report = string.Empty;

            // Matches every package against every inventory device. The result holds packages
            // whose version is equal to or above a device's installed version, and IsInstalled
            // tells the two cases apart.
            List<SoftwareComponent> applicableComponents =
                GetInventoryDeviceComponents( components );

            if ( applicableComponents != null )
            {
                report =
                    $"Packages for current system configuration: {applicableComponents.Count}";
                AddReportMessage( report );
                _Logger.Info( report );
            }

            switch ( _catalogType )
            {
                case ClientCatalogType.Pdk:
                case ClientCatalogType.CustomPdk:
                    // Pdk and CustomPdk keep only the latest package per device and type, writing
                    // a report line for each replacement.
                    applicableComponents =
                        RemovePreviousVersions( applicableComponents );

                    if ( applicableComponents == null )
                    {
                        break;
                    }

                    if ( applicableComponents != null &&
                         applicableComponents.Any( updates =>
                         {
                             // Looks for a driver package that is not yet installed. It must
                             // either be matched to the IC component ID in
                             // THUNDERBOLT_COMPONENT_ID or have both THUNDERBOLT_NAME and
                             // THUNDERBOLT_DRIVER in its display name.
                             if ( updates.ComponentType.Display.Value.Equals( ComponentType.Driver.Name ) &&
                                  ( updates.MatchedIcComponentId == THUNDERBOLT_COMPONENT_ID || ( updates.Name.Display.Value.Contains( THUNDERBOLT_NAME ) && updates.Name.Display.Value.Contains( THUNDERBOLT_DRIVER ) ) ) )
                             {
                                 return !updates.IsInstalled;
                             }

                             return false;
                         } ) )
                    {
                        _Logger.Info( "Thunderbolt driver update available, hence removing Thunderbolt Firmware updates(Controller FW and Dock FW) from the applicability list." );
                        // && binds tighter than ||. So this removes firmware-type packages matched
                        // to THUNDERBOLT_COMPONENT_ID, and also any package whose name contains
                        // both THUNDERBOLT_NAME and THUNDERBOLT_FIRMWARE, whatever its type.
                        applicableComponents.RemoveAll( updates => updates.ComponentType.Display.Value.Equals( ComponentType.Firmware.Name ) && updates.MatchedIcComponentId == THUNDERBOLT_COMPONENT_ID || updates.Name.Display.Value.Contains( THUNDERBOLT_NAME ) && updates.Name.Display.Value.Contains( THUNDERBOLT_FIRMWARE ) );
                        // A second pass removes firmware-type packages matched to
                        // THUNDERBOLT_DOCK_FW_ID.
                        applicableComponents.RemoveAll( updates => updates.ComponentType.Display.Value.Equals( ComponentType.Firmware.Name ) && updates.MatchedIcComponentId == THUNDERBOLT_DOCK_FW_ID );
                    }

                    report =
                        $"Packages for current system configuration: {applicableComponents.Count} (latest only)";
                    AddReportMessage( report );
                    _Logger.Info( report );
                    LogSoftwareComponentList( applicableComponents );

                    break;
                case ClientCatalogType.Isv:
                    // Isv returns the matched packages without version pruning or the
                    // driver/firmware rule.
                    return applicableComponents;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return applicableComponents;
        }

        /// <summary>
        /// Gets the inventory based device components.
        /// </summary>
        /// <param name="listComponents"></param>
        /// <returns></returns>
        private List<SoftwareComponent> GetInventoryDeviceComponents( List<SoftwareComponent> listComponents )
        {
            var report = string.Empty;
            report = "Determining software component updates based on current system configuration ...";
            AddReportMessage( report );
            _Logger.Info( report );

            var resultComponents = new List<SoftwareComponent>();

            try
            {
                // The outer loop runs over devices and the inner loop over packages. A package is
                // re-examined for each device, and the flags set on the package object carry over
                // from one device to the next.
                foreach ( InvColDevice inventoryDevice in _inventory.GetSystemDevices() )
                {
                    foreach ( SoftwareComponent softwareComponent in listComponents )
                    {
                        var result = new ComponentDeviceUpdateResult();
                        if ( softwareComponent.SupportedDeviceType ==
                             SupportedDeviceType.Legacy )
                        {
                            result = IsComponentADeviceUpdate( inventoryDevice,
                                softwareComponent );
                        }
                        else if ( softwareComponent.SupportedDeviceType == SupportedDeviceType.DCH )
                        {
                            result = DchDupCatalogAnalyzer.IsComponentADchDeviceUpdate( inventoryDevice, softwareComponent );
                        }

                        if ( result.IsUpdate == false )
                        {
                            // For legacy packages, IsComponentADeviceUpdate sets the match flags
                            // only together with IsUpdate. So this can be true here only through a
                            // DCH result's match type.
                            bool componentNotMatched = result.IsComponentIdMatch || result.IsPciInfoMatch || result.IsPnpIdMatch || result.DchDeviceMatchType != DchDeviceMatchType.Unknown;
                            // A package already collected as installed is dropped again when
                            // another device matches it without it qualifying as an update.
                            if ( resultComponents.Contains( softwareComponent ) &&
                                 softwareComponent.IsInstalled && componentNotMatched )
                            {
                                softwareComponent.IsInstalled = false;
                                resultComponents.Remove( softwareComponent );
                            }
                        }
                        else
                        {
                            // Set on every qualifying match, so the last matching device decides
                            // it. It is true only when that device reports IC version "0" and the
                            // package category upper-cases to "DK".
                            softwareComponent.StagedDockComponent =
                                result.ICVersion == "0" &&
                                softwareComponent.Category.Value.ToUpperInvariant() == "DK";

                            // The IC ID and version come from the first matching device. Later
                            // matches overwrite them only while the package still counts as
                            // installed, because this runs before IsInstalled is updated below.
                            if ( !resultComponents.Contains( softwareComponent ) ||
                                 softwareComponent.IsInstalled )
                            {
                                softwareComponent.MatchedIcComponentId =
                                    result.ICComponentID; // Keep track of IC component so we can do better matching when compare previous version
                                softwareComponent.InventoryVersion = result.ICVersion; // inventory version
                            }

                            // Example: the catalog has 2.0 and the first device has 2.0, so the
                            // package is marked installed. A later device with 1.5 overwrites the
                            // IC data and gives VersionGreater, which clears IsInstalled. Devices
                            // after that no longer overwrite the IC data.
                            if ( !resultComponents.Contains( softwareComponent ) &&
                                 Domain.LegacyDCU.Common.Versioning.VersionCompare( result.CatalogVersion,
                                    result.ICVersion ) ==
                                 VersionCompareResult.VersionEqual )
                            {
                                softwareComponent.IsInstalled = true;
                            }

                            // A newer catalog version always clears IsInstalled, even when an
                            // earlier device had set it.
                            if ( Domain.LegacyDCU.Common.Versioning.VersionCompare( result.CatalogVersion,
                                    result.ICVersion ) ==
                                 VersionCompareResult.VersionGreater )
                            {
                                softwareComponent.IsInstalled = false;
                            }

                            if ( !resultComponents.Contains( softwareComponent ) )
                            {
                                resultComponents.Add( softwareComponent );
                            }

                            if ( softwareComponent.SupportedDeviceType ==
                                 SupportedDeviceType.Legacy )
                            {
                                // The match kind is reported in the order ID, PCI, PnP, the same
                                // order IsComponentADeviceUpdate tries them in.
                                string matchedTypeSubString =
                                    string.Empty;
                                if ( result.IsComponentIdMatch )
                                {
                                    matchedTypeSubString = "ID";
                                }
                                else if ( result.IsPciInfoMatch )
                                {
                                    matchedTypeSubString = "PCI";
                                }
                                else if ( result.IsPnpIdMatch )
                                {
                                    matchedTypeSubString = "PNP";
                                }

                                report =
                                    "Package " +
                                    softwareComponent.ReleaseID + " (" +
                                    result.CatalogName +
                                    " version " + result.CatalogVersion +
                                    ") " + matchedTypeSubString + " match for " +
                                    result.CatalogDeviceComponentID +
                                    " (" +
                                    result.ICDevName +
                                    " version " +
                                    result.ICVersion + ")";
                            }
                            else if ( softwareComponent.SupportedDeviceType == SupportedDeviceType.DCH )
                            {
                                // Any other DCH match type leaves report holding its previous
                                // text, which is then sent again.
                                switch ( result.DchDeviceMatchType )
                                {
                                    case DchDeviceMatchType.BasePCI:
                                        report = $"Package {softwareComponent.ReleaseID} ({result.CatalogName} version {result.CatalogVersion}) DCH PCI match for inventory {result.ICPCIInfo} ({result.ICDevName} version {result.ICVersion})";
                                        break;
                                    case DchDeviceMatchType.BaseGeneric:
                                        report = $"Package {softwareComponent.ReleaseID} ({result.CatalogName} version {result.CatalogVersion}) DCH Generic match for catalog generic ID {result.CatalogDchBaseDeviceGenericID} found with IC hardware ID {result.ICHardwareID}({result.ICDevName} version {result.ICVersion})";
                                        break;
                                    case DchDeviceMatchType.Component:
                                        report = $"Package {softwareComponent.ReleaseID} ({result.CatalogName} version {result.CatalogVersion}) DCH component match for catalog component ID {result.CatalogDchComponentDeviceGenericID} found with IC software component ID {result.ICSoftwareComponentClassID}({result.ICDevName} version {result.ICVersion})";
                                        break;
                                    case DchDeviceMatchType.Extension:
                                        report = $"Package {softwareComponent.ReleaseID} ({result.CatalogName} version {result.CatalogVersion}) DCH extension match for catalog extension ID {result.CatalogDchExtensionID.Trim( BRACES_TRIM )} found with IC extension ID {result.ICExtensionID.Trim( BRACES_TRIM )}({result.ICDevName} version {result.ICVersion})";
                                        break;
                                    case DchDeviceMatchType.Appx:
                                        report = $"Package {softwareComponent.ReleaseID} ({result.CatalogName} version {result.CatalogVersion}) DCH application match for catalog app ID {result.CatalogDchAppxID} found with IC package ID {result.ICPackageFamilyName} ({result.ICDevName} version {result.ICVersion})";
                                        break;
                                }
                            }

                            // Only the text sent to AddReportMessage is trimmed of braces at its
                            // ends. The logger receives the untrimmed text.
                            AddReportMessage( report.Trim( BRACES_TRIM ) );
                            _Logger.Info( report );
                        }
                    }
                }

                return resultComponents;
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Get a list of the latest version of software components from the forced update list passed in for declared target system
        /// </summary>
        /// <param name="releaseId">release id being forced</param>
        /// <param name="components">list of software components from catalog</param>
        /// <returns>list of software components</returns>
        private List<ComponentInfo> GetForcedUpdates( string releaseId, List<SoftwareComponent> components )
        {
            AddReportMessage(
                "Determining if update {0} applies to the current system to perform a force update.", releaseId );

            // An empty list only adds a report line. The filter below then finds nothing, and the
            // method returns null.
            if ( !components.Any() )
            {
                AddReportMessage( "No packages found that applies to the current system or OS" );
            }

            // Release IDs are compared ignoring case.
            components = components.Where( component =>
                string.Equals( component.ReleaseID, releaseId,
                    StringComparison.InvariantCultureIgnoreCase ) ).ToList();

            if ( components.Count > 1 )
            {
                // Several packages may share one release ID. Only one of them is kept.
                components = GetSystemArchitectureComponents( releaseId, components );
            }

            // Stays null when nothing matches, and GetSystemUpdates turns that into an empty
            // result.
            List<ComponentInfo> finalComps = null;
            if ( components.Count == 0 )
            {
                AddReportMessage( "No packages found that matches the release ID specified" );
            }
            else
            {
                AddReportMessage( "{0} package(s) found for the specified release ID",
                    components.Count.ToString() );
                finalComps = components.ToComponentInfo();
            }

            return finalComps;
        }

        /// <summary>
        /// Gets the 32 or 64 bit system architecture component
        /// </summary>
        /// <param name="releaseId">release id being forced</param>
        /// <param name="components">List of system componnets</param>
        /// <returns>List of system components</returns>
        private List<SoftwareComponent> GetSystemArchitectureComponents( string releaseId, List<SoftwareComponent> components )
        {
            var report = string.Empty;
            report = "Multiple packages found for the specified release ID " +
                     releaseId;
            AddReportMessage( report );
            _Logger.Info( report );
            var resultComponents = new List<SoftwareComponent>();

            // The OS architecture decides only when both a PACKAGETYPE_32BIT and a
            // PACKAGETYPE_64BIT package are present. Otherwise the first package is kept.
            if ( components.Any( item => item.PackageType == PACKAGETYPE_32BIT ) &&
                 components.Any( c => c.PackageType == PACKAGETYPE_64BIT ) )
            {
                string osArch =
                    _inventory.GetOperatingSystemInfo().Arch
                        .ToLower();
                if ( !string.IsNullOrWhiteSpace( osArch ) )
                {
                    // The architecture is lower-cased first, so X86 selects the first 32-bit
                    // package. Any other non-blank value, such as amd64, selects the first 64-bit
                    // package.
                    resultComponents.Add( osArch == OS_ARCH_32BIT ? components.First( item => item.PackageType == PACKAGETYPE_32BIT ) : components.First( item => item.PackageType == PACKAGETYPE_64BIT ) );
                    components = resultComponents;
                }
                else
                {
                    AddDebugModeReportMessage( "Invalid architecture reported, cannot determine applicable package" );
                    report =
                        "No packages found that applies to the current OS architecture";
                    AddReportMessage( report );
                    _Logger.Info( report );
                    // A blank architecture gives an empty list, so the forced update ends with no
                    // package.
                    components = new List<SoftwareComponent>();
                }
            }
            else
            {
                resultComponents.Add( components.First() );
                components = resultComponents;
            }

            return components;
        }

        /// <summary>
        /// Gets the software single component forced update
        /// </summary>
        /// <param name="components">list of software components</param>
        /// <param name="isVersionConsidered">to check component version</param>
        /// <param name="checkNonIcDevice">to accept components without a matching IC device</param>
        /// <returns></returns>
        private List<SoftwareComponent> GetForcedUpdateDeviceComponents( List<SoftwareComponent> components, bool isVersionConsidered = true, bool checkNonIcDevice = false )
        {
            string report;
            if ( components == null )
            {
                return null;
            }

            // Created only when the first package applies. The method therefore returns null both
            // for null input and when nothing applies.
            List<SoftwareComponent> applicableComponents = null;
            foreach ( SoftwareComponent component in components )
            {
                ComponentDeviceUpdateResult resultComponent;
                // A package applies when some inventory device matches it and the catalog version
                // is greater than that device's installed version.
                var applies = CheckComponentCompliesToIcDevices( component, out resultComponent, isVersionConsidered );

                // Reset for each package. The whole list gathered so far is logged again after
                // every addition.
                var index = 0;
                if ( applies )
                {
                    if ( applicableComponents == null )
                    {
                        applicableComponents =
                            new List<SoftwareComponent>();
                    }

                    component.MatchedIcComponentId =
                        resultComponent.ICComponentID; // Keep track of IC components so we can do better matching when compare previous version
                    component.InventoryVersion =
                        resultComponent.ICVersion; // inventory version

                    applicableComponents.Add( component );

                    report =
                        $"Package for current system configuration: {applicableComponents.Count}";
                    AddReportMessage( report );
                    _Logger.Info( report );

                    foreach ( SoftwareComponent softwareComponent in applicableComponents )
                    {
                        LogSoftwareComponentInfo( ++index, softwareComponent );
                    }
                }
                else
                {
                    // With checkNonIcDevice set, a package that fits no device is still accepted
                    // when no inventory device matches it at all by ID, PCI or a DCH rule. This
                    // covers dependency packages that have no device of their own.
                    if ( checkNonIcDevice )
                    {
                        // Check if this path is part of a dependency update and make sure it's not applying against an IC device
                        var isComponentPartOfNonIcDevice = CheckComponentHasNoIcDeviceMatch( component );
                        if ( isComponentPartOfNonIcDevice )
                        {
                            if ( applicableComponents == null )
                            {
                                applicableComponents =
                                    new List<SoftwareComponent>();
                            }

                            applicableComponents.Add( component );

                            report =
                                $"Package for current system configuration: {applicableComponents.Count}";
                            AddReportMessage( report );
                            _Logger.Info( report );

                            foreach ( SoftwareComponent softwareComponent in applicableComponents )
                            {
                                LogSoftwareComponentInfo( ++index, softwareComponent );
                            }
                        }
                        else
                        {
                            report =
                                "Update " + components[0].ReleaseID +
                                " does not apply to current system ";
                            AddReportMessage( report );
                            _Logger.Info( report );
                        }
                    }
                    else
                    {
                        report = "Update " + components[0].ReleaseID +
                                 " does not apply to current system ";
                        AddReportMessage( report );
                        _Logger.Info( report );
                    }
                }
            }

            return applicableComponents;
        }

        /// <summary>
        /// Check the component for applicability.
        /// </summary>
        /// <param name="component">component that is being validated</param>
        /// <param name="componentDeviceMatchResult">a component</param>
        /// <param name="isVersionConsidered">to check component version</param>
        /// <returns>true/false</returns>
        private bool CheckComponentCompliesToIcDevices( SoftwareComponent component, out ComponentDeviceUpdateResult componentDeviceMatchResult, bool isVersionConsidered = true )
        {
            AddReportMessage( "Validating update against current system devices ..." );
            var appliesToMachine = false;
            componentDeviceMatchResult = new ComponentDeviceUpdateResult();
            try
            {
                // Stops at the first device where the package matches and its catalog version is
                // greater than the IC version. A match at an equal version does not count here.
                foreach ( InvColDevice invColDevice in _inventory.GetSystemDevices() )
                {
                    ComponentDeviceUpdateResult result = new ComponentDeviceUpdateResult();
                    if ( component.SupportedDeviceType == SupportedDeviceType.Legacy )
                    {
                        result = IsComponentADeviceUpdate( invColDevice, component,
                            isVersionConsidered );
                    }
                    else if ( component.SupportedDeviceType == SupportedDeviceType.DCH )
                    {
                        result = DchDupCatalogAnalyzer.IsComponentADchDeviceUpdate( invColDevice,
                            component, isVersionConsidered );
                    }

                    if ( result.IsUpdate )
                    {
                        if ( Domain.LegacyDCU.Common.Versioning.VersionCompare( result.CatalogVersion,
                                result.ICVersion ) ==
                             VersionCompareResult.VersionGreater )
                        {
                            component.IsInstalled =
                                false; // Remove default dynamically set in create XML
                            componentDeviceMatchResult = result;
                            appliesToMachine =
                                true; // Once an update is found, don't keep going
                            break;
                        }
                    }
                }

                return appliesToMachine;
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Cross-check if the component under consideration indeed has no matching IC device hardware ID or PCI present.
        /// This is used in situations where component dependencies are evaluated, to see if the dependent component also
        /// has no IC device match (thus is applies regardless of IC component)
        /// </summary>
        /// <param name="component">component that is being validated</param>
        /// <returns></returns>
        private bool CheckComponentHasNoIcDeviceMatch( SoftwareComponent component )
        {
            bool result = false;
            var componentResults = new List<ComponentDeviceUpdateResult>();
            try
            {
                foreach ( InvColDevice invColDevice in _inventory.GetSystemDevices() )
                {
                    ComponentDeviceUpdateResult currentResult = new ComponentDeviceUpdateResult();
                    if ( component.SupportedDeviceType == SupportedDeviceType.Legacy )
                    {
                        // Matching runs with version comparison off, so any device match counts
                        // regardless of the installed version.
                        currentResult = IsComponentADeviceUpdate( invColDevice, component, false );
                    }
                    else if ( component.SupportedDeviceType == SupportedDeviceType.DCH )
                    {
                        currentResult = DchDupCatalogAnalyzer.IsComponentADchDeviceUpdate( invColDevice, component, false );
                    }
                    componentResults.Add( currentResult );
                }
                
                // True when no device matched by component ID, by PCI or by any DCH match type. A
                // legacy PnP-only match is not in this list, and an inventory with no devices also
                // gives true.
                if ( !componentResults.Any( x =>
                         x.IsComponentIdMatch ||
                         x.IsPciInfoMatch ||
                         x.DchDeviceMatchType == DchDeviceMatchType.BasePCI ||
                         x.DchDeviceMatchType == DchDeviceMatchType.BaseGeneric ||
                         x.DchDeviceMatchType == DchDeviceMatchType.Component ||
                         x.DchDeviceMatchType == DchDeviceMatchType.Extension ||
                         x.DchDeviceMatchType == DchDeviceMatchType.Appx ) )
                {
                    result = true;
                }

                return result;
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Check if there is a device match based on device ID.
        /// </summary>
        /// <param name="inventoryDevice"></param>
        /// <param name="component"></param>
        /// <param name="compareVersion"></param>
        /// <returns></returns>
        private ComponentDeviceUpdateResult IsComponentADeviceUpdate( InvColDevice inventoryDevice, SoftwareComponent component, bool compareVersion = true )
        {
            try
            {
                var componentDeviceUpdateResult =
                    new ComponentDeviceUpdateResult();
                // Checks each supported device in order: component ID first, then PCI, then PnP.
                // It returns the first match with the corresponding flag set. When nothing
                // matches, the newly constructed result is returned.
                foreach ( ComponentDevice softwareComponentDevice in component.SupportedDevices.Devices )
                {
                    if ( string.Equals( inventoryDevice.ComponentID,
                            softwareComponentDevice.ComponentID,
                            StringComparison.CurrentCultureIgnoreCase ) )
                    {
                        foreach ( InvColApplication icApp in inventoryDevice.DeviceApplications )
                        {
                            // A match is taken when the installed version is lower than the
                            // catalog version or, through the out flag, equal to it. So with
                            // compareVersion on, an equal installed version also yields IsUpdate,
                            // and callers tell the two apart by comparing versions.
                            if ( IsComponentApplicable( compareVersion, icApp,
                                    component, out var isApplicable ) ||
                                 isApplicable )
                            {
                                componentDeviceUpdateResult =
                                    SetComponentDeviceUpdateResultValues(
                                        component, softwareComponentDevice,
                                        inventoryDevice,
                                        icApp );
                                componentDeviceUpdateResult
                                    .IsComponentIdMatch = true;
                                return componentDeviceUpdateResult;
                            }
                        }

                        // A component ID match with no qualifying application skips the PCI and
                        // PnP tests for this supported device, then moves on to the next supported
                        // device.
                        continue;
                    }

                    ComponentDeviceUpdateResult pciComponentDeviceUpdateResult;
                    if ( ComponentPciDeviceMatchedResult( inventoryDevice, component,
                            softwareComponentDevice, compareVersion,
                            out pciComponentDeviceUpdateResult ) )
                    {
                        return pciComponentDeviceUpdateResult;
                    }

                    ComponentDeviceUpdateResult pnpComponentDeviceUpdateResult;
                    if ( ComponentPnPDeviceMatchedResult( inventoryDevice, component,
                            softwareComponentDevice, compareVersion,
                            out pnpComponentDeviceUpdateResult ) )
                    {
                        return pnpComponentDeviceUpdateResult;
                    }
                }

                return componentDeviceUpdateResult;
            }
            catch ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }
        }

        /// <summary>
        /// Determine if the catalog component applicable or not on the basis of pci information.
        /// </summary>
        /// <param name="inventoryDevice">Inventory device object</param>
        /// <param name="component">Catalog component object</param>
        /// <param name="componentDevice">Catalog component device info</param>
        /// <param name="compareVersion"></param>
        /// <param name="pciComponentDeviceUpdateResult"></param>
        /// <returns></returns>
        private bool ComponentPciDeviceMatchedResult( InvColDevice inventoryDevice, SoftwareComponent component, ComponentDevice componentDevice, bool compareVersion, out ComponentDeviceUpdateResult pciComponentDeviceUpdateResult )
        {
            pciComponentDeviceUpdateResult = new ComponentDeviceUpdateResult();
            foreach ( ComponentDevicePciInfo componentPci in componentDevice.PCI )
            {
                if ( CommonCatalogAnalyzer.IsPciMatch( inventoryDevice, componentPci ) )
                {
                    foreach ( InvColApplication icApp in inventoryDevice.DeviceApplications )
                    {
                        // Applications with an empty component type are skipped here and in the
                        // PnP variant, but not in the component ID path.
                        if ( !string.IsNullOrEmpty( icApp.ComponentType ) )
                        {
                            if ( IsComponentApplicable( compareVersion, icApp,
                                    component,
                                    out var isInventoryEqualVersion ) ||
                                 isInventoryEqualVersion )
                            {
                                pciComponentDeviceUpdateResult =
                                    SetComponentDeviceUpdateResultValues(
                                        component, componentDevice,
                                        inventoryDevice,
                                        icApp );
                                pciComponentDeviceUpdateResult
                                    .IsPciInfoMatch = true;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        private bool ComponentPnPDeviceMatchedResult( InvColDevice inventoryDevice, SoftwareComponent component, ComponentDevice componentDevice, bool compareVersion, out ComponentDeviceUpdateResult pnpComponentDeviceUpdateResult )
        {
            pnpComponentDeviceUpdateResult = new ComponentDeviceUpdateResult();
            foreach ( ComponentDevicePnPInfo componentPnP in componentDevice.PnP )
            {
                if ( CommonCatalogAnalyzer.IsPnPMatch( inventoryDevice, componentPnP ) )
                {
                    foreach ( InvColApplication icApp in inventoryDevice.DeviceApplications )
                    {
                        if ( !string.IsNullOrEmpty( icApp.ComponentType ) )
                        {
                            if ( IsComponentApplicable( compareVersion, icApp,
                                    component,
                                    out var isInventoryEqualVersion ) ||
                                 isInventoryEqualVersion )
                            {
                                pnpComponentDeviceUpdateResult =
                                    SetComponentDeviceUpdateResultValues(
                                        component, componentDevice,
                                        inventoryDevice,
                                        icApp );
                                pnpComponentDeviceUpdateResult
                                    .IsPnpIdMatch = true;
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the component device match result.
        /// </summary>
        /// <param name="softwareComponent">Software component.</param>
        /// <param name="componentDevice">Component device</param>
        /// <param name="inventoryDevice">Inventory device key</param>
        /// <param name="icComponent">Ic component</param>
        private ComponentDeviceUpdateResult SetComponentDeviceUpdateResultValues( SoftwareComponent softwareComponent, ComponentDevice componentDevice, InvColDevice inventoryDevice, InvColApplication icComponent )
        {
            var resultComponentDevice = new ComponentDeviceUpdateResult();
            // The IC version is read in DCH form for DCH packages. The caller decides which match
            // flag to set.
            var icVersion =
                CommonCatalogAnalyzer.GetIcAppVersion( icComponent, softwareComponent.SupportedDeviceType == SupportedDeviceType.DCH );

            resultComponentDevice.ICComponentID = inventoryDevice.ComponentID;
            // IsUpdate is set for every match built here, including equal-version matches.
            resultComponentDevice.IsUpdate = true;
            resultComponentDevice.CatalogDeviceComponentID = componentDevice.ComponentID;
            resultComponentDevice.ICDevName = icComponent.Display;
            resultComponentDevice.ICVersion = icVersion;
            resultComponentDevice.CatalogName = softwareComponent.Name.Display;
            resultComponentDevice.CatalogVersion =
                softwareComponent.VendorVersion;

            return resultComponentDevice;
        }

        /// <summary>
        /// Gets the updates with updated applicability.
        /// </summary>
        /// <param name="catalogComponents">Catalog component.</param>
        /// <param name="inventoryComponents">Inventory component.</param>
        /// <returns></returns>
        private List<ComponentInfo> GetUpdatesWithUpdatedApplicability( List<ComponentInfo> catalogComponents, List<SoftwareComponent> inventoryComponents )
        {
            var result = new List<ComponentInfo>();

            //By default the catalog .XML has same device targetting applicablity to the system/model and OS
            catalogComponents.ForEach( component =>
            {
                // Every catalog-side entry is marked Catalog first. Entries matched below are
                // switched to Inventory in place.
                component.SystemApplicability = SystemApplicabilityType.Catalog;
            } );

            //Use the updates chosen by Inventory component scan and let them override as inventory defined update
            inventoryComponents.ForEach( component =>
            {
                // Release IDs are compared exactly, including case.
                var catalogComponent =
                    catalogComponents.FirstOrDefault( update => update.ReleaseID == component.ReleaseID );

                //If the component exists in the list of the component lets update the dependent properties to use INF
                if ( catalogComponent != null )
                {
                    // The catalog entry takes the inventory package's ISV fields, so it carries
                    // the device reports built for the inventory list.
                    catalogComponent.ISVCertifications = component.ISVCertifications;
                    catalogComponent.ISVDataReports = component.ISVDataReports;
                    catalogComponent.SystemApplicability = SystemApplicabilityType.Inventory;
                    result.Add( catalogComponent );
                    AddDebugModeReportMessage( "Change {0} to system configuration update", catalogComponent.ReleaseID );
                }
                else
                {
                    // An inventory package with no catalog-side counterpart gets a new entry.
                    var newComponentInfo =
                        new ComponentInfo( component )
                        {
                            SystemApplicability =
                                SystemApplicabilityType
                                    .Inventory
                        };
                    result.Add( newComponentInfo );
                    AddDebugModeReportMessage( "Add {0} as system configuration update", component.ReleaseID );
                }
            } );

            // Holds only inventory-side entries. GetSystemUpdates unions it with the catalog-side
            // list.
            return result;
        }

        /// <summary>
        /// Checks if the component is applicable for update.
        /// </summary>
        /// <param name="isVersionConsidered">Is version considered.</param>
        /// <param name="invApp">Software component device.</param>
        /// <param name="catalogComp"></param>
        /// <param name="isInventoryEqualVersion">IC Component.</param>
        /// <returns></returns>
        private bool IsComponentApplicable( bool isVersionConsidered, InvColApplication invApp, SoftwareComponent catalogComp, out bool isInventoryEqualVersion )
        {
            isInventoryEqualVersion = false;
            var icCompType = invApp.ComponentType;

            var icVersion =
                CommonCatalogAnalyzer.GetIcAppVersion( invApp, catalogComp.SupportedDeviceType == SupportedDeviceType.DCH );

            var isDriverInboxDriver =
                CommonCatalogAnalyzer.IsInboxDriver( invApp );
            // Types match when they are equal ignoring case, or when the inventory application is
            // COMPONENT_TYPE_DRIVER and the package is COMPONENT_TYPE_ISVDRIVER.
            var isSoftwareComponentTypeMatched = string.Equals( invApp.ComponentType, catalogComp.ComponentType.Value, StringComparison.InvariantCultureIgnoreCase );

            var isPreInstalledDriverType =
                icCompType.ToUpperInvariant() ==
                COMPONENT_TYPE_DRIVER;
            var isInstalledDriverTypeIsDriver =
                catalogComp.ComponentType.Value.ToUpperInvariant() ==
                COMPONENT_TYPE_ISVDRIVER;

            var isComponentTypeIsrdriver =
                isPreInstalledDriverType &
                isInstalledDriverTypeIsDriver;

            var isSoftwareComponentTypeMatchedToIsvDriver =
                isSoftwareComponentTypeMatched | isComponentTypeIsrdriver;

            // Without version comparison, or for an inbox driver as judged by
            // CommonCatalogAnalyzer.IsInboxDriver, the type test alone decides. The equal-version
            // flag stays false in that case.
            if ( !isVersionConsidered || isDriverInboxDriver )
            {
                return isSoftwareComponentTypeMatchedToIsvDriver;
            }

            // Example: IC 1.0 and catalog 1.2 with matching types returns true. IC 1.2 and catalog
            // 1.2 returns false but sets the out flag.
            var isComponentTypeVersionLower = Domain.LegacyDCU.Common.Versioning.VersionCompare( icVersion,
                    catalogComp.VendorVersion ) ==
                VersionCompareResult.VersionLesser;

            // The equal-version flag ignores the type test. Callers accept a match when either the
            // return value or this flag is true.
            isInventoryEqualVersion = Domain.LegacyDCU.Common.Versioning.VersionCompare( icVersion, catalogComp.VendorVersion ) ==
                VersionCompareResult.VersionEqual;

            return isSoftwareComponentTypeMatchedToIsvDriver & isComponentTypeVersionLower;
        }

        /// <summary>
        /// Search if this software component has any dependencies
        /// </summary>
        /// <param name="component">Software Component</param>
        /// <param name="componentId">Component ID</param>
        /// <param name="localVersion">local version</param>
        /// <param name="invColDevice">Inventory component device.</param>
        /// <returns>SoftwareComponent</returns>
        private SoftwareComponent SearchDependencies( SoftwareComponent component, string componentId, string localVersion, InvColDevice invColDevice )
        {
            SoftwareComponent prereqComponent = null;
            // DCH packages are not searched. Null means there is no prerequisite to substitute.
            if ( component.SupportedDeviceType == SupportedDeviceType.DCH )
            {
                return prereqComponent;
            }

            try
            {
                // Finds the supported device whose ComponentID equals the matched one exactly. It
                // then takes that device's first dependency on the same ID whose component type
                // appears on the inventory device.
                ComponentDevice supportedDevices =
                    component.SupportedDevices.Devices.Find( device =>
                        device.ComponentID ==
                        componentId );
                ComponentDependency componentDependency =
                    supportedDevices?.Dependencies?.FirstOrDefault( dependency =>
                        dependency.ComponentID ==
                        supportedDevices.ComponentID && invColDevice.DeviceApplications.Where( application => application.ComponentType == dependency.ComponentType ).ToList().Count > 0 );

                if ( componentDependency == null )
                {
                    return null;
                }

                //Use this dependency only if the installed version is lower than the version of the dependency
                //Note: this assumes that a given device can only have 1 configuration, for instance
                //an onboard video card can have either Intel video driver installed OR nVidia driver installed,
                //but not both.
                if ( Domain.LegacyDCU.Common.Versioning.VersionCompare( localVersion,
                        componentDependency.Version ) !=
                     VersionCompareResult.VersionLesser )
                {
                    // Example: installed 1.0 with dependency version 2.0 goes on to the lookup,
                    // while installed 2.0 returns null here.
                    return null;
                }

                //Find the component that matches the undiscovered dependency
                prereqComponent =
                    _catalog.GetComponentByIdentifier(
                        componentDependency.PrerequisiteID );
                if ( prereqComponent == null )
                {
                    return null;
                }

                // Recurses with the prerequisite but the same device ID, installed version and
                // inventory device, so a chain is followed to the deepest link the catalog can
                // supply. When the prerequisite has no qualifying dependency of its own, it is the
                // result.
                SoftwareComponent dependentComponent =
                    SearchDependencies( prereqComponent, componentId, localVersion, invColDevice );
                if ( dependentComponent != null )
                {
                    prereqComponent = dependentComponent;
                }
            }
            catch ( Exception e )
            {
                Trace.WriteLine( e );
                throw e;
            }

            return prereqComponent;
        }

        /// <summary>
        /// Writes a formatted report message to the trace output
        /// </summary>
        /// <param name="message"></param>
        private void AddReportMessage( string message, params object[] values )
        {
            try
            {
                // string.Format treats braces as placeholders. A message containing a brace
                // without a matching argument throws FormatException and is written to the logger
                // instead of the trace.
                Trace.WriteLine( string.Format( message, values ) );
            }
            catch ( Exception e )
            {
                _Logger.Info( e.Message + "\n Exception for string {0} building " + message );
            }
        }

        private void AddDebugModeReportMessage( string message, params object[] values )
        {
            try
            {
                // The formatted text is discarded. Only a formatting failure leaves a record,
                // through the logger.
                _ = string.Format( message, values );
            }
            catch ( Exception e )
            {
                _Logger.Info( e.Message + "\n Exception for string {0} building " + message );
            }
        }

        /// <summary>
        /// Removes component entries starting at the root node of applicable components (i.e., don't check GB equivalents)
        /// </summary>
        /// <param name="updates"></param>
        /// <param name="unwantedIds"></param>
        public static void RemoveNodesStartingAtRoot( List<ComponentInfo> updates, List<string> unwantedIds )
        {
            // Only the root node lists are pruned at this level. Lists below a root are pruned
            // only under nodes that get removed, and release IDs must match exactly.
            foreach ( ComponentInfo update in updates )
            {
                if ( update?.Dependency?.RootComponentNode != null )
                {
                    //Remove Any DependencyTreeNode with name in the given identifier list.
                    List<DependencyTreeNode> rootComponents = update.Dependency.RootComponentNode;
                    if ( rootComponents.Count > 0 )
                    {
                        List<DependencyTreeNode> updatedNodes = RemoveNodesFromDependencyGraph( rootComponents, unwantedIds );
                        // RemoveNodesFromDependencyGraph returns a new list, so the result must be
                        // assigned back.
                        update.Dependency.RootComponentNode = (updatedNodes);
                    }
                }
            }
        }

        private static List<DependencyTreeNode> RemoveNodesFromDependencyGraph( List<DependencyTreeNode> nodes, List<string> unwantedIds )
        {
            List<DependencyTreeNode> removeNodes = new List<DependencyTreeNode>();
            //First, remove these node from the list if they are in the list
            foreach ( DependencyTreeNode node in nodes )
            {
                string nodeId = node.Component.SoftwareComponent.ReleaseID;

                // Exact, case-sensitive match on release ID.
                if ( unwantedIds.Contains( nodeId ) )
                {
                    removeNodes.Add( node );

                    // The children of a removed node are pruned recursively, and so are its
                    // parents when it has children. Nodes kept at this level are not descended
                    // into.
                    List<DependencyTreeNode> childNodes = node.ChildDependencyComponents;
                    if ( childNodes != null )
                    {
                        List<DependencyTreeNode> updatedChildNodes = RemoveNodesFromDependencyGraph( childNodes, unwantedIds );
                        node.ChildDependencyComponents = (updatedChildNodes);

                        List<DependencyTreeNode> parentNodes = node.ParentDependencyComponent;
                        if ( parentNodes != null )
                        {
                            List<DependencyTreeNode> updatedParentNodes = RemoveNodesFromDependencyGraph( parentNodes, unwantedIds );
                            node.ParentDependencyComponent = (updatedParentNodes);
                        }
                    }
                }
            }

            // Except builds a new list and leaves the input list unchanged.
            return nodes.Except( removeNodes ).ToList();
        }

        /// <summary>
        /// Process to build dependency info for the applicable components.
        /// </summary>
        /// <param name="applicableComponents">list of applicable components</param>
        /// <returns>list of processed components with its dependecy info in a tree structure and parent child relationship</returns>
        public List<ComponentInfo> GetDependencyInformation( List<ComponentInfo> applicableComponents )
        {
            if ( applicableComponents == null )
            {
                throw new ArgumentNullException( "applicableComponents", "Components list to process is null" );
            }

            if ( applicableComponents.Count == 0 )
            {
                throw new ArgumentException( "applicableComponents", "No components found to process" );
            }

            AddReportMessage( "Building dependency information for the components ..." );

            // A copy, so later changes to the caller's list do not alter the lookup pool used by
            // BuildDependencyTree.
            _componentsToProcess = new List<ComponentInfo>( applicableComponents ); //NOTE - Copy constructor

            // Appends this run's system packages and the catalog prerequisites to the static list
            // read by GetUniqueDependencyList. Nothing is appended when GetSystemUpdates has not
            // stored a non-empty list.
            if ( _systemComponents != null && _systemComponents.Count > 0 )
            {
                SystemComponentsAndCatalogPrereqs.AddRange( _systemComponents );
                if ( _catalog.Manifest?.Prerequisites?.SoftwareComponents != null &&
                     _catalog.Manifest.Prerequisites.SoftwareComponents.Count > 0 )
                {
                    SystemComponentsAndCatalogPrereqs.AddRange( _catalog.Manifest.Prerequisites.SoftwareComponents );
                }
            }

            var processedDependencyComponents = new List<ComponentInfo>();
            var dependencyComponents = new List<ComponentInfo>();
            if ( applicableComponents.Count > 0 )
            {
                foreach ( ComponentInfo currentComponent in applicableComponents )
                {
                    // A component whose tree hits a repeated node returns false and is left out of
                    // the result. Components with no dependencies are kept.
                    if ( BuildDependencyTree( currentComponent ) )
                    {
                        dependencyComponents.Add( currentComponent );
                    }
                }

                // Relationships are merged only when at least one component remains. Otherwise the
                // empty list is returned.
                processedDependencyComponents = dependencyComponents.Count > 0 ?
                    ResolveComponentRelationships( dependencyComponents ) : dependencyComponents;
            }
            else
            {
                throw new ArgumentNullException( "applicableComponents", "Components unavailable to process dependency information" );
            }

            return processedDependencyComponents;
        }

        /// <summary>
        /// Resolve parent-child relationship based on dependencies for the processed list of components
        /// </summary>
        /// <param name="processedComponents">List of components with dependency info</param>
        /// <returns>List of processed components with updated parent child relationsips</returns>
        private List<ComponentInfo> ResolveComponentRelationships( List<ComponentInfo> processedComponents )
        {
            if ( processedComponents == null )
            {
                throw new ArgumentNullException( "processedComponents", "Components list is null" );
            }

            if ( processedComponents.Count == 0 )
            {
                throw new ArgumentException( "processedComponents", "No components found to update dependency data" );
            }

            var updatedComponents = new List<ComponentInfo>();

            foreach ( ComponentInfo currentComponent in processedComponents )
            {
                ComponentInfo component =
                    MergeDependencyInformation( currentComponent, processedComponents );

                // MergeDependencyInformation returns null on every path. Each component is
                // therefore added as itself, after being updated in place.
                updatedComponents.Add( component ?? currentComponent );
            }

            return updatedComponents;
        }

        /// <summary>
        /// Merge and update the parent child relationship between the processed components
        /// </summary>
        /// <param name="currentComponent">Current node/component to fetch additional dependency info</param>
        /// <param name="processedComponents">List of components with dependency info</param>
        /// <returns>current componenet with updated Dependency property defining the updated parent-child relationship</returns>
        private ComponentInfo MergeDependencyInformation( ComponentInfo currentComponent, List<ComponentInfo> processedComponents )
        {
            if ( currentComponent == null )
            {
                throw new ArgumentNullException( nameof( currentComponent ), "Invalid component data found" );
            }

            if ( processedComponents == null )
            {
                throw new ArgumentNullException( nameof( processedComponents ), "Invalid components list" );
            }

            if ( processedComponents.Count == 0 )
            {
                throw new ArgumentException( nameof( processedComponents ), "No components found to process" );
            }

            var parentRootdependencyNode = new List<DependencyTreeNode>();
            var parentDependencyNode = new List<DependencyTreeNode>();

            // Scans every processed component's flattened tree, the current component's own
            // included, for nodes with the current release ID.
            foreach ( ComponentInfo info in processedComponents )
            {
                List<DependencyTreeNode> childComponentList = info.Dependency?.GetFlattenedTreeNodes().ToList();

                if ( childComponentList != null && childComponentList.Count > 0 )
                {
                    // Find the information for the current node
                    List<DependencyTreeNode> currentComponentList =
                        childComponentList.Where( component => component.Component.ReleaseID == currentComponent.ReleaseID ).ToList();

                    if ( currentComponentList.Count > 0 )
                    {
                        // If no dependency information available, create it
                        if ( currentComponent.Dependency == null )
                        {
                            // A component that appears only inside other trees gets its own node
                            // here, so the merged links have a place to attach.
                            currentComponent.Dependency =
                                new DependencyTreeNode( currentComponent,
                                    currentComponent.ReleaseID );
                        }

                        // Root nodes from all matching trees are combined with the current ones,
                        // keeping the first node per release ID. The same is then done for parent
                        // nodes.
                        List<DependencyTreeNode>
                        rootComponentList =
                            currentComponentList
                                .Select( component =>
                                    component.RootComponentNode ).ToList()
                                .SelectMany( component => component )
                                .ToList();

                        // If this node is part of a dependency graph, merge all the connecting nodes for the final state
                        if ( rootComponentList.Any() )
                        {
                            // Add root depedency node if empty
                            if ( currentComponent.Dependency.RootComponentNode == null )
                            {
                                currentComponent.Dependency.RootComponentNode =
                                    new List<DependencyTreeNode>();
                            }

                            // Merge and update root node dependency
                            parentRootdependencyNode.AddRange( currentComponent.Dependency.RootComponentNode.Concat( rootComponentList ).GroupBy( component => component.Component.ReleaseID ).Select( compPerReleaseId => compPerReleaseId.FirstOrDefault() ).ToList() );
                        }

                        List<DependencyTreeNode> parentComponentList =
                            currentComponentList.Select( component => component.ParentDependencyComponent )
                                .SelectMany( component => component ).Distinct().ToList();

                        // If this node is part of a dependency graph, merge all the connecting nodes for the final state
                        if ( parentComponentList.Any() )
                        {
                            // Add parent dependency node if empty
                            if ( currentComponent.Dependency.ParentDependencyComponent == null )
                            {
                                currentComponent.Dependency.ParentDependencyComponent =
                                    new List<DependencyTreeNode>();
                            }
                            
                            // Merge and update parent node dependency (if any)
                            parentDependencyNode.AddRange( currentComponent.Dependency
                                .ParentDependencyComponent.Concat( parentComponentList ).GroupBy( component => component.Component.ReleaseID ).Select( compPerReleaseId => compPerReleaseId.FirstOrDefault() ).ToList() );
                        }
                    }
                }
            }

            if ( currentComponent.Dependency == null )
            {
                return null;
            }

            // Runs whenever Dependency exists. When no tree contains the current release ID, the
            // root and parent lists are replaced with empty lists.
            currentComponent.Dependency.RootComponentNode = parentRootdependencyNode.GroupBy( component => component.Component.ReleaseID ).Select( compPerReleaseId => compPerReleaseId.FirstOrDefault() ).ToList();
            currentComponent.Dependency.ParentDependencyComponent = parentDependencyNode.GroupBy( component => component.Component.ReleaseID ).Select( compPerReleaseId => compPerReleaseId.FirstOrDefault() ).ToList();
            if ( currentComponent.Dependency.ChildDependencyComponents != null &&
                 currentComponent.Dependency.ChildDependencyComponents.Count > 0 )
            {
                // HasDependency marks a node with children and IsDependency one with parents. Both
                // are set to true here and never cleared.
                currentComponent.HasDependency = true;
            }

            if ( currentComponent.Dependency.ParentDependencyComponent != null &&
                 currentComponent.Dependency.ParentDependencyComponent.Count > 0 )
            {
                currentComponent.IsDependency = true;
            }

            return null;
        }

        /// <summary>
        /// Creates a tree of dependency information for the component
        /// </summary>
        /// <param name="applicableComponent">Component to build dependency dependecy tree</param>
        /// <returns></returns>
        private bool BuildDependencyTree( ComponentInfo applicableComponent )
        {
            if ( applicableComponent == null )
            {
                throw new ArgumentNullException( "applicableComponent", "Invalid component data found" );
            }

            if ( _componentsToProcess == null )
            {
                throw new NullReferenceException( "Invalid component data found" );
            }

            // The root node is keyed by Identifier, and dependencies are resolved by Identifier
            // equal to PrerequisiteID. Other parts of this class match on release IDs instead.
            var currentComponentRootNode =
                new DependencyTreeNode( applicableComponent, applicableComponent.SoftwareComponent.Identifier );
            List<ComponentDependency> componentDependencies =
                GetComponentDependencies( applicableComponent );

            //Return true if no more dependencies along this node
            if ( componentDependencies == null || componentDependencies.Count <= 0 )
            {
                return true;
            }

            //Track nodes visited to avoid circular dependency
            var visitedPath =
                new List<string> { applicableComponent.SoftwareComponent.Identifier };

            // visitedPath is shared by every dependency branch of this root and only grows. A node
            // with its own dependencies that two sibling branches both reach is therefore seen as
            // a repeat the second time, and the whole tree returns false.
            foreach ( ComponentDependency dependency in componentDependencies )
            {
                // At the top level, prerequisites already installed or marked failed are skipped.
                // The deeper levels in BuildChildDependencyTree do not apply this filter.
                ComponentInfo componentNode =
                    _componentsToProcess.Find( component =>
                        component.SoftwareComponent.Identifier ==
                        dependency.PrerequisiteID && !component.SoftwareComponent.IsInstalled &&
                        !component.SoftwareComponent.IsFailed );

                if ( componentNode == null )
                {
                    continue;
                }

                //mark the node reboot flag based on the dependecy reboot flag status as well
                componentNode.RequiresRebootToContinue = ConvertToBool( dependency.RebootFlag );
                if ( !BuildChildDependencyTree( currentComponentRootNode, currentComponentRootNode,
                        componentNode, visitedPath ) )
                {
                    return false;
                }

                var rootComponentList = new List<DependencyTreeNode> { currentComponentRootNode };
                // The child is attached with the children built by the call above, and with this
                // root as its root list.
                currentComponentRootNode.AddChild( componentNode,
                    componentNode.SoftwareComponent.Identifier,
                    componentNode.Dependency?.ChildDependencyComponents,
                    rootComponentList );
                // Assigned on every iteration to the same root node, so it ends up holding every
                // attached prerequisite.
                applicableComponent.Dependency = currentComponentRootNode;
            }

            return true;
        }

        /// <summary>
        /// Builds node dependecy tree with parents, children and references to the root node.
        /// </summary>
        /// <param name="currentComponentRootNode">Starting node of the tree</param>
        /// <param name="parentComponent">Parent node</param>
        /// <param name="childComponent">Child node</param>
        /// <param name="visitedPath">List of visited nodes to evaluate cicular dependency</param>
        /// <returns>True - if the tree has been built false - if circular dependency detected</returns>
        private bool BuildChildDependencyTree( DependencyTreeNode currentComponentRootNode, DependencyTreeNode parentComponent, ComponentInfo childComponent, List<string> visitedPath )
        {
            if ( currentComponentRootNode == null )
            {
                throw new ArgumentNullException( "currentComponentRootNode", "Component root node is null" );
            }

            if ( parentComponent == null )
            {
                throw new ArgumentNullException( "parentComponent", "Component parent node is null" );
            }

            if ( childComponent == null )
            {
                throw new ArgumentNullException( "childComponent", "Component is null" );
            }

            //If current node is in the visited path, then there is a circular dependency - stop processing
            if ( visitedPath.Contains( childComponent.SoftwareComponent.Identifier ) )
            {
                // The log names the tree's root, not the repeated node.
                _Logger.Error(
                    $"Circular Dependency detected in software component with ID:{currentComponentRootNode.ComponentID}" );
                return false;
            }

            var currentComponentNode =
                new DependencyTreeNode( childComponent, childComponent.SoftwareComponent.Identifier );
            var rootComponentList = new List<DependencyTreeNode> { currentComponentRootNode };

            List<ComponentDependency> componentDependencies =
                GetComponentDependencies( childComponent );
            // A leaf records only the root list and becomes the child's Dependency.
            if ( componentDependencies == null || componentDependencies.Count <= 0 )
            {
                currentComponentNode.RootComponentNode = rootComponentList;
                childComponent.Dependency = currentComponentNode;
                return true;
            }

            //Track current node in the visited path to avoid circular dependency
            visitedPath.Add( childComponent.SoftwareComponent.Identifier );

            //Check dependency
            foreach ( ComponentDependency dependency in componentDependencies )
            {
                //See if this current dependency exists in discovered component map
                var curDependentComponentNode =
                    _componentsToProcess.Find( component =>
                        component.SoftwareComponent.Identifier ==
                        dependency.PrerequisiteID );
                // Unlike the top level, installed or failed prerequisites are not excluded here.
                // Dependencies missing from the pool are skipped.
                if ( curDependentComponentNode == null )
                {
                    continue;
                }

                //mark the node reboot flag based on the dependecy reboot flag status as well
                curDependentComponentNode.RequiresRebootToContinue = ConvertToBool( dependency.RebootFlag );

                //Update the parent as this node is a child of the prior parent
                currentComponentNode.RootComponentNode = rootComponentList;

                //If a dependency already processed, this might be a circular dependency. Don't recurse further
                if ( !BuildChildDependencyTree( currentComponentRootNode, currentComponentNode,
                        curDependentComponentNode, visitedPath ) )
                {
                    return false;
                }

                currentComponentNode.AddChild( curDependentComponentNode,
                    curDependentComponentNode.SoftwareComponent.Identifier,
                    curDependentComponentNode.Dependency?.ChildDependencyComponents,
                    rootComponentList );

                // The child's Dependency is replaced by this node, discarding any node an earlier
                // root built for the same component.
                childComponent.Dependency = currentComponentNode;
            }

            return true;
        }

        private List<ComponentDependency> GetComponentDependencies( ComponentInfo currentComponent )
        {
            if ( currentComponent == null )
            {
                throw new ArgumentNullException( "currentComponent", "Current component is null" );
            }

            var componentDependencies = new List<ComponentDependency>();
            try
            {
                // Dependencies are gathered from every DCH or legacy device of the package. Other
                // device types yield an empty list.
                if ( currentComponent.SoftwareComponent.SupportedDeviceType == SupportedDeviceType.DCH )
                {
                    List<ComponentDCHDevice> softwareDevices =
                        currentComponent?.SoftwareComponent?.SupportedDCHDevices?.Devices;
                    if ( softwareDevices != null && softwareDevices.Any() )
                    {
                        foreach ( ComponentDCHDevice supportedDevice in softwareDevices )
                        {
                            if ( supportedDevice.Dependencies != null && supportedDevice.Dependencies.Count > 0 )
                            {
                                componentDependencies.AddRange( supportedDevice.Dependencies );
                            }
                        }
                    }
                }
                else if ( currentComponent.SoftwareComponent.SupportedDeviceType == SupportedDeviceType.Legacy )
                {
                    List<ComponentDevice> softwareDevices =
                        currentComponent?.SoftwareComponent?.SupportedDevices?.Devices;
                    if ( softwareDevices != null && softwareDevices.Any() )
                    {
                        foreach ( ComponentDevice supportedDevice in softwareDevices )
                        {
                            if ( supportedDevice.Dependencies != null && supportedDevice.Dependencies.Count > 0 )
                            {
                                componentDependencies.AddRange( supportedDevice.Dependencies );
                            }
                        }
                    }
                }
                    
                if (componentDependencies.Any())
                {
                    // Duplicate prerequisite IDs across devices are collapsed here.
                    componentDependencies = GetUniqueDependencyList( componentDependencies );
                }
            }
            catch ( Exception e )
            {
                Trace.WriteLine( e );
                throw;
            }

            return componentDependencies;
        }

        private List<ComponentDependency> GetUniqueDependencyList( List<ComponentDependency> componentDependencies )
        {
            //Remove dependency as components will be in system catalog or catalog prereqs.
            var componentDependency = new List<ComponentDependency>();
            try
            {
                if ( SystemComponentsAndCatalogPrereqs != null )
                {
                    componentDependency = componentDependencies
                        .Where( softwareComponent =>
                            SystemComponentsAndCatalogPrereqs.Any( dependency => dependency.Identifier == softwareComponent.PrerequisiteID ) )
                        .ToList();
                }

                // Keeps the first dependency for each PrerequisiteID in input order. For example,
                // p1 with reboot flag 1, then p1 with 0, then p2 become p1 with 1 and p2.
                componentDependency =
                    ( componentDependencies.GroupBy( component => component.PrerequisiteID ).Select(
                            group =>
                                group.First() ) ).ToList();
            }
            catch
                ( Exception e )
            {
                System.Diagnostics.Trace.WriteLine( e );
                throw;
            }

            return componentDependency;
        }

        /// <summary>
        /// Converts a string based value to bool value
        /// </summary>
        /// <param name="value">Original string value</param>
        /// <returns>Processed boolean value</returns>
        private bool ConvertToBool( string value )
        {
            // Example: "True" and "false" parse ignoring case and surrounding whitespace, and " 1
            // " is true after trimming. "0", "yes", empty and null all give false. The result sets
            // RequiresRebootToContinue, which is overwritten each time the same component is
            // reached through another dependency.
            _ = bool.TryParse( value, out bool result );
            return result || value?.Trim() == "1";
        }

        private void LogSoftwareComponentInfo( int index, SoftwareComponent softwareComponent )
        {
            _Logger.Info( $"[{index}] {softwareComponent.ReleaseID}, {softwareComponent.Name}, {softwareComponent.VendorVersion}" );
        }

        private void LogSoftwareComponentList( IReadOnlyList<SoftwareComponent> softwareComponentList )
        {
            // An empty list logs nothing. Numbering starts at 1.
            if ( softwareComponentList != null && softwareComponentList.Count == 0 )
            {
                return;
            }

            var index = 0;
            foreach ( SoftwareComponent softwareComponent in softwareComponentList )
            {
                LogSoftwareComponentInfo( ++index, softwareComponent );
            }
        }
    }
}
