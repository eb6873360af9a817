/*
 * Converts update-analyzer results (catalog component records) into package info objects, and
 * builds the same kind of objects from updates that plugins report. The catalog path runs as
 * follows: GetPdkUpdates or GetIsvUpdates sets the catalog type on the config and runs the
 * analyzer through GetUpdateComponentInfo. The mapping method then turns each record into a
 * package, and puts installed or failed ones into the config's result store instead of the
 * returned list. The plugin path asks each plugin for a manifest, downloads the files it requests,
 * and turns the plugin's file info into packages. RemovePluginDuplicates then trims those
 * packages. The static test date is the only shared mutable state; the two catalog entry points
 * write it before GetUpdateComponentInfo reads it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Serialize.Linq.Nodes;
using System.Threading;
using System.Collections.Generic;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Logger;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Plugin;
using ComponentInfo = Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects.ComponentInfo;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.ComponentModel;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// A static-only helper; apart from the logger, its one piece of state is the static test date,
    /// which every caller in the process shares.
    /// </summary>
    class Applicability
    {
        static readonly ILog _Logger = LogManager.GetLogger(typeof(Applicability));
        #region Legacy Code

        /// <summary>
        /// Maps the applicability results with the SoftwareComponents in DCU.
        /// This is for LEGACY purposes only and should be avoided to be used as much as possible
        /// </summary>
        public static List<TorritixUpdatePackageInfo> MapToTorritixUpdateComponentInfos(List<ComponentInfo> catalogComponents, Uri baseLocationUri, LegacyDcuConfig config = null)
        {
            // Only components that are neither routed to the up-to-date list nor to the failed
            // list in config.Results end up here.
            var systemUpdates = new List<TorritixUpdatePackageInfo>();
            // Passed by ref into the BitLocker status lookup for each component, so whatever one
            // call writes is what the next call receives.
            bool disableRebooting = false;

            // This is an WMI call, let cache the value instead of calling it for every component  
            var capsuleUpdateStatus = LocalSystem.GetCapsuleUpdateStatus();
            // Queried once before the loop; both status values are copied unchanged into every
            // package built below.
            var bypassPasswordStatus = LocalSystem.GetBypassPasswordStatus();
            _Logger.Info($"CapsuleUpdateWMI: {capsuleUpdateStatus}, BypassPasswordWMI: {bypassPasswordStatus}");

            // Each record is mapped inside its own try, so a bad record is logged as a warning and
            // skipped while the rest still map.
            foreach (var item in catalogComponents)
            {
                try
                {
                    var legacySWComp = item.SoftwareComponent;

                    // Records without a software component are dropped silently, without a
                    // warning.
                    if (legacySWComp is null)
                    {
                        continue;
                    }

                    // A null certification block yields an empty list rather than null.
                    var isvCertification = GetIsvCertifications(legacySWComp.ISVCertifications);
                    // A null dependency tree gives null dependencies, which ApplyFilter treats as
                    // an update with no dependencies.
                    var dependencies = MapToUpdateDependency(item.Dependency);

                    var componentType = ComponentType.Create(
                        new ComponentTypeValue(legacySWComp.ComponentType.Value),
                        legacySWComp.ComponentType.Display.Value);

                    var category = Category.Create(
                        new CategoryValue(legacySWComp.Category.Value),
                        legacySWComp.Category.Display.Value);

                    // True only when the record's system applicability is exactly Inventory.
                    var isInventoryCheckComponent = MapToIsInventoryComponent(item.SystemApplicability);

                    // The manifest path is resolved relative to the base URI by the standard Uri
                    // rules, so a base without a trailing slash has its last segment replaced.
                    var packageUri = new Uri(baseLocationUri, legacySWComp.ManifestPath);
                    string packagePath = legacySWComp.ManifestPath;
                    long sizeOfExecutable = legacySWComp.Size;
                    // MapAlgorithm throws InvalidEnumArgumentException when there is neither a
                    // parseable hash entry nor an MD5 value; the catch below then drops this
                    // component.
                    string hashValue = MapHash(legacySWComp);
                    HashAlgorithm hashAlgorithm = MapAlgorithm(legacySWComp);


                    // If the software component represents a firmware payload capsule and we have a payload with a capsule, we need to create the entry using the capsule payload info vs the SoftwareComponent Payload.
                    if (CapsuleFirmwareUpdate.IsCapsuleFirmwareUpdate(legacySWComp, capsuleUpdateStatus))
                    {
                        // For a capsule update, the first payload overrides the URI, path, size,
                        // hash and algorithm taken from the component.
                        var payload = legacySWComp.Payloads.FirstOrDefault();
                        packageUri = new Uri(baseLocationUri, payload.Path);
                        packagePath = payload.Path;
                        sizeOfExecutable = payload.Size;
                        hashValue = MapHash(payload);
                        hashAlgorithm = MapAlgorithm(payload);
                        _Logger.Info($"Modified TorritixUpdatePackageInfo object of SWB: {legacySWComp.ReleaseID} with capsule payload values");
                    }

                    // new Guid throws on an identifier that is not a GUID, and ParseEnum throws on
                    // an unknown criticality name; both end in the catch below, so the component
                    // is skipped.
                    var update = new TorritixUpdatePackageInfo(
                        packageGuid: new Guid(legacySWComp.Identifier),
                        releaseId: legacySWComp.ReleaseID,
                        name: legacySWComp.Name.Display,
                        vendorVersion: legacySWComp.VendorVersion,
                        torritixVersion: legacySWComp.TorritixVersion,
                        releaseDate: legacySWComp.ReleaseDate,
                        criticality: ParseEnum<Criticality>(legacySWComp.Criticality.Value),
                        componentType: componentType,
                        category: category,
                        isInventoryComponent: isInventoryCheckComponent,
                        isIsvLocked: item.IsIsvLocked,
                        packageUri: packageUri,
                        packagePath: packagePath,
                        sizeOfExecutable: sizeOfExecutable,
                        hashValue: hashValue,
                        algorithmType: hashAlgorithm,
                        description: legacySWComp.Description.Display,
                        dependencies: dependencies,
                        hasDependency: item.HasDependency,
                        isDependency: item.IsDependency,
                        isDockUpdate: item.IsDockUpdate,
                        requiresReboot: item.RequiresRebootToContinue,
                        supportUrl: Uri.TryCreate(item.SoftwareComponent?.ImportantInfo?.Url, UriKind.Absolute, out var supportLink) ? supportLink : null,
                        matchedIcComponentId: legacySWComp.MatchedIcComponentId,
                        inventoryVersion: legacySWComp.InventoryVersion,
                        sharedModules: legacySWComp?.SharedModules?.SharedModuleList.Select(module => module.ModuleID.ToString()).ToList(),
                        isvCertification: isvCertification,
                        requiresPowerAdapter: Updates.RequiresPowerAdapterFromComponentType(componentType),
                        hasBiosPassword: Updates.GetBiosPasswordSetStatusFromComponentType(componentType),
                        diagnostics: false,
                        bitLockerStatus: Updates.GetBitLockerFeatureStatusFromComponentTye(componentType, ref disableRebooting),
                        capsuleUpdate: capsuleUpdateStatus, 
                        bypassPassword: bypassPasswordStatus 
                    );

                    // Routing needs a config and an inventory version. Installed components go to
                    // the up-to-date results, failed ones to the failed results, and everything
                    // else is returned. With a null config, each record that maps without an
                    // exception is returned.
                    if (config is not null && legacySWComp.InventoryVersion is not null && legacySWComp.IsInstalled == true)
                    {
                        config.Results.AddUpToDateTorritixUpdatePackageInfo(update);
                    }
                    else if (config is not null && legacySWComp.InventoryVersion is not null && legacySWComp.IsFailed == true)
                    {
                        config.Results.AddFailedTorritixUpdatePackageInfo(update);
                    }
                    else
                    {
                        systemUpdates.Add(update);
                    }
                }
                catch(Exception ex)
                {
                    // Only the record's name is put into the message; the exception is passed
                    // along to the logger.
                    _Logger.Warn($"Unable to map {nameof(ComponentInfo)} '{item.Name}' to {nameof(TorritixUpdatePackageInfo)}", ex);
                }
            }

            // Reset BIOS password status
            Updates.ResetBiosPasswordStatusValues();

            return systemUpdates;
        }

        /// <summary>
        /// This method is not refactored yet and can only work with legacy based calls 
        /// </summary>
        public static List<IsvDevice> MapToIsvReportDevice(List<ComponentInfo> catalogComponents, Uri baseLocationUri, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            // Returned empty when no inventory is available.
            var isvDevices = new List<IsvDevice>();

            // Add synch able point if the job has been cancelled
            Updates.AbortIfCanceled(appName, cancellationToken);

            #pragma warning disable CS0618 // Type or member is obsolete
            var inventory = InventoryDomain.GetInventory(appName, cancellationToken);
            #pragma warning restore CS0618 // Type or member is obsolete

            if (inventory == null)
            {
                return isvDevices;
            }

            // For each inventory device, every catalog component is tested; a device can collect
            // several applicable updates.
            foreach (var inventoryDevice in inventory.DeviceList)
            {
                var applicableTorritixUpdates = new List<TorritixUpdatePackageInfo>();
                // When several components match, this ends up holding the id from the last match
                // in catalog order.
                uint deviceComponentId = 0;

                foreach (var catalogComponent in catalogComponents)
                {
                    // Zero is the "no match" value returned by GetIsvDeviceComponentId.
                    uint componentId = GetIsvDeviceComponentId(inventoryDevice, catalogComponent);
                    if (componentId != 0)
                    {
                        deviceComponentId = componentId;
                        // The id is never zero here, so this always writes its decimal string. It
                        // writes onto the caller's catalog component, so a later matching device
                        // overwrites it.
                        catalogComponent.SoftwareComponent.MatchedIcComponentId = deviceComponentId == 0 ? string.Empty : deviceComponentId.ToString();
                        // Mapping happens without a config, so installed or failed routing never
                        // applies to report entries.
                        var update = ConvertToTorritixUpdatePackageInfo(baseLocationUri, catalogComponent);
                        applicableTorritixUpdates.Add(update);
                    }
                }

                // Both conditions become true together, so a device is reported only when at least
                // one catalog component matched it.
                if (deviceComponentId != 0 || applicableTorritixUpdates.Any())
                {
                    // The driver version comes from the device's first application entry, or is
                    // empty when there is none.
                    var invApp = inventoryDevice.Application.FirstOrDefault();
                    var isvDriver = new IsvDriver(inventoryDevice.Description, invApp == null ? string.Empty : invApp.Version);
                    var isvDevice = new IsvDevice(deviceComponentId, inventoryDevice.Description, isvDriver, applicableTorritixUpdates.ToArray());
                    isvDevices.Add(isvDevice);
                }
            }

            return isvDevices;
        }

        /// <summary>
        /// Stores the test date in the static field (the default value means "no test date"). It
        /// picks CustomPdk when ApplicabilityConfig reports a custom catalog and Pdk otherwise,
        /// then runs the analyzer with that config.
        /// </summary>
        public static List<ComponentInfo> GetPdkUpdates(LegacyDcuConfig config, string ApplicationName = null, DateTime testDate = default(DateTime))
        {
            // This is purely to enable testing when called from UpdateApplicability.exe  
            _testDate = testDate;

            // Set CatalogType as PDK or CUSTOM_PDK
            config.CatalogType = ApplicabilityConfig.IsCustomPdkCatalog(LegacyDCU.Common.ClientCatalogType.Pdk) ? LegacyDCU.Common.ClientCatalogType.CustomPdk : LegacyDCU.Common.ClientCatalogType.Pdk;

            return GetUpdateComponentInfo(config, ApplicationName);
        }

        /// <summary>
        /// Same flow as GetPdkUpdates but with the catalog type fixed to Isv; it also overwrites
        /// the shared test date.
        /// </summary>
        public static List<ComponentInfo> GetIsvUpdates(LegacyDcuConfig config, string ApplicationName = null, DateTime testDate = default(DateTime))
        {
            // This is purely to enable testing when called from UpdateApplicability.exe  
            _testDate = testDate;

            config.CatalogType = LegacyDCU.Common.ClientCatalogType.Isv;

            return GetUpdateComponentInfo(config, ApplicationName);
        }

        /// <summary>
        /// Collects updates from the global plugins and, when a local manager is given, from the
        /// local plugins after them. The out dictionary maps each plugin id to the file info that
        /// RemovePluginDuplicates checks packages against.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> GetPluginUpdates(PluginManager globalPluginManager, PluginManager localPluginManager,
            string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, out Dictionary<Guid, ComponentRequestInfo> pluginRequestInfo)
        {
            if (globalPluginManager == null) throw new ArgumentNullException("global plugin manager is null.");

            // Assigned before any early return, so callers always receive a dictionary, empty when
            // no plugin reports anything.
            pluginRequestInfo = new Dictionary<Guid, ComponentRequestInfo>();
            List<TorritixUpdatePackageInfo> systemUpdates = new List<TorritixUpdatePackageInfo>();

            // Add synch able point if the job has been cancelled
            Updates.AbortIfCanceled(appName, cancellationToken);

            //Iterate through all the plugins

            IEnumerable<PluginHood> pluginHoodList = ((localPluginManager == null) ? globalPluginManager.PluginHoodList : (globalPluginManager.PluginHoodList.Concat(localPluginManager.PluginHoodList)));
            // With no plugins, the empty list is returned and the dictionary stays empty.
            if (pluginHoodList == null || !pluginHoodList.Any())
            {
                _Logger.Info("No plugins found to process.");
                return systemUpdates;
            }

            foreach (PluginHood hostedPlugin in pluginHoodList)
            {
                // Add synch able point if the job has been cancelled
                Updates.AbortIfCanceled(appName, cancellationToken);
                // The cancellation check just above sits outside this try, so anything it throws
                // leaves the whole method instead of being logged per plugin.
                try
                {
                    _Logger.Info("Getting Manifest Info from " + hostedPlugin.Plugin.DisplayName);
                    MarshalProgress<RequestProgressInfo> progress = new MarshalProgress<RequestProgressInfo>();
                    // Blocks on the async call; a fault surfaces here as an exception and is
                    // caught by the per-plugin handler below.
                    RequestInfo requestInfo = hostedPlugin.Plugin.GetManifestInfoAsync(progress, cancellationToken).Result;

                    if (requestInfo is not null)
                    {
                        #region Manifest Logic

                        string pluginDownloadPath;

                        // Determine if the service portion of the application handles the downloads or
                        // if the UI portion will be doing the download so the service knows about it
                        bool useServiceDownloadPath;
                        // Returns the download folder and reports whether the service side
                        // performs the downloads.
                        pluginDownloadPath = Settings.General.ServiceUniquePluginDownloadPath(out useServiceDownloadPath);
                        if (useServiceDownloadPath)
                        {
                            // When the service downloads, the folder tree must be secured first;
                            // if that fails, this plugin is skipped entirely.
                            bool isSecured = SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(pluginDownloadPath), true, true, _Logger);
                            SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, pluginDownloadPath);
                            if (!isSecured)
                            {
                                _Logger.Error("The plugin download directory could not be secured, so the download was canceled");
                                continue;
                            }
                        }
                        else 
                        {
                            // Create plugin directory if required
                            if (!Directory.Exists(pluginDownloadPath))
                            {
                                // When the service does not download, the folder is only created
                                // if it is missing.
                                Directory.CreateDirectory(pluginDownloadPath);
                            }
                        }

                        List<ResponseItemInfo> responseItemList = new List<ResponseItemInfo>();

                        foreach (RequestItemInfo requestItem in requestInfo.RequestItemList)
                        {
                            try
                            {
                                // Stays Failed unless the item validates, its file path passes the
                                // check against the download folder, and the download succeeds.
                                ResponseState downloadStatus = ResponseState.Failed;

                                if (RequestItemInfoEx.IsValid(requestItem, hostedPlugin.PluginContext) &&
                                    Updates.CheckPathIsCanonicalized(pluginDownloadPath, requestItem.FilePathName))
                                {
                                    if (RemoteFile.Download(appName, requestItem.RequestUri, requestItem.FilePathName, proxyInfo, cancellationToken))
                                    {
                                        downloadStatus = ResponseState.Downloaded;
                                    }
                                };

                                // A response is built for each request item that gets this far,
                                // including failed ones, so the plugin sees a status for them.
                                var responseItem = RequestItemInfoEx.ToResponseItemInfoWithValidation(requestItem,
                                    hostedPlugin.PluginContext,
                                     downloadStatus);

                                responseItemList.Add(responseItem);
                                _Logger.Info("Added manifest item " + responseItem.FilePathName);

                                // Tells the plugin context about each item as soon as its response
                                // exists.
                                hostedPlugin.PluginContext.OnStateChanged(new StateChangedEventArgs(HostStage.RequestGetManifestInfo, responseItem));
                            }
                            catch (RemoteDownloadException)
                            {
                                // Rethrown out of the item loop; the outer catch logs it and moves
                                // on to the next plugin, so the rest of this plugin's items are
                                // not attempted.
                                throw;
                               
                            }
                            catch (Exception ex)
                            {
                                // Any other per-item error logs only the stack trace, and that
                                // item gets no response entry.
                                _Logger.Error(ex.StackTrace);
                            }
                        }
                        // A fresh progress object is used for the second plugin call.
                        progress = new MarshalProgress<RequestProgressInfo>();
                        _Logger.Info("Retrieving files for plugin updates.");
                        var updateInfolist = hostedPlugin.Plugin.GetFileInfoAsync(new ResponseInfo(responseItemList.AsReadOnly()), progress, cancellationToken).Result;
                        // Null when the plugin returned no file info, in which case the plugin
                        // contributes no packages and no dictionary entry.
                        var pluginComponentRequestItem = updateInfolist?.ToComponentRequestInfo();
                        if (pluginComponentRequestItem == null)
                        {
                            _Logger.Warn($"Plugin '{hostedPlugin.Plugin.DisplayName}' did not return any file Information, skipping further processing");
                            continue;
                        }
                        // After the loop this holds the vendor version of the last group iterated,
                        // which may be null when that group has no version.
                        string currentHighestVendorVersion = string.Empty;
                        foreach (ComponentRequestGroupInfo item in pluginComponentRequestItem.RequestGroupList)
                        {
                            // Plugin packages are built with empty or null path, URI, hash and
                            // dependency values. The plugin's unique id is passed last, and
                            // RemovePluginDuplicates reads that id back.
                            string packagePath = string.Empty;
                            // Uses the plugin's release id, or a generated one when it is blank.
                            string releaseId = GetReleaseId(item);

                            systemUpdates.Add(new TorritixUpdatePackageInfo(
                             item.UniqueID,
                             releaseId,
                             item.Name,
                             item.VendorVersion?.ToString() ?? string.Empty,
                             packagePath,
                             item.ReleaseDate.ToShortDateString(),
                             item.Criticality,
                             item.ComponentType,
                             item.Category,
                             true,
                             false,
                             null,
                             string.Empty,
                             item.FileSize,
                             string.Empty,
                             default(HashAlgorithm),
                             item.Description,
                             null,
                             false,
                             false,
                             false,
                             false,
                             item.ImportantInfoUrl,
                             null,
                             null,
                             null,
                             null,
                             hostedPlugin.Plugin.UniqueID
                             ));

                            _Logger.Debug($"Added plugin update to the result with ReleaseID: {releaseId}, " +
                                $"PluginID:{hostedPlugin.Plugin.UniqueID}, " +
                                $"Name: {item?.Name ?? String.Empty}, " +
                                $"Version:{item.VendorVersion?.ToString() ?? String.Empty}, " +
                                $" UniqueID: {item.UniqueID}, \r\n" +
                                $"                                            Size:{item.FileSize}, ReleaseDate:{item.ReleaseDate} " +
                                $", Category: {item.Category.Name ?? String.Empty}" +
                                $", ComponentType: {item.ComponentType.Name ?? String.Empty}, Criticality:{item.Criticality}");
                            currentHighestVendorVersion = item.VendorVersion?.ToString();
                        }

                        // For a plugin id already stored, the new info replaces the old only when
                        // the last group's version compares greater than a stored group's version.
                        // For example, stored 1.2 against new 1.3 replaces it, and stored 1.3
                        // against new 1.2 keeps the old one.
                        if (pluginRequestInfo.ContainsKey(hostedPlugin.Plugin.UniqueID))
                        {
                            foreach (ComponentRequestGroupInfo item in pluginRequestInfo[hostedPlugin.Plugin.UniqueID].RequestGroupList)
                            {
                                if (!string.IsNullOrEmpty(currentHighestVendorVersion))
                                {
                                    if (LegacyDCU.Common.Versioning.VersionCompare(currentHighestVendorVersion, item.VendorVersion?.ToString() ?? string.Empty) == LegacyDCU.Common.VersionCompareResult.VersionGreater)
                                    {
                                        pluginRequestInfo[hostedPlugin.Plugin.UniqueID] = pluginComponentRequestItem;
                                    }
                                }
                            }
                        }
                        else
                            pluginRequestInfo[hostedPlugin.Plugin.UniqueID] = pluginComponentRequestItem;
                        #endregion

                    }
                    else
                    {
                        // A null manifest skips the plugin and adds nothing to the dictionary.
                        _Logger.Warn("Unable to get Manifest Info from " + hostedPlugin.Plugin.DisplayName);
                    }
                }
                catch (Exception ex)
                {
                    // Logs the plugin name and the stack trace, then continues with the next
                    // plugin.
                    _Logger.Error("Error processing '" + hostedPlugin.Plugin?.DisplayName + "'");
                    _Logger.Error(ex.StackTrace);
                }
            }

            // The list is narrowed against the collected dictionary before it is returned.
            systemUpdates = RemovePluginDuplicates(systemUpdates, pluginRequestInfo);

            return systemUpdates;
        }
        /// <summary>
        /// A plugin-supplied release id wins unless it is null, empty or whitespace.
        /// </summary>
        private static string GetReleaseId(ComponentRequestGroupInfo item)
        {
            if (!string.IsNullOrWhiteSpace(item.ReleaseId))
                return item.ReleaseId;

            return GenerateMockReleaseId(item);
        }

        /// <summary>
        /// Builds a deterministic id from the description and version. With a blank description and
        /// no version, the hashed text is "Update Item0.0". Groups with the same description and
        /// version therefore get the same id.
        /// </summary>
        private static string GenerateMockReleaseId(ComponentRequestGroupInfo item)
        {
            _Logger.Debug($"No update identifier specified.");

            // Create string based on the description and version
            string description = item.Description;
            if (string.IsNullOrWhiteSpace(description))
                description = @"Update Item";

            string version = item.VendorVersion?.ToString();
            if (string.IsNullOrWhiteSpace(version))
                version = "0.0";

            _Logger.Debug($"Generating temporary identifier for {description} {version}");

            // The hash provider is disposed when the method returns.
            using var sha1 = new SHA1CryptoServiceProvider();

            // SHA-1 over the UTF-8 bytes, hex encoded and upper-cased.
            var temporaryReleaseId = ConvertEx.HexStringEncode(sha1.ComputeHash(Encoding.UTF8.GetBytes($"{description}{version}"))).ToUpperInvariant();
            _Logger.Debug($"Created temporary identifier: {temporaryReleaseId}");

            return temporaryReleaseId;
        }

        /// <summary>
        /// Runs the analyzer in hidden-list mode with empty PDK and ISV catalog paths. The result
        /// is then mapped with the config, so installed or failed hidden updates go to the result
        /// store instead of the returned list.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> GetHiddenUpdates(LegacyDcuConfig config)
        {
            var updatesAnalyzer = new LegacyDCU.UpdatesAnalyzer.UpdatesAnalyzer(
                                        config.InventoryFilePath,
                                        string.Empty,
                                        string.Empty,
                                        config.PrecedenceCatalogFilePath,
                                        LegacyDCU.Common.PrecedenceFlags.Hiddenlist,
                                        LegacyDCU.Common.ClientCatalogType.Pdk,
                                        config.Results);

            return MapToTorritixUpdateComponentInfos(updatesAnalyzer.GetHiddenApplicableUpdates(), config.BaseLocationUri, config);
        }

        /// <summary>
        /// Applies a serialized filter only to updates without dependencies; updates with
        /// dependencies are always kept. Union drops repeats and puts the filtered items first.
        /// Example: A (no deps, passes), B (deps), C (no deps, fails) gives [A, B].
        /// </summary>
        public static List<TorritixUpdatePackageInfo> ApplyFilter(List<TorritixUpdatePackageInfo> systemUpdates, ExpressionNode filterRequest)
        {
            if (systemUpdates is null)
            {
                throw new ArgumentNullException(nameof(systemUpdates), $"Cannot {nameof(ApplyFilter)} to null {nameof(systemUpdates)} list");
            }

            if (filterRequest is null)
            {
                // With no filter, the same list instance comes back unchanged.
                return systemUpdates;
            }

            // Do not pass updates with dependency through the filter so that we do not end up causing deficient updates
            List<TorritixUpdatePackageInfo> updatesWithNoDependencies = systemUpdates.Where(update => update.Dependencies is null).ToList();

            // Rebuilds the expression from its serialized node form and compiles it once for all
            // updates.
            var filterExpression = filterRequest.ToExpression<Predicate<SoftwareComponentFilter>>();
            var request = filterExpression.Compile();
            var updatesWithNoDependenciesFilteredFromRequest = updatesWithNoDependencies.Where(update => request(new SoftwareComponentFilter(update)));

            var updatesWithDependencies = systemUpdates.Where(update => update.Dependencies != null);

            return updatesWithNoDependenciesFilteredFromRequest.Union(updatesWithDependencies).ToList();
        }

        /// <summary>
        /// Removes every update whose filter view reports IsIsvLocked. Except returns distinct
        /// items, so repeated entries collapse when any lock is removed; with no locks, the
        /// original list instance is returned as is.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> RemoveIsvLocks(List<TorritixUpdatePackageInfo> systemUpdates)
        {
            Expression<Predicate<SoftwareComponentFilter>> isvLockedFilter = component => component.IsIsvLocked;
            var request = isvLockedFilter.Compile();
            // The query is deferred, so Count and Except each evaluate the predicate again.
            var isvLocks = systemUpdates.Where(update => request(new SoftwareComponentFilter(update)));

            if (isvLocks != null && isvLocks.Count() > 0)
            {
                return systemUpdates.Except(isvLocks).ToList();
            }

            return systemUpdates;
        }

        /// <summary>
        /// Passes the whole config to the analyzer. It uses the dated overload only when a test
        /// date was stored by GetPdkUpdates or GetIsvUpdates.
        /// </summary>
        private static List<ComponentInfo> GetUpdateComponentInfo(LegacyDcuConfig config, string ApplicationName)
        {
            var updatesAnalyzer = new LegacyDCU.UpdatesAnalyzer.UpdatesAnalyzer(
                                        config.InventoryFilePath,
                                        config.PdkCatalogFilePath,
                                        config.IsvCatalogFilePath,
                                        config.PrecedenceCatalogFilePath,
                                        config.PrecedenceFlags,
                                        config.CatalogType,
                                        config.Results,
                                        config.IgnoredComponentIds,
                                        config.SingleUpdateId,
                                        config.InstallDelayInDays,
                                        config.IsCustomListsIgnored,
                                        config.SelectedCatalog);

            return (_testDate != default(DateTime))
                    ? updatesAnalyzer.DetermineUpdates(ApplicationName, _testDate)
                    : updatesAnalyzer.DetermineUpdates(ApplicationName);
        }

        /// <summary>
        /// Calculates the ComponentID of a Catalog SoftwareComponent by the device ID, used for ISV report creation.
        /// </summary>
        /// <param name="inventoryDevice">The inventory device with the ComponentID to get.</param>
        /// <param name="catalogComponent">The Catalog component with supported devices this might apply to.</param>
        /// <returns>SoftwareComponent ComponentID if found, otherwise 0.</returns>
        private static uint GetIsvDeviceComponentId(InventoryDevice inventoryDevice, ComponentInfo catalogComponent)
        {
            // A component device matches on the exact decimal string of its id, so 12345 matches
            // "12345" but not "012345". A PCI device matches through the catalog's PCI entries.
            var supportedDevices = catalogComponent.SoftwareComponent.SupportedDevices.Devices;

            if (inventoryDevice is InventoryComponentDevice inventoryComponentDevice
                && supportedDevices.Select(device => device.ComponentID).Contains(inventoryComponentDevice.ComponentId.ToString()))
            {
                return inventoryComponentDevice.ComponentId;
            }

            if (inventoryDevice is InventoryPciDevice inventoryPciDevice
                && GetPciDeviceFromCatalog(catalogComponent, inventoryPciDevice) is ComponentDevice catalogPciDevice)
            {
                // The catalog's ComponentID string must parse as an unsigned integer, or
                // uint.Parse throws to the caller.
                return uint.Parse(catalogPciDevice.ComponentID);
            }

            return 0U;
        }

        /// <summary>
        /// Gets the ComponentDevice from the catalog component supported devices which matches the inventory PCI device info.
        /// </summary>
        /// <param name="catalogComponent">The Catalog component with supported devices this might apply to.</param>
        /// <param name="inventoryPciInfo">The inventory PCI device ID info to match against.</param>
        private static ComponentDevice GetPciDeviceFromCatalog(ComponentInfo catalogComponent, InventoryPciDevice inventoryPciInfo)
        {
            // Returns the first supported device with a matching PCI entry. Device and vendor IDs
            // must be non-blank and equal ignoring case. A blank or "*" sub-ID in the catalog
            // matches any inventory sub-ID.
            foreach (var componentDevice in catalogComponent.SoftwareComponent.SupportedDevices.Devices)
            {
                foreach (var pci in componentDevice.PCI)
                {
                    if (!string.IsNullOrWhiteSpace(inventoryPciInfo.DeviceId) && string.Equals(inventoryPciInfo.DeviceId, pci.DeviceID, StringComparison.CurrentCultureIgnoreCase)
                        && !string.IsNullOrWhiteSpace(inventoryPciInfo.VendorId) && string.Equals(inventoryPciInfo.VendorId, pci.VendorID, StringComparison.CurrentCultureIgnoreCase)
                        && (string.IsNullOrWhiteSpace(pci.SubDeviceID) || pci.SubDeviceID == @"*" || string.Equals(inventoryPciInfo.SubDeviceId, pci.SubDeviceID, StringComparison.CurrentCultureIgnoreCase))
                        && (string.IsNullOrWhiteSpace(pci.SubVendorID) || pci.SubVendorID == @"*" || string.Equals(inventoryPciInfo.SubVendorId, pci.SubVendorID, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        return componentDevice;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A null certification block maps to an empty list.
        /// </summary>
        private static List<ISVCertification> GetIsvCertifications(ComponentISVCertifications componentIsvCertifications)
        {
            if (componentIsvCertifications is not null)
            {
                return MapToIsvCertification(componentIsvCertifications.ISVCertificationList);
            }
            return new List<ISVCertification>();
        }

        /// <summary>
        /// Wraps one component into the batch mapper without a config; when mapping fails and is
        /// logged, the result is null.
        /// </summary>
        private static TorritixUpdatePackageInfo ConvertToTorritixUpdatePackageInfo(Uri baseLocationUri, ComponentInfo catalogComponent)
        {
            return MapToTorritixUpdateComponentInfos(new List<ComponentInfo>(new[] { catalogComponent }), baseLocationUri).FirstOrDefault();
        }



        private static List<ISVCertification> MapToIsvCertification(List<Certification> legacyCertifications)
        {
            // Pairs each certification with its display name, then maps its product list. Parse
            // failures in the products propagate to the mapping loop's catch.
            return legacyCertifications.Select(cert => new
            {
                cert,
                name = cert.ISVInfo.Name.Display.Value
            })
            .Select(b => new
            {
                b,
                products = MapToIsvProduct(b.cert.ISVInfo.ISVProductList)
            })
            .Select(b => new ISVCertification(
                    b.b.name,
                    b.products
                )
            ).ToList();
        }

        /// <summary>
        /// Returns null when there is no tree. Otherwise the child, parent and root ComponentID
        /// strings are parsed into Guids, and a non-GUID id throws FormatException.
        /// </summary>
        private static UpdateDependency MapToUpdateDependency(DependencyTreeNode legacyDependencies)
        {
            if (legacyDependencies == null)
            {
                return null;
            }
            var rootDependencies = legacyDependencies.RootComponentNode.Select(root => Guid.Parse(root.ComponentID)).ToList();
            var parentDependencies = legacyDependencies.ParentDependencyComponent.Select(parent => Guid.Parse(parent.ComponentID)).ToList();
            return new UpdateDependency(legacyDependencies.ChildDependencyComponents.Select(child => Guid.Parse(child.ComponentID)).ToList(), parentDependencies, rootDependencies);
        }

        private static List<ISVProduct> MapToIsvProduct(List<Torritix.Obviria.Update.XmlModels.ISVProduct> legacyIsvProduct)
        {
            // ProductID must parse as an unsigned integer and AllVersions as a boolean ("true" or
            // "false", any case), or parsing throws.
            return legacyIsvProduct.Select(product => new ISVProduct(
                    uint.Parse(product.ProductID),
                    product.Display.Value,
                    bool.Parse(product.AllVersions),
                    product.Version
                )
            ).ToList();
        }

        /// <summary>
        /// Sorting algorithm names in descending order puts "SHA256" before "MD5", since S sorts
        /// after M. When there are no hash entries, it falls back to the component's MD5 value,
        /// which may be null.
        /// </summary>
        static string MapHash(SoftwareComponent softwareComponent)
        {
            // Prefer SHA256 over MD5 (and longer algorithms over shorter)
            ComponentHash componentHash = softwareComponent?.Cryptography?.Hashes?
                .OrderByDescending(item => item.Algorithm)
                .FirstOrDefault();

            if (componentHash is not null)
            {
                return componentHash.Hash;
            }

            return softwareComponent?.Md5HashValue;
        }

        /// <summary>
        /// Same ordering as the component overload, but with no MD5 fallback: a payload without
        /// hash entries yields null.
        /// </summary>
        static string MapHash(Payload payload)
        {
            // Prefer SHA256 over MD5 (and longer algorithms over shorter)
            ComponentHash componentHash = payload?.Cryptography?.Hashes?
                .OrderByDescending(item => item.Algorithm)
                .FirstOrDefault();

            if (componentHash is not null)
            {
                return componentHash.Hash;
            }
      
            return null;
        }

        /// <summary>
        /// Uses the same ordering as MapHash, so when the top name parses, the algorithm and hash
        /// come from the same entry.
        /// </summary>
        static HashAlgorithm MapAlgorithm(SoftwareComponent softwareComponent)
        {
            // Prefer SHA256 over MD5 (and longer algorithms over shorter)
            ComponentHash componentHash = softwareComponent?.Cryptography?.Hashes?
                .OrderByDescending(item => item.Algorithm)
                .FirstOrDefault();

            if (componentHash is not null && Enum.TryParse<HashAlgorithm>(componentHash.Algorithm, ignoreCase: true, out HashAlgorithm hashAlgorithm))
            {
                return hashAlgorithm;
            }

            if (!string.IsNullOrWhiteSpace(softwareComponent?.Md5HashValue))
            {
                return HashAlgorithm.MD5;
            }

            // Reached when no entry parses and there is no MD5 value; the mapping loop catches
            // this and skips the component.
            throw new InvalidEnumArgumentException();
        }

        static HashAlgorithm MapAlgorithm(Payload payload)
        {
            // Prefer SHA256 over MD5 (and longer algorithms over shorter)
            ComponentHash componentHash = payload?.Cryptography?.Hashes?
                .OrderByDescending(item => item.Algorithm)
                .FirstOrDefault();

            if (componentHash is not null && Enum.TryParse<HashAlgorithm>(componentHash.Algorithm, ignoreCase: true, out HashAlgorithm hashAlgorithm))
            {
                return hashAlgorithm;
            }

            // A payload has no MD5 fallback, so an unparseable or missing entry always throws
            // here.
            throw new InvalidEnumArgumentException();
        }

        static bool MapToIsInventoryComponent(SystemApplicabilityType catalogComponentSystemApplicability)
        {
            return catalogComponentSystemApplicability == SystemApplicabilityType.Inventory;
        }

        static T ParseEnum<T>(string value)
        {
            // Enum.Parse matches names case-sensitively and throws ArgumentException for an
            // unknown name.
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// The default value means "no test date". It is static, so a value set by one call stays
        /// in effect for later analyzer runs until overwritten.
        /// </summary>
        static DateTime _testDate = default(DateTime);

        #endregion

        #region Util 

        /// <summary>
        /// Keeps only packages whose plugin and identifier resolve in the dictionary, unless test
        /// mode is on. It then collapses packages sharing an identifier, keeping the higher vendor
        /// version in the slot of the first one seen. Example: [X 1.0, Y 2.0, X 1.5] gives [X 1.5,
        /// Y 2.0].
        /// </summary>
        public static List<TorritixUpdatePackageInfo> RemovePluginDuplicates(List<TorritixUpdatePackageInfo> pluginList, Dictionary<Guid, ComponentRequestInfo> pluginDictionary)
        {
            // It seems that while reading a manifest, the items can not be uniquely identified. 
            // This may not be true if there are duplicates so we need to filter appropriately to only return the duplicate with the highest version.

            // Get updates who can be resolved at the moment
            List<TorritixUpdatePackageInfo> pluginListToReturn = new();

            // Do not filter out on update not found (avoid empty list) on testmode, and instead add them all
            if((bool)MiscSettings.Test.TestMode)
            {
                // Test mode keeps every package, including ones the dictionary cannot resolve.
                pluginListToReturn = pluginList;
            }
            else
            {
                // Apply filter to only include updates we know can be found in the local list of released updates... 
                foreach (TorritixUpdatePackageInfo torritixPackageUpdateInfo in pluginList)
                {
                    if (pluginDictionary.TryGetValue((Guid)torritixPackageUpdateInfo.PluginId, out ComponentRequestInfo componentRequestInfo))
                    {
                        try
                        {
                            // Only whether GetGroup throws matters; any exception is swallowed and
                            // the package is left out.
                            var result = componentRequestInfo.GetGroup(torritixPackageUpdateInfo.Identifier);
                            pluginListToReturn.Add(torritixPackageUpdateInfo);
                        }
                        catch { }
                    }

                }
            }

            List<TorritixUpdatePackageInfo> finalPluginList = new();

            // With zero or one package there is nothing to collapse.
            if (pluginListToReturn.Count <= 1)
            {
                return pluginListToReturn;
            }
            else if (pluginListToReturn.Count > 1)
            {
                foreach (var currentItem in pluginListToReturn)
                {
                    if (finalPluginList.Count == 0)
                        finalPluginList.Add(currentItem);

                    else
                    {
                        var duplicateFound = false;
                        // A linear scan; the kept list never holds two entries with the same
                        // identifier, so at most one can match.
                        for (var i = 0; i < finalPluginList.Count; i++)
                        {
                            if (!Equals(finalPluginList[i].Identifier, currentItem.Identifier))
                                continue;
                            duplicateFound = true;
                            // Compares the incoming package's version against the one already
                            // kept.
                            LegacyDCU.Common.VersionCompareResult compareVendorVersion = LegacyDCU.Common.Versioning.VersionCompare(currentItem.VendorVersion, finalPluginList[i].VendorVersion);

                            // Equal or matching versions keep the first package seen; only a
                            // strictly greater version replaces it.
                            if (compareVendorVersion != LegacyDCU.Common.VersionCompareResult.VersionEqual && compareVendorVersion != LegacyDCU.Common.VersionCompareResult.VersionMatch)
                            {
                                if (compareVendorVersion == LegacyDCU.Common.VersionCompareResult.VersionGreater)
                                {
                                    _Logger.Debug($"Removing plugin update to the result with ReleaseID: {finalPluginList[i].ReleaseId ?? string.Empty}, " +
                                        $"PluginID:{finalPluginList[i].PluginId}, " +
                                        $"Name: {finalPluginList[i]?.Name ?? String.Empty}, " +
                                        $"Version:{finalPluginList[i]?.VendorVersion?.ToString() ?? String.Empty}, " +
                                        $" UniqueID: {finalPluginList[i].Identifier}, \r\n" +
                                        $"                                            Size:{finalPluginList[i].FileSize}, ReleaseDate:{finalPluginList[i].ReleaseDate} " +
                                        $", Category: {finalPluginList[i].Category.Name ?? String.Empty}" +
                                        $", ComponentType: {finalPluginList[i].ComponentType.Name ?? String.Empty}, Criticality:{finalPluginList[i].Criticality}");

                                    finalPluginList.RemoveAt(i);

                                    _Logger.Debug($"Adding plugin update to the result with ReleaseID: {currentItem.ReleaseId ?? string.Empty}, " +
                                       $"PluginID:{currentItem.PluginId}, " +
                                       $"Name: {currentItem?.Name ?? String.Empty}, " +
                                       $"Version:{currentItem?.VendorVersion?.ToString() ?? String.Empty}, " +
                                       $" UniqueID: {currentItem.Identifier}, \r\n" +
                                       $"                                            Size:{currentItem.FileSize}, ReleaseDate:{currentItem.ReleaseDate} " +
                                       $", Category: {currentItem.Category.Name ?? String.Empty}" +
                                       $", ComponentType: {currentItem.ComponentType.Name ?? String.Empty}, Criticality:{currentItem.Criticality}");

                                    // Inserted at the same index, so the list order stays that of
                                    // first appearance.
                                    finalPluginList.Insert(i, currentItem);
                                }
                            }
                            // Stops after the single possible match.
                            break;
                        }
                        if (!duplicateFound)
                            finalPluginList.Add(currentItem);
                    }

                }
            }

            return finalPluginList;
        }

        #endregion
    }
}
