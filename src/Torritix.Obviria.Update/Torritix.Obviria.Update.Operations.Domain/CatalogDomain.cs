/*
 * Locates, downloads, verifies and unpacks the update catalogs a scan works from, and reduces them
 * to a PdkCatalog that describes the inventory collector to run. GetSystemCatalogInfo is the entry
 * point: it tries an overridden catalog path, then up to five configured custom catalogs checked
 * against stored hashes, and finally the online route, which fetches the index catalog, finds the
 * group listing the system ID and downloads that system's catalog CAB. Downloads go through
 * signature checking and single-file CAB extraction into the temp folder, and cached XML younger
 * than the applicability cache timeout is reused. Most failures are not thrown but recorded on the
 * shared results object as auxiliary scan flags, failed-catalog names and diagnostic messages.
 * Static state links the calls: the hash algorithm picked while parsing the index catalog is kept
 * for the later system-catalog hash check, and the custom and BKC flags and the previous catalog
 * path are rewritten on each selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using static Torritix.Obviria.Configuration.ServiceStateMonitor;
using Torritix.Obviria.Execution;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.FrameworkCore.Xml;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Storage;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Utilities;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    public partial class CatalogDomain
    {
        /// <summary>
        /// Values of the inventoryCollectorType attribute used to match catalog groups and
        /// inventory components; ARM is only a substring probe on the OS architecture string, while
        /// ARM64 is the collector type that probe maps to.
        /// </summary>
        private const string COMPACT = "COMPACT";
        private const string COMPREHENSIVE = "COMPREHENSIVE";
        private const string ARM64 = "ARM64";
        private const string ARM = "ARM";
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CatalogDomain));
        /// <summary>
        /// Set true only when an overridden or custom catalog is chosen; GetSystemCatalogInfo
        /// resets it to false at the start of each call, so it reflects the latest selection only.
        /// </summary>
        public static bool IsCatalogRegistrySettingCustom { get; private set; }
        /// <summary>
        /// Set true while parsing the index catalog when the matched group carries
        /// BKCCompliance="True"; that parser never sets it back to false, only the custom-catalog
        /// selections do, so a value from an earlier online scan persists until one of them runs.
        /// </summary>
        public static bool isBkcCompliant { get; private set; } = false;
        /// <summary>
        /// Used by the online route to broadcast a CatalogChanged notification when a system
        /// catalog with a newer timestamp is loaded.
        /// </summary>
        private static readonly ServiceStateMonitor _monitor = StateMonitorFactory.GetInstance();
        private static bool? _Md5Supported = null;
        /// <summary>
        /// Read once by the static initializer when the type is first used, so a later change to
        /// the configuration value is not seen by this class for the lifetime of the type.
        /// </summary>
        private static bool DisableCustomCatalogHashValidation = ServiceCfg.DisableCustomCatalogHashValueCheck;

        /// <summary>
        /// Timeout argument handed to the execution factory when the catalog-change notification
        /// executable is run.
        /// </summary>
        private const int EXECUTION_TIMEOUT = 120000;
        private const string EXE_EXTENSION = ".exe";
        /// <summary>
        /// Hash algorithm taken from the matched index-catalog group;
        /// GetCatalogInformationFromIndexCatalog writes it and DownloadVerifyAndExtractCab reads
        /// it, so the system-catalog hash check depends on the index catalog having been parsed
        /// first in the same flow.
        /// </summary>
        private static HashType CatalogIndexKey;

        /// <summary>
        /// Returns the path of the extracted index catalog XML, or an empty string when neither
        /// source location yields a signed, extractable CAB; the online route treats the empty
        /// string as having no index to work from.
        /// </summary>
        public static string GetIndexCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
        {
            // The cancellation check comes before any file or network work, so a cancelled scan
            // stops here without touching the cached index.
            Updates.AbortIfCanceled(appName, cancellationToken, null);

            _Logger.Debug("Getting Index Catalog");
            string indexCatalogPath = string.Empty;
            string indexCatalogXmlExtractPath = string.Empty;

            // The DTUECatalogIndexPC files are chosen when the results ask for the N-1 index, or
            // when ring deployment is enabled for an IsDCUorDCDMClient application; the same
            // condition is evaluated again per location below so the local file names and the
            // download URI stay in step.
            if (results.GetNMinusOneIndexCatalogInfo() || (Constants.Client.IsDCUorDCDMClient(appName) && Settings.General.EnableRingDeployment))
            {
                indexCatalogPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "DTUECatalogIndexPC.cab"));
                indexCatalogXmlExtractPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "DTUECatalogIndexPC.xml"));
            }
            else
            {
                indexCatalogPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.cab"));
                indexCatalogXmlExtractPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.xml"));
            }

            // Cache check: an XML written less than CacheTimeoutPeriod ago is returned without any
            // download. For example, with a one-hour timeout, a file written 40 minutes ago is
            // reused, while one written 90 minutes ago leads to a fresh download that overwrites
            // it.
            if (File.Exists(indexCatalogXmlExtractPath))
            {
                var age = DateTime.Now - File.GetLastWriteTime(indexCatalogXmlExtractPath);
                if (age < ServiceCfg.Applicability.CacheTimeoutPeriod)
                {
                    _Logger.Debug(string.Format("Using the existing index catalog, age = {0}", age));
                    return indexCatalogXmlExtractPath;
                }
                else
                {
                    _Logger.Debug(string.Format("The existing index catalog has expired, age = {0}", age));
                }
            }

            // The two folder URLs are tried in order; the second is only contacted when the first
            // fails to download, verify or extract, and each failed attempt leaves its own flags
            // and diagnostic message on results.
            string[] catalogLocations = new string[2] { PdkCatalog.CatalogFolderUrl, PdkCatalog.CpgAkamaiFolderUrl };
            foreach (var baseLocation in catalogLocations)
            {
                Uri uri;
                if (results.GetNMinusOneIndexCatalogInfo() || (Constants.Client.IsDCUorDCDMClient(appName) && Settings.General.EnableRingDeployment))
                {
                    uri = new Uri(baseLocation + "DTUECatalogIndexPC.cab");
                }
                else
                {
                    uri = new Uri(baseLocation + "CatalogIndexPC.cab");
                }
                _Logger.Debug(string.Format("Attempting index catalog location = {0}", uri));

                // No hash is passed, so the index CAB is checked by signature only; on success the
                // index download and extract flags that a failed first location may have set are
                // cleared so they do not mark the scan.
                if (DownloadVerifyAndExtractCab(results, appName, uri, true, indexCatalogPath, indexCatalogXmlExtractPath, proxyInfo, cancellationToken))
                {
                    results.ClearScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IndexCatalogDownload |
                                                    ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IndexCatalogExtract);
                    return indexCatalogXmlExtractPath;
                }
            }

            // Both locations failed; the plain index name is recorded as failed even when the
            // DTUECatalogIndexPC variant was the one requested.
            _Logger.Warn("Unable to download, verify, or extract the index catalog.");
            results.AddFailedCatalog("CatalogIndexPC.cab");
            return string.Empty;
        }

        /// <summary>
        /// Parses the index catalog XML into a PdkCatalog: base location and protocols, the group
        /// manifest path and hashes for systemId, and the inventory component that matches the
        /// collector types that group declares. Returns null when a requested system is not listed
        /// or when any parse step throws, such as First() on a missing required attribute.
        /// </summary>
        public static PdkCatalog GetCatalogInformationFromIndexCatalog(ExtendedApplicableUpdatesData results, string indexCatalog, string appName, CancellationToken cancellationToken, string systemId)
        {
            PdkCatalog inventoryComponent = new PdkCatalog();

            Updates.AbortIfCanceled(appName, cancellationToken, null);

            TolerantXmlTextReader tolerantXmlTextReader = null;
            try
            {
                bool isSatisfyCollectorTypesConditionCompact = false;
                bool isSatisfyCollectorTypesConditionComprehensive = false;
                bool isSatisfyCollectorTypesConditionARM64 = false;

                tolerantXmlTextReader = TolerantXmlTextReader.Create(indexCatalog);
                XDocument doc = XDocument.Load(tolerantXmlTextReader);
                // First() throws when the root element lacks baseLocation, which lands in the
                // catch below and marks the index catalog as failed to extract.
                string randomLocation = doc.Elements().Attributes("baseLocation").First().Value;
                // Both branches leave BaseLocation equal to RemoteFile.baseDownloadLocation:
                // either it differs from the catalog value and is used directly, or it is equal to
                // the catalog value that is copied.
                if (!RemoteFile.baseDownloadLocation.Equals(randomLocation))
                {
                    inventoryComponent.BaseLocation = RemoteFile.baseDownloadLocation;
                }
                else
                {
                    inventoryComponent.BaseLocation = randomLocation;
                }

                // The null-conditional chain yields null instead of throwing when the attribute is
                // absent, and the defaulting below then supplies a protocol.
                inventoryComponent.BaseLocationProtocols = doc?.Elements()?.Attributes("baseLocationAccessProtocols")?.FirstOrDefault()?.Value;
                // Just in case the catalog is missing this field, make it our best guess
                if (string.IsNullOrEmpty(inventoryComponent.BaseLocationProtocols))
                {
                    // Just in case we've connected to a Torritix on-prem option, don't bother with protocol download.
                    if (Torritix.Obviria.ServiceShell.Core.Configuration.GlobalCfg.OnlineBaseLocations.Any(url => url.Equals(inventoryComponent.BaseLocation, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The base location matches one of the configured online base locations,
                        // so the general default protocol applies.
                        inventoryComponent.BaseLocationProtocols = RemoteFile.GetDefaultProtocol();
                    }
                    else
                    {
                        // Infer that downloads are done from a non-Torritix on-prem location
                        inventoryComponent.BaseLocationProtocols = RemoteFile.GetDefaultProtocol(inventoryComponent.BaseLocation);
                    }
                }
                // Every GroupManifest adds its Brand/Model systemID values to SystemIds whether or
                // not it matches, so SystemIds ends up holding the system IDs of all groups in the
                // index.
                foreach (var groupManifest in doc.Elements().Elements().Where(manifest => manifest.Name.LocalName.Equals("GroupManifest")))
                {
                    var supportSystems = groupManifest.Elements().Where(supportedSystem => supportedSystem.Name.LocalName.ToString().Equals("Brand")).Elements()
                        .Where(brand => brand.Name.LocalName.ToString().Equals("Model")).ToList();
                    var systemIds = supportSystems.Attributes("systemID").Select(x => x.Value);
                    if (inventoryComponent.SystemIds == null)
                    {
                        inventoryComponent.SystemIds = new List<string>();
                    }

                    inventoryComponent.SystemIds.AddRange(systemIds);

                    // With no systemId no group is selected here; no Path is set, and the
                    // collector type falls back to COMPACT further down.
                    if (!string.IsNullOrEmpty(systemId))
                    {
                        foreach (var systemIdEle in supportSystems)
                        {
                            // A match makes this group the source of the system catalog path and
                            // hashes. The break below leaves only the model loop, so a later group
                            // that lists the same system ID is processed again, overwrites Path,
                            // the hashes and CatalogIndexKey, and can enable a further collector
                            // type.
                            if (systemId.Equals(systemIdEle.Attributes("systemID").First().Value))
                            {
                                // The group's ManifestInformation collector type is read once per
                                // test and sets at most one of the three flags, when it equals
                                // COMPACT, COMPREHENSIVE or ARM64 exactly; any other value sets
                                // none.
                                if ((groupManifest.Elements().Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation")).Attributes("inventoryCollectorType")
                                    .First().Value).Equals(COMPACT))
                                {
                                    isSatisfyCollectorTypesConditionCompact = true;
                                }
                                if ((groupManifest.Elements().Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation"))
                                        .Attributes("inventoryCollectorType").First().Value).Equals(COMPREHENSIVE))
                                {
                                    isSatisfyCollectorTypesConditionComprehensive = true;
                                }
                                if ((groupManifest.Elements().Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation"))
                                        .Attributes("inventoryCollectorType").First().Value).Equals(ARM64))
                                {
                                    isSatisfyCollectorTypesConditionARM64 = true;
                                }

                                // Only an explicit True, in any letter case, sets the static flag;
                                // an absent attribute or any other value leaves it as it was.
                                if( groupManifest.Attribute("BKCCompliance")?.Value.Equals("True", StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    isBkcCompliant = true;
                                }
                                
                                inventoryComponent.Path = groupManifest.Elements().Where(indexXml => indexXml.Name.LocalName.ToString().Equals("ManifestInformation"))
                                    .Attributes("path").First().Value;

                                // Hash entries are the attributed grandchildren of
                                // ManifestInformation: each child that has elements contributes
                                // all of its elements that carry attributes, and each is expected
                                // to name its algorithm in an algorithm attribute.
                                var hashingAttributes = groupManifest?.Elements()?.FirstOrDefault(x => x.Name.LocalName.Equals("ManifestInformation"))?
                                    .Elements().Where(x => x.HasElements)
                                    .SelectMany(x => x.Elements())
                                    .Where(x => x.HasAttributes);
                                bool isMD5Supported = IsMd5Supported();

                                foreach (var he in hashingAttributes)
                                {
                                    HashType hashType;
                                    // Enum.TryParse is case-sensitive here, so the algorithm text
                                    // must match a HashType name exactly; unknown names are
                                    // skipped, MD5 entries are kept only when MD5 is supported,
                                    // and a repeated algorithm overwrites the earlier value.
                                    if (Enum.TryParse(he?.Attribute("algorithm")?.Value, out hashType)
                                        && (hashType != HashType.MD5 || isMD5Supported))
                                    {
                                        inventoryComponent.IndexCatalogHashDictionary[hashType] = he?.Value;
                                    }
                                }

                                // The entry with the highest HashType value becomes the catalog
                                // hash, and CatalogIndexKey is set to the algorithm that holds
                                // that value; with entries for two algorithms, the one with the
                                // larger enum value wins. With no usable entries the hash is null
                                // and CatalogIndexKey gets the default HashType.
                                inventoryComponent.CatalogIndexHashValue = inventoryComponent.IndexCatalogHashDictionary?.OrderByDescending(item => item.Key)?.FirstOrDefault().Value;
                                CatalogIndexKey = (HashType)inventoryComponent.IndexCatalogHashDictionary.FirstOrDefault(item => item.Value == inventoryComponent.CatalogIndexHashValue).Key;
                                break;
                            }
                        }
                    }
                }
                // A requested system that no group lists leaves Path empty; the CouldNotFindSystem
                // flag is set and null is returned so the online route stops.
                if (!string.IsNullOrEmpty(systemId) && string.IsNullOrEmpty(inventoryComponent.Path))
                {
                    _Logger.Debug("System ID ('" + systemId + "') was not found in the index catalog.");
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CouldNotFindSystem);
                    return null;
                }
                if (string.IsNullOrEmpty(systemId))
                {
                    // Without a system ID, COMPACT is the only collector type enabled, since the
                    // other flags are only set inside the matching-group branch.
                    isSatisfyCollectorTypesConditionCompact = true;
                }

                // Takes the first InventoryComponent, in document order, whose collector type was
                // enabled above. Example: the matched group declares COMPREHENSIVE, so a COMPACT
                // component earlier in the file is skipped and the first COMPREHENSIVE one is
                // used; if none matches, the PdkCatalog keeps only the group data.
                foreach (var components in doc.Elements().Elements().Where(components => components.Name.LocalName.Equals("InventoryComponent")))
                {
                    var inventoryCollectorType = components.Attributes("inventoryCollectorType").First().Value;
                    if ((isSatisfyCollectorTypesConditionCompact && inventoryCollectorType.Equals(COMPACT))
                        || (isSatisfyCollectorTypesConditionComprehensive && inventoryCollectorType.Equals(COMPREHENSIVE))
                        || (isSatisfyCollectorTypesConditionARM64 && inventoryCollectorType.Equals(ARM64)))
                    {
                        // Reset first so a component without an ICManifest child yields an empty
                        // URL for the manifest source.
                        inventoryComponent.ICManifestSourceURL = string.Empty;
                        var icManifest = components.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("ICManifest"));

                        if (icManifest != null)
                        {
                            inventoryComponent.ICManifestSourceURL = icManifest?.Attributes("URL")?.FirstOrDefault()?.Value;
                            var icHashingAttributes = icManifest?.Elements()?.Where(x => x.HasElements)
                                .SelectMany(x => x.Elements()).Where(x => x.HasAttributes);

                            bool isManifestMD5Supported = IsMd5Supported();

                            foreach (var he in icHashingAttributes)
                            {
                                HashType hashType;
                                if (Enum.TryParse(he?.Attribute("algorithm")?.Value, out hashType)
                                    && (hashType != HashType.MD5 || isManifestMD5Supported))
                                {
                                    inventoryComponent.HashDictionaryManifest[hashType] = he?.Value;
                                }
                            }
                        }

                        Version version;
                        // A vendorVersion that fails to parse leaves Version null without failing
                        // the parse; the attribute itself must exist, since First() throws when it
                        // is missing.
                        Version.TryParse(components.Attributes("vendorVersion").First().Value, out version);

                        inventoryComponent.Version = version;
                        inventoryComponent.InventoryAppPath = components.Attributes("path").First().Value;
                        // Size is optional: missing or non-numeric text leaves the PdkCatalog's
                        // Size untouched.
                        string size = components.Attributes("size").FirstOrDefault()?.Value;
                        long length;
                        if (!string.IsNullOrEmpty(size) && long.TryParse(size, out length))
                        {
                            inventoryComponent.Size = length;
                        }
                        // Same hash gathering and MD5 rule as for the group, but here the
                        // algorithm attribute is read without null checks, so an attributed hash
                        // element lacking that attribute throws and fails the whole parse.
                        var hashingAttributes = components.Elements().Where(x => x.HasElements).SelectMany(x => x.Elements()).Where(x => x.HasAttributes);

                        bool isMD5Supported = IsMd5Supported();

                        foreach (var he in hashingAttributes)
                        {
                            HashType hashType;
                            if (Enum.TryParse(he.Attribute("algorithm").Value, out hashType)
                                && (hashType != HashType.MD5 || isMD5Supported))
                            {
                                inventoryComponent.HashDictionary[hashType] = he.Value;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including malformed XML and missing attributes, is recorded as an
                // index extract failure against the index file path and turns into a null result.
                results.AddFailedCatalog(indexCatalog);
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IndexCatalogExtract);
                results.AddDiagnosticMessage(e.Message);
                _Logger.Debug(e.Message, e);
                return null;
            }
            finally
            {
                // The reader is disposed on every exit, including the early null return for a
                // missing system.
                tolerantXmlTextReader?.Dispose();
            }
            return inventoryComponent;
        }

        /// <summary>
        /// Chooses the catalog a scan uses and returns it as a CatalogInfo, or null;
        /// inventoryComponent receives the PdkCatalog built from whichever catalog was examined
        /// last, even when that catalog is not the one returned. The order is the overridden path,
        /// then the configured custom list, then the online catalog, depending on the client and
        /// isDefaultSourceLocation.
        /// </summary>
        public static CatalogInfo GetSystemCatalogInfo(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string overriddenCatalogPath, bool isDefaultSourceLocation, string systemId, out PdkCatalog inventoryComponent)
        {
            inventoryComponent = null;
            // The text before the first backslash or slash identifies the client; for example
            // "ClientA\Sub" yields "ClientA", and a name without separators is used whole.
            string applicationIdentifier = appName?.Split('\\', '/')[0];

            IsCatalogRegistrySettingCustom = false;
            _Logger.Info("GetSystemCatalogInfo(" + appName + ")");
            // An overridden path takes precedence over the custom list; it is checked for a valid
            // base location and for the system ID, but not against stored hashes.
            if (overriddenCatalogPath != string.Empty)
            {
                Updates.AbortIfCanceled(appName, cancellationToken, null);
                _Logger.Info("Processing overridden catalog path = " + overriddenCatalogPath);
                string customCatalogPath = TryGetCatalogPath(results, appName, overriddenCatalogPath, proxyInfo, cancellationToken);

                if (!string.IsNullOrEmpty(customCatalogPath))
                {
                    var packageManifest = CatalogInfo.LoadCatalogFile(customCatalogPath, string.Empty, ClientCatalogType.CustomPdk);
                    if (packageManifest != null)
                    {
                        if (IsBaseLocationAValidDirectory(packageManifest.BaseLocation, customCatalogPath))
                        {
                            // inventoryComponent is filled before the system check, so the caller
                            // receives it even when the system is not listed in this catalog.
                            inventoryComponent = ManifestToPdkCatalog(results, packageManifest, customCatalogPath);
                            if (CheckCatalogForSystem(results, systemId, packageManifest))
                            {
                                _Logger.Debug("Using valid catalog " + overriddenCatalogPath);
                                // Choosing a custom catalog clears the BKC flag and records the
                                // path as the previous catalog, which the online route later
                                // compares against.
                                IsCatalogRegistrySettingCustom = true;
                                isBkcCompliant = false;
                                ServiceCfg.PreviousCatalogPath = overriddenCatalogPath;
                                return new CatalogInfo(overriddenCatalogPath, customCatalogPath, packageManifest);
                            }

                            // The catalog lacks the system or has no usable components; it is
                            // marked failed and control continues to the client check below, which
                            // may still fall back to the online catalog.
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
                            results.AddFailedCatalog(overriddenCatalogPath);
                        }
                        else
                        {
                            _Logger.Warn("The base location for updates could not be determined for catalog : " + customCatalogPath);
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogBaseLocationIdentificationFailed);
                            results.AddFailedCatalog(overriddenCatalogPath);
                        }
                    }
                }
            
            }
            else if ((Constants.Client.IsOneOfOurs(applicationIdentifier)) || Settings.General.TestMode)
            {
                long maxCatalogsToProcess = 0;
                // catalogHashDictionary holds hashes stored earlier per path, and
                // availableRegisteredCatalogsHashValues holds hashes computed now for the
                // configured paths, keyed the same way, so the two can be compared path by path.
                var catalogPaths = (string[])Settings.General.CustomCatalogPaths; ;
                var catalogHashDictionary = new Dictionary<string, string>();

                if (!CatalogHashDataOperations.IsEmpty)
                {
                    catalogHashDictionary = CatalogHashDataOperations.Get().CatalogHashValues;
                }

                var availableRegisteredCatalogsHashValues =  Registry.CalculateHash(catalogPaths);

                foreach (var path in catalogPaths)
                {
                    

                    Updates.AbortIfCanceled(appName, cancellationToken, null);
                    // The counter rises before the limit check and also for entries skipped by
                    // continue, so at most five entries are examined: entries one to five pass,
                    // and the sixth makes the count 6 and ends the loop.
                    ++maxCatalogsToProcess;
                    if (maxCatalogsToProcess > 5)
                    {
                        _Logger.Debug(string.Format("Exceeded the maximum number of custom catalog paths ({0})", 5));
                        break;
                    }
                    try
                    {
                        _Logger.Debug(string.Format("Disable catalog hash value check: {0}", DisableCustomCatalogHashValidation));

                        // new Uri throws for a string that is not an absolute URI, and the catch
                        // below then records the entry as unprocessable. A local, non-UNC file is
                        // rejected outright while no hashes are stored at all, unless validation
                        // is disabled; UNC and remote entries go on to the per-path comparison.
                        var uri = new Uri(path);
                        // For online options the catalog can be renamed
                        if (uri.IsFile && !uri.IsUnc && catalogHashDictionary.Count == 0 && !DisableCustomCatalogHashValidation)
                        {
                            _Logger.Debug("No hash value entry found in registry for custom catalog " + path + " ");
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
                            results.AddFailedCatalog(path);
                            continue;
                        }

                        // A path with a computed hash must have a stored hash equal to it; a
                        // missing, blank or different stored value rejects the path unless
                        // validation is disabled. Paths absent from the computed set skip this
                        // comparison.
                        if (availableRegisteredCatalogsHashValues.Count > 0 && availableRegisteredCatalogsHashValues.ContainsKey(path))
                        {
                            string availableHashValue;
                            availableRegisteredCatalogsHashValues.TryGetValue(path, out availableHashValue);

                            string storedHashValue;
                            catalogHashDictionary.TryGetValue(path, out storedHashValue);


                            if (string.IsNullOrWhiteSpace(storedHashValue) || !storedHashValue.Equals(availableHashValue))
                            {
                                if (!DisableCustomCatalogHashValidation)
                                {
                                    _Logger.Debug("Hash value of catalog " + path + " does not match");
                                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
                                    results.AddFailedCatalog(path);
                                    continue;
                                }
                                
                            }
                        }
                        _Logger.Info("Processing custom catalog path = " + path);
                        // The path is resolved to a local XML file, downloading and extracting as
                        // needed; an empty result means TryGetCatalogPath already recorded the
                        // failure, and the loop moves on to the next entry.
                        string customCatalogPath = TryGetCatalogPath(results, appName, path, proxyInfo, cancellationToken);

                        if (!string.IsNullOrEmpty(customCatalogPath))
                        {
                            Updates.AbortIfCanceled(appName, cancellationToken, null);
                            var packageManifest = CatalogInfo.LoadCatalogFile(customCatalogPath, string.Empty, ClientCatalogType.CustomPdk);

                            if (packageManifest == null)
                            {
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
                                results.AddFailedCatalog(path);
                                continue;
                            }

                            if (IsBaseLocationAValidDirectory(packageManifest.BaseLocation, customCatalogPath))
                            {
                                Updates.AbortIfCanceled(appName, cancellationToken, null);
                                // With validation disabled the PdkCatalog is not built from this
                                // catalog, so inventoryComponent keeps whatever an earlier entry
                                // set.
                                if (!DisableCustomCatalogHashValidation)
                                {
                                    inventoryComponent = ManifestToPdkCatalog(results, packageManifest, customCatalogPath);
                                }

                                // Without a system ID no custom catalog can be selected; each one
                                // is still loaded and checked, and the loop moves to the next
                                // entry.
                                if (string.IsNullOrEmpty(systemId))
                                {
                                    continue;
                                }

                                // The first catalog that lists the system wins; the
                                // CatalogForSystemInvalid flag set by earlier entries is cleared
                                // because a usable catalog was found.
                                if (CheckCatalogForSystem(results, systemId, packageManifest))
                                {
                                    _Logger.Debug("Using valid custom catalog " + path);
                                    results.ClearScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogForSystemInvalid);
                                    IsCatalogRegistrySettingCustom = true;
                                    isBkcCompliant = false;
                                    ServiceCfg.PreviousCatalogPath = path;

                                    return new CatalogInfo(path, customCatalogPath, packageManifest);
                                }
                            }
                            else
                            {
                                _Logger.Warn("The base location for updates could not be determined for catalog : " + path);
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogBaseLocationIdentificationFailed);
                                results.AddFailedCatalog(path);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception for one entry only skips that entry: download exceptions
                        // set the download flags, every other exception is counted as an invalid
                        // hash, and the entry number logged is the loop counter.
                        _Logger.ActivityNormal(appName, string.Format("Catalog {0}, entry number {1} was skipped as it could not be processed",
                                               Path.GetFileName(path), maxCatalogsToProcess), null, "GetSystemCatalogInfo");
                        string warning = string.Format("Unable to process the custom catalog, entry number {0}, at this location : {1}", maxCatalogsToProcess, path);
                        _Logger.Warn(warning);
                        _Logger.Debug(e.Message, e);
                        results.AddFailedCatalog(path);
                        results.AddDiagnosticMessage(warning);

                        if (e is RemoteDownloadException)
                        {
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CustomCatalogDownload);
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.DownloadFailure);
                        }
                        else
                        {
                            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
                        }
                    }
                }
            }

            // Fallback to the online catalog. IsOneOfOurs clients use it only when
            // isDefaultSourceLocation is true; other clients always use it unless an overridden
            // path was given and InventoryDomain reports that the source location is not the
            // default.
            if (Constants.Client.IsOneOfOurs(applicationIdentifier))
            {
                _Logger.Info(string.Format("isDefaultSourceLocation = {0}",isDefaultSourceLocation));
                if (isDefaultSourceLocation)
                {

                    Updates.AbortIfCanceled(appName, cancellationToken, null);
                    _Logger.Info("Torritix on-line catalog usage enabled");
                    return GetTorritixSystemCatalog(results, appName, proxyInfo, cancellationToken, systemId, out inventoryComponent);
                }
            }
            else
            {
                if(overriddenCatalogPath != string.Empty && InventoryDomain.IsDefaultSourceLocationFromApi == false)
                {
                    return null;
                }
                Updates.AbortIfCanceled(appName, cancellationToken, null);
                _Logger.Info("Torritix on-line catalog usage enabled");
                return GetTorritixSystemCatalog(results, appName, proxyInfo, cancellationToken, systemId, out inventoryComponent);
            }
            // An IsOneOfOurs client with no usable custom catalog and no default source location
            // gets null.
            return null;
        }

        /// <summary>
        /// Turns a catalog base location into an absolute Uri so relative package paths can be
        /// appended. The configured online location keeps its own scheme, a valid local directory
        /// becomes a Uri ending in a backslash, otherwise the first listed protocol is prefixed,
        /// and failing that the default protocol. Returns null for blank input or when building the
        /// Uri throws.
        /// </summary>
        public static Uri MakeBaseLocationUri(string baseLocation, string baseLocationProtocols)
        {
            if (string.IsNullOrWhiteSpace(baseLocation))
            {
                return null;
            }

            string[] protocols = baseLocationProtocols?.Split(new char[] {' '});

            try
            {
                if (baseLocation.Contains("://") && baseLocation.Equals(RemoteFile.OnlineBaseLocation(null)))
                {
                    // the online base location set in GlobalCfg.OnlineBaseLocations, a URL, keeps its own protocol
                    return new Uri(baseLocation.TrimEnd('/') + "/");
                }
                string validFolderPath = null;
                // The validated directory must come back as the same text, ignoring case, so a
                // path that validation would rewrite is not treated as a local folder.
                if (FilePathUtility.ValidateDirectoryPath(baseLocation, out validFolderPath, true) == FilePathUtility.PathValidationResult.IsValid
                    && string.Equals(baseLocation, validFolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    Uri uri = new Uri(baseLocation.TrimEnd('\\') + @"\");
                    _Logger.Info(string.Format("Base location Uri: {0}", uri));
                    return uri;
                }
                if (protocols != null && protocols.Length != 0)
                {
                    Uri uri = new Uri(string.Format((string.Format("{0}://", protocols.First()) + "{0}"), baseLocation));
                    _Logger.Info(string.Format("Base location Uri: {0}", uri));
                    return uri;
                }

                Uri defaultUri = new Uri(string.Format(RemoteFile.GetDefaultProtocol() + @"://" + baseLocation));
                _Logger.Info(string.Format("Base location Uri: {0}", defaultUri));
                return defaultUri;
            }
            catch (Exception exception)
            {
                _Logger.Debug(exception.Message, exception);
                _Logger.Error("Incorrect baseLocation in catalog: " + baseLocation);
                return null;
            }
        }

        /// <summary>
        /// Builds a PdkCatalog from a custom catalog manifest: picks the InventoryComponent for
        /// this device's architecture, or the first one, normalises the manifest base location, and
        /// copies version, paths, size and the accepted hashes. Returns null with
        /// BadCollectorManifest when there is no component, or with CatalogNotSecure when no
        /// component hash survives the MD5 rule; results may be null.
        /// </summary>
        public static PdkCatalog ManifestToPdkCatalog(ExtendedApplicableUpdatesData results, DupCatalogManifest manifest, string localCatalogPath)
        {

            #region Get Architecture & Compliance Type
            //Get Device Architecture.
            string collectorType = string.Empty;
            using (var os = new Torritix.Obviria.FrameworkCore.WMI.OperatingSystem())
            {
                string osArchitecture = os.OSArchitecture;

                // WMI may report no architecture; the architecture in the stored inventory is the
                // fallback, and if that is missing too the collector type becomes COMPACT.
                if (string.IsNullOrWhiteSpace(osArchitecture))
                {
                    osArchitecture = InventoryDomain.GetExistingInventory()?.OperatingSystem?.Architecture.ToString();
                }

                collectorType = GetInventoryCollectorTypeFromOSArch(osArchitecture);
            }

            #endregion

            #region Validate Manifest
            //Get the Component on a path specific to the architecture
            var inventoryComponent = manifest.InventoryComponents.Where(icc => collectorType.Equals(icc.InventoryCollectorType)).FirstOrDefault();

            //No component found, get one from the remaining..
            if (inventoryComponent == null)
            {
                inventoryComponent = manifest.InventoryComponents.FirstOrDefault();
            }

            if (inventoryComponent == null)
            {
                _Logger.Warn("This catalog does not have a valid InventoryComponent");
                results?.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.BadCollectorManifest);
                return null;
            }
            #endregion

            #region Validate & Concat Paths
            // Called for its side effect: when the base location, or the catalog's own folder if
            // it is empty, is a valid directory, the manifest's BaseLocation and protocols are
            // rewritten before being copied below. Its bool result is not used here.
            CheckBaseLocationIsDir(manifest, localCatalogPath);
            #endregion

            // new Version throws for a VendorVersion that is null or not a valid version string,
            // and the exception reaches the caller.
            var catalog = new PdkCatalog()
            {
                BaseLocation = manifest.BaseLocation,
                BaseLocationProtocols = manifest.BaseLocationAccessProtocols,
                Version = new Version(inventoryComponent.VendorVersion),
                InventoryAppPath = inventoryComponent.ManifestPath,
                Path = manifest.FilePath,
                Size = inventoryComponent.Size,
                ICManifestSourceURL = inventoryComponent != null ? inventoryComponent.ICManifest?.ICManifestURL : null
            };

            bool isMD5Supported = IsMd5Supported();
            // A separate MD5 value on the component is kept only when MD5 is supported; a listed
            // hash of the same algorithm added next overwrites it.
            if (isMD5Supported && !string.IsNullOrWhiteSpace(inventoryComponent.Md5HashValue))
            {
                catalog.HashDictionary[HashType.MD5] = inventoryComponent.Md5HashValue;
            }

            if (inventoryComponent.Cryptography?.Hashes?.Count > 0)
            {
                foreach (var he in inventoryComponent.Cryptography.Hashes)
                {
                    HashType hashType;
                    if (Enum.TryParse(he.Algorithm, out hashType)
                        && (hashType != HashType.MD5 || isMD5Supported))
                    {
                        catalog.HashDictionary[hashType] = he.Hash;
                    }
                }
            }

            // ICManifest hashes go to their own dictionary and do not count toward the security
            // check below.
            if (inventoryComponent?.ICManifest?.ICManifestCryptography?.Hashes?.Count > 0)
            {
                foreach (var he in inventoryComponent.ICManifest.ICManifestCryptography.Hashes)
                {
                    HashType hashType;
                    if (Enum.TryParse(he.Algorithm, out hashType)
                        && (hashType != HashType.MD5 || isMD5Supported))
                    {
                        catalog.HashDictionaryManifest[hashType] = he.Hash;
                    }
                }
            }

            // Only component hashes decide: a catalog whose only hash is MD5, on a system without
            // MD5 support, ends up here and is rejected.
            if (catalog.HashDictionary.Count == 0)
            {
                _Logger.Debug("This catalog does not have the necessary security");
                results?.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogNotSecure);
                return null;
            }
            return catalog;
        }

        /// <summary>
        /// Maps an OS architecture string to a collector type: blank text, or text without "ARM" in
        /// any case, gives COMPACT, and any text containing it gives ARM64. For example "64-bit"
        /// gives COMPACT and "ARM 64-bit Processor" gives ARM64; a 32-bit ARM string also maps to
        /// ARM64.
        /// </summary>
        private static string GetInventoryCollectorTypeFromOSArch(string archString)
        {
            if (string.IsNullOrWhiteSpace(archString))
            {
                return COMPACT;
            }

            if (archString.IndexOf(ARM, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return COMPACT;
            }

            return ARM64;
        }

        

        private static bool CheckCatalogForSystem(ExtendedApplicableUpdatesData results, string systemId, DupCatalogManifest manifest)
        {
            if (manifest == null || string.IsNullOrEmpty(systemId))
            {
                return false;
            }

            if (manifest.SoftwareComponents.Count == 0)
            {
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogForSystemInvalid);
                return false;
            }

            // With MD5 support, any component with a hash list or an MD5 value counts, and system
            // IDs are compared ignoring case.
            if (IsMd5Supported())
            {
                // We're quite liberal about what we'll accept, softwareComponents that do not carry SHA256 hashes
                // are fine; because we only want enough fat to identify the range of possible sysids
                foreach (var item in manifest.SoftwareComponents.Where(
                    item => (item.Cryptography?.Hashes?.Any() == true) || (!string.IsNullOrEmpty(item.Md5HashValue))))
                {
                    foreach (var brand in item.SupportedSystems.Brands)
                    {
                        if (brand.Models?.Any(m => systemId.Equals(m.SystemID, StringComparison.OrdinalIgnoreCase)) == true)
                        {
                            return true;
                        }
                    }
                }
                _Logger.Debug("Did not find any software components for the system ID " + systemId);
            }
            else
            {
                // Without MD5 support, a component needs at least one hash whose algorithm text is
                // not exactly "MD5"; the system ID comparison in this branch is case-sensitive.
                var secureComponents = manifest.SoftwareComponents.Where(s => s.Cryptography?.Hashes?.Any(h =>
                    !HashType.MD5.ToString().Equals(h.Algorithm)) == true);
                 
                // Having no qualifying component at all is reported with its own flag and returns
                // before the CatalogForSystemInvalid flag at the end.
                if(secureComponents != null && secureComponents.Count() == 0)
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.NoSecureSoftwareComponents);
                    _Logger.Warn("Did not find any secure software components");
                    return false;
                }

                foreach (var item in secureComponents)
                {
                    foreach (var brand in item.SupportedSystems.Brands)
                    {
                        if (brand.Models?.Any(m => systemId.Equals(m.SystemID)) == true)
                        {
                            return true;
                        }
                    }
                }
                _Logger.Warn("Did not find any secure software components for the system ID " + systemId);
            }

            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogForSystemInvalid);
            return false;
        }

        /// <summary>
        /// Resolves a catalog reference to a local XML path: validated remote files are downloaded,
        /// validated local files are used in place, and a hosted URI is downloaded only while its
        /// expiry time lies in the future. Every failure returns an empty string after recording
        /// the catalog as failed, and cancellation is checked between the steps.
        /// </summary>
        private static string TryGetCatalogPath(ExtendedApplicableUpdatesData results, string appName, string catalogPath, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            string path = string.Empty;
            Updates.AbortIfCanceled(appName, cancellationToken, null);
            string expandedPath = null;
            bool isRemote = false, isUnc = false;
            // Validation accepts only .xml and .cab files and reports through the ref flags
            // whether the path is remote or UNC.
            if (FilePathUtility.ValidateFilePath(catalogPath, ref expandedPath, ref isRemote, ref isUnc, true, new[] { ".xml", ".cab" }, exc => _Logger.Warn(exc.Message), false) == FilePathUtility.PathValidationResult.IsValid)
            {
                Updates.AbortIfCanceled(appName, cancellationToken, null);
                if (isRemote)
                {
                    _Logger.Info("Catalog is a remote download " + expandedPath);
                    var downloadPath = DownloadCatalogFile(appName, expandedPath, proxy, cancellationToken);

                    Updates.AbortIfCanceled(appName, cancellationToken, null);
                    if (string.IsNullOrEmpty(downloadPath))
                    {
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CustomCatalogDownload);
                    }
                    else
                    {
                        path = TryExtractToCatalogPath(results, downloadPath);
                        Updates.AbortIfCanceled(appName, cancellationToken, null);
                    }
                }
                else
                {
                    _Logger.Info("Catalog is a local file " + expandedPath);
                    path = TryExtractToCatalogPath(results, expandedPath);
                    Updates.AbortIfCanceled(appName, cancellationToken, null);
                }
            }
            else if (UserSettingsHelperUtility.CheckIfPathIsHostedURI(catalogPath) && isRemote)
            {
                // The hosted-URI branch relies on isRemote as set by the validation call above,
                // even though that validation did not succeed.
                DateTime expiryTime = UserSettingsHelperUtility.GetExpiryTimeOfHosteUrl(catalogPath);

                // A MinValue expiry means none could be read and counts as expired, as does a time
                // at or before now.
                if (expiryTime != DateTime.MinValue && (expiryTime - DateTime.Now) > new TimeSpan(0))
                {
                    _Logger.Info("HostedURI is a remote download " + catalogPath);
                    var downloadPath = DownloadCatalogFile(appName, catalogPath, proxy, cancellationToken, true);
                    Updates.AbortIfCanceled(appName, cancellationToken, null);
                    if (string.IsNullOrEmpty(downloadPath))
                    {
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CustomCatalogDownload);
                    }
                    else
                    {
                        path = TryExtractToCatalogPath(results, downloadPath);
                        Updates.AbortIfCanceled(appName, cancellationToken, null);
                    }
                }
                else
                {
                    _Logger.Error(string.Format("HostedUri has expired. ExpiryTime {0}", expiryTime));
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
                }
            }
            else
            {
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
            }

            if (string.IsNullOrEmpty(path))
            {
                _Logger.Warn("Unable to obtain a local catalog file from " + catalogPath);
                results.AddFailedCatalog(catalogPath);
            }
            else
            {
                _Logger.Info("Using local catalog file " + path);
            }
            return path;
        }

        /// <summary>
        /// Downloads a remote catalog into the temp folder under a name derived from the URL,
        /// returning the local path, or an empty string when no name can be derived or the download
        /// reports failure. Exceptions from the download are not caught here.
        /// </summary>
        private static string DownloadCatalogFile(string appName, string catalogPath, ProxyInfo proxyInfo, CancellationToken cancellationToken, bool isHostedUri = false)
        {
            Updates.AbortIfCanceled(appName, cancellationToken, null);

            string hashedPath = null;
            if (isHostedUri)
            {
                hashedPath = UserSettingsHelperUtility.GetFileNameFromString(catalogPath, isHostedUri);
            }
            else
            {
                hashedPath = UserSettingsHelperUtility.GetFileNameFromString(catalogPath);
            }

            if (hashedPath == null)
            {
                _Logger.Warn("DownloadCatalogFile catalogPath was null.");
                return string.Empty;
            }

            // The hosted flag only changes how the file name is derived; the file always lands
            // directly in the temp folder, so two URLs that yield the same name share one
            // destination.
            string destinationPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, hashedPath));

            _Logger.Info("Attempting to download catalog to: " + destinationPath);
            
            if (!RemoteFile.Download(appName, new Uri(catalogPath), destinationPath,
                proxyInfo, cancellationToken, false))
            {
                _Logger.Warn("Could not download file at: " + catalogPath);
                return string.Empty;
            }

            return destinationPath;
        }

        /// <summary>
        /// Turns a local catalog file into an XML path. XML files pass through only when XML
        /// catalogs are enabled; CAB files are copied into a private folder when outside the
        /// downloads folder, signature-checked when XML is disabled, and their single XML is
        /// extracted into the temp folder. Other extensions and failures yield an empty string with
        /// a flag set; exceptions during CAB handling are logged and rethrown.
        /// </summary>
        private static string TryExtractToCatalogPath(ExtendedApplicableUpdatesData results, string catalogPath)
        {
            if (string.IsNullOrWhiteSpace(catalogPath))
            {
                _Logger.Error("Cannot extract the catalog because the catalog path is missing.");
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
                return string.Empty;
            }

            // Extensions are compared after ToLower, so .XML and .Cab are accepted as well.
            if (Path.GetExtension(catalogPath).ToLower().Equals(".xml"))
            {
                if (!(bool) ServiceCfg.IsXMLEnabled)
                {
                    _Logger.Error(catalogPath + " specifies an incorrect file type as EnableCatalogXML is false");
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogForSystemInvalid);
                    return string.Empty;
                }
                return catalogPath;
            }

            if (Path.GetExtension(catalogPath).ToLower().Equals(".cab"))
            {
                string cabPath = catalogPath;
                bool isTempCopy = false;
                try
                {
                    //For local defined custom catalog, check that the cab being used is not the referenced location used by DUP.
                    string downloadsDirPath = Path.Combine(FilePathUtility.UpdateServiceFullPath, FilePathUtility.TempPath);

                    // Copying leaves the caller's CAB untouched and gives extraction its own
                    // GUID-named folder; isTempCopy makes the finally block delete that folder
                    // afterwards.
                    if (!catalogPath.StartsWith(downloadsDirPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        cabPath = TryCopyCustomCabToDownloadsDir(catalogPath);
                        isTempCopy = true;
                    }

                    string xmlDirPath = FilePathUtility.TempPath;
                    // The XML is named after the CAB and written to the temp folder rather than
                    // the copy's folder, so it survives the cleanup; for example Custom.cab yields
                    // Custom.xml in the temp folder, and two custom CABs with the same file name
                    // extract to the same XML path.
                    string xmlFilename = Path.GetFileNameWithoutExtension(cabPath) + ".xml";
                    string xmlExtractDirPath = Path.GetFullPath(Path.Combine(xmlDirPath, xmlFilename));

                    // The signature check applies only when XML catalogs are disabled; with them
                    // enabled the CAB is extracted without it.
                    if (!(bool) ServiceCfg.IsXMLEnabled && !VerificationWrapper.SafeIsTorritixSigned(cabPath))
                    {
                        _Logger.Error("Signature verification failed " + cabPath);
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogNotSecure);
                        return string.Empty;
                    }

                    if (RemoteFile.ExtractSingleFileFromCab(cabPath, xmlExtractDirPath))
                    {
                        _Logger.Debug("Extracted the catalog to " + xmlExtractDirPath);
                        return xmlExtractDirPath;
                    }
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
                    _Logger.Error("Unable to extract catalog from " + cabPath);
                }
                catch (Exception exception)
                {
                    _Logger.Error("Unable to extract catalog from " + cabPath, exception);
                    throw;
                }
                finally 
                {
                    // Runs after the return above as well, so the copied CAB and its folder are
                    // gone by the time the caller reads the XML.
                    if (isTempCopy)
                    {
                        DeleteDirectory(Path.GetDirectoryName(cabPath));
                    }
                }
            }

            _Logger.Warn("The catalog file type must be either xml or cab " + catalogPath);
            results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid);
            return string.Empty;
        }

        /// <summary>
        /// Recursive delete whose errors are logged and swallowed, so a cleanup failure does not
        /// replace the extraction result.
        /// </summary>
        private static void DeleteDirectory(string directoryPath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(directoryPath) && Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, true);
                }
            }
            catch (Exception e)
            {
                _Logger.Error("Could not delete the directory '" + directoryPath + "'.", e);
            }
        }

        //The custom cab file is given a random name in the downloads directory.
        private static string TryCopyCustomCabToDownloadsDir(string cabPath)
        {
            // Stays null when cabPath already lies under the downloads directory, since no copy is
            // made; the caller only calls this for paths outside it. IO errors are logged and
            // rethrown.
            string cabPathDownloadsDir = null;

            try
            {
                string downloadsDirPath = Path.Combine(FilePathUtility.UpdateServiceFullPath, FilePathUtility.TempPath);
                if (!cabPath.StartsWith(downloadsDirPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    string rndDirName = Guid.NewGuid().ToString();
                    cabPathDownloadsDir = Path.Combine(downloadsDirPath, rndDirName, Path.GetFileName(cabPath));

                    //Must confirm that the directory exists  beforehand.
                    Directory.CreateDirectory(Path.GetDirectoryName(cabPathDownloadsDir));
                    File.Copy(cabPath, cabPathDownloadsDir, true);
                }
            }
            catch(Exception exc)
            {
                _Logger.Error(exc);
                throw;
            }

            return cabPathDownloadsDir;
        }

        /// <summary>
        /// Downloads a catalog CAB, requires a valid vendor signature, optionally verifies a hash,
        /// then extracts its one XML to xmlPath, returning true only when every step succeeds.
        /// isIndexCatalog picks the index or system variant of the download and extract flags, and
        /// each failure path leaves one warning that is logged and added to diagnostics.
        /// </summary>
        private static bool DownloadVerifyAndExtractCab(ExtendedApplicableUpdatesData results, string appName, Uri uri, bool isIndexCatalog, string catalogDownloadPath, string xmlPath, ProxyInfo proxyInfo, CancellationToken cancellationToken, string CatalogIndexHashValue = null)
        {
            Updates.AbortIfCanceled(appName, cancellationToken, null);
            string warning = null;
            try
            {
                if (RemoteFile.Download(appName, uri, catalogDownloadPath, proxyInfo, cancellationToken, false))
                {
                    _Logger.Info("Verifying Torritix digital signature [" + catalogDownloadPath + "]");
                    if (VerificationWrapper.SafeIsTorritixSigned(catalogDownloadPath))
                    {
                        Updates.AbortIfCanceled(appName, cancellationToken, null);
                        _Logger.Info("Torritix signature verified [" + catalogDownloadPath + "]");

                        // The hash check runs only when a hash is supplied and the download path
                        // does not contain "CatalogIndexPC", which covers both index file names;
                        // it uses the algorithm stored in CatalogIndexKey by the last index parse.
                        if (CatalogIndexHashValue != null && CatalogIndexHashValue != string.Empty && !catalogDownloadPath.Contains("CatalogIndexPC"))
                        {
                            if (VerificationProvider.VerifyHash(catalogDownloadPath, CatalogIndexHashValue, CatalogIndexKey))
                            {
                                if (RemoteFile.ExtractSingleFileFromCab(catalogDownloadPath, xmlPath))
                                {
                                    return true;
                                }
                                warning = "Failed to extract file [" + xmlPath + "] from CAB file [" + catalogDownloadPath + "]";
                                if (isIndexCatalog)
                                {
                                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IndexCatalogExtract);
                                }
                                else
                                {
                                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogExtract);
                                }
                            }
                            else
                            {
                                // A CAB that fails the hash check is deleted so a later run cannot
                                // extract it.
                                if (File.Exists(catalogDownloadPath))
                                {
                                    _Logger.Debug("" + catalogDownloadPath + " package is invalid and will be deleted");
                                    File.Delete(catalogDownloadPath);
                                }
                                warning = "Hash verification failed. [" + catalogDownloadPath + "]";
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogNotSecure);
                                
                            }
                        }
                        else
                        {
                           

                                if (RemoteFile.ExtractSingleFileFromCab(catalogDownloadPath, xmlPath))
                            {
                                return true;
                            }
                            warning = "Failed to extract file [" + xmlPath + "] from CAB file [" + catalogDownloadPath + "]";
                            if (isIndexCatalog)
                            {
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IndexCatalogExtract);
                            }
                            else
                            {
                                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogExtract);
                            }
                        }
                    }
                    else
                    {
                        warning = "Signature verification failed [" + catalogDownloadPath + "]";
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogNotSecure);
                    }
                }
                else
                {
                    warning = "Catalog download failed [" + uri.ToString() + "]";
                    if (isIndexCatalog)
                    {
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IndexCatalogDownload);
                    }
                    else
                    {
                        results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogDownload);
                    }
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.DownloadFailure);
                }
            }
            catch (RemoteDownloadException e)
            {
                // Download exceptions set the same flags as a failed download; any other exception
                // is counted as an extract failure for the index or system catalog.
                if (isIndexCatalog)
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IndexCatalogDownload);
                }
                else
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogDownload);
                }
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.DownloadFailure);
                warning = e.Message;
            }
            catch (Exception e)
            {
                if (isIndexCatalog)
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.IndexCatalogExtract);
                }
                else
                {
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogExtract);
                }
                warning = e.Message;
            }

            if (warning != null)
            {
                _Logger.Warn(warning);
                results.AddDiagnosticMessage(warning);
            }

            return false;
        }

        /// <summary>
        /// Follows the online route: index catalog, system entry, then the system catalog CAB from
        /// BaseLocationUri plus the group path, reusing a cached XML younger than the cache
        /// timeout. When the loaded catalog's timestamp is newer than the stored one it runs the
        /// notification executable and broadcasts CatalogChanged. Returns null on any failure, with
        /// exceptions reduced to diagnostics.
        /// </summary>
        private static CatalogInfo GetTorritixSystemCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, string systemId, out PdkCatalog inventoryComponent)
        {
            inventoryComponent = null;

            Updates.AbortIfCanceled(appName, cancellationToken, null);
            Uri systemCatalogLocation = null;

            try
            {
                string indexCatalog = GetIndexCatalog(results, appName, proxyInfo, cancellationToken);

                if (string.IsNullOrEmpty(indexCatalog))
                {
                    return null;
                }

                inventoryComponent = GetCatalogInformationFromIndexCatalog(results, indexCatalog, appName, cancellationToken, systemId);

                // A PdkCatalog without a Path means no group matched; with an empty systemId Path
                // is never set, so this route always needs a system ID to return a catalog.
                if (inventoryComponent == null || string.IsNullOrEmpty(inventoryComponent.Path))
                {
                    return null;
                }

                Updates.AbortIfCanceled(appName, cancellationToken, null);

                // UriString = baseLocation + brand + '/' + model + '/' + catalogLocation   
                systemCatalogLocation = new Uri($"{inventoryComponent.BaseLocationUri}{inventoryComponent.Path}");
                // Both the CAB and its XML are named after the catalog path's file name; for
                // example a path ending in folder/Cat.cab gives Cat.cab and Cat.xml in the temp
                // folder.
                string catalogExtractPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, Path.GetFileName(inventoryComponent.Path)));
                string xmlPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, Path.GetFileNameWithoutExtension(inventoryComponent.Path) + ".xml"));

                bool downloadCabAgain = true;
                // A cached XML with the same name but from a different location than last time is
                // deleted, so it cannot be reused as this system's catalog.
                if (CompareCurrentCatalogFileNameToPlatformCatalogFromIndex(ServiceCfg.PreviousCatalogPath, systemCatalogLocation, xmlPath))
                {
                    File.Delete(xmlPath);
                }
                if (File.Exists(xmlPath))
                {
                    var age = DateTime.Now - File.GetLastWriteTime(xmlPath);
                    if (age < ServiceCfg.Applicability.CacheTimeoutPeriod)
                    {
                        _Logger.Debug(string.Format("Using the existing system catalog, age = {0}", age));
                        downloadCabAgain = false;
                    }
                    else
                    {
                        _Logger.Debug(string.Format("The existing system catalog has expired, age = {0}", age));
                    }
                }
                else
                {
                    _Logger.Debug("The system catalog does not exist.");
                }

                if (downloadCabAgain)
                {
                    // The group's catalog hash is passed so the system CAB also gets the hash
                    // check that the index CAB skips.
                    if (!DownloadVerifyAndExtractCab(results, appName, systemCatalogLocation, false, catalogExtractPath, xmlPath, proxyInfo, cancellationToken, inventoryComponent.CatalogIndexHashValue))
                    {
                        Updates.AbortIfCanceled(appName, cancellationToken, null);
                        return null;
                    }
                    Updates.AbortIfCanceled(appName, cancellationToken, null);
                }
                // Reached both after a fresh extraction and when the cached XML is reused.
                var packageManifest = CatalogInfo.LoadCatalogFile(xmlPath, string.Empty, ClientCatalogType.Pdk);

                // CheckIfNewCatalog also stores the newer timestamp, so the notification and
                // broadcast happen once per newer catalog, not on every scan.
                if (CheckIfNewCatalog(packageManifest))
                {

                    ConfigValue<string> executablePath = ServiceCfg.UpdateScheduler.ApplicationInfo.NotificationUri;

                    // The executable runs only when it is an existing .exe with a valid vendor
                    // signature; a non-zero exit code is logged but does not stop the broadcast.
                    if (CheckIfValidNotificationExecutable(executablePath))
                    {
                        int exitCode = InvokeSACB(executablePath);
                        if (exitCode != 0)
                        {
                            _Logger.Warn(string.Format("Failed to execute SACB Executable with exit code: {0}", exitCode));
                        }
                    }

                    string broadcastNotification = SSMNotificationTypes.CatalogChanged.ToString();
                    _monitor.SendNotification(broadcastNotification);
                    _Logger.Info("Broadcast Notification send to clients with Content = " + broadcastNotification);

                }

                Updates.AbortIfCanceled(appName, cancellationToken, null);
                _Logger.Debug(string.Format("Using valid system catalog {0}", systemCatalogLocation));
                // Recording the location lets the next call detect a catalog that moved to a new
                // location under the same file name.
                ServiceCfg.PreviousCatalogPath = systemCatalogLocation.ToString();

                return new CatalogInfo(systemCatalogLocation.ToString(), xmlPath, packageManifest);
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message, e);

                //Catalog location is null in the case when the index catalog does not contain our systemID
                if (systemCatalogLocation!=null)
                { results.AddFailedCatalog(systemCatalogLocation?.ToString()); }
                
                results.AddDiagnosticMessage(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns true when the manifest base location, or the catalog file's folder if it is
        /// empty, is a valid directory path that validation leaves unchanged; only then are the
        /// manifest's BaseLocation and protocols overwritten with the resolved values.
        /// </summary>
        public static bool CheckBaseLocationIsDir(DupCatalogManifest manifest, string localCatalogPath)
        {
            string baseLocation = manifest.BaseLocation;
            string baseLocationAccessProtocols = manifest.BaseLocationAccessProtocols;

            if (string.IsNullOrEmpty(baseLocation) && !string.IsNullOrEmpty(localCatalogPath))
            {
                baseLocation = Path.GetDirectoryName(localCatalogPath);
                _Logger.Debug(@"'baseLocation' attribute is null or empty in [" + localCatalogPath + @"], defaulting to [" + baseLocation + @"]");
            }

            // Protocols are defaulted here, but they reach the manifest only in the
            // valid-directory case below.
            if (string.IsNullOrEmpty(baseLocationAccessProtocols))
            {
                // Set a default default protocol when we are reading a custom or overriden catalog
                if ("downloads.vendor.example".Equals(baseLocation))
                {
                    baseLocationAccessProtocols = RemoteFile.GetDefaultProtocol();
                }
                else
                {
                    baseLocationAccessProtocols = RemoteFile.GetDefaultProtocol(baseLocation);
                }
            }

            string validFolderPath;
            if (FilePathUtility.ValidateDirectoryPath(baseLocation, out validFolderPath) == FilePathUtility.PathValidationResult.IsValid
                && string.Equals(baseLocation, validFolderPath, StringComparison.OrdinalIgnoreCase))
            {
                manifest.BaseLocation = baseLocation;
                manifest.BaseLocationAccessProtocols = baseLocationAccessProtocols;
                _Logger.Debug(@"'baseLocation' is a valid folderPath with value: [" + baseLocation + @"]");
                return true;
            }

            _Logger.Debug(@"'baseLocation' is not a valid folderPath with value: [" + baseLocation + @"]");
            return false;
        }

        /// <summary>
        /// A valid local directory wins; otherwise RemoteFile.baseDownloadLocation is used, with
        /// the manifest value only when the two are already equal, so the non-directory outcome
        /// always has that value. Protocols come from the manifest, which CheckBaseLocationIsDir
        /// may just have updated.
        /// </summary>
        public static Uri ComputeBaseLocationURI(CatalogInfo catalogInfo)
        {
            string baseLocationAccessProtocols;
            string baseLocation;

            if (CheckBaseLocationIsDir(catalogInfo.Manifest, catalogInfo.LocalCatalogPath))
            {
                baseLocation = catalogInfo.Manifest.BaseLocation;
            }
            else if (!RemoteFile.baseDownloadLocation.Equals(catalogInfo.Manifest.BaseLocation))
            {
                baseLocation = RemoteFile.baseDownloadLocation;
            }
            else
            {
                baseLocation = catalogInfo.Manifest.BaseLocation;
            }
            baseLocationAccessProtocols = catalogInfo.Manifest.BaseLocationAccessProtocols;
            _Logger.Debug(@"'baseLocation' attribute is computed to [" + baseLocation + @"], and 'baseLocationAccessProtocol' is computed to [" + baseLocationAccessProtocols + @"]");
            return MakeBaseLocationUri(baseLocation, baseLocationAccessProtocols);
        }

        /// <summary>
        /// Looser check used before a custom catalog is accepted: the hard-coded download host
        /// counts as valid at once, an empty base location falls back to the catalog's folder, and
        /// otherwise the directory must validate to the same text. Unlike CheckBaseLocationIsDir it
        /// never changes the manifest.
        /// </summary>
        public static bool IsBaseLocationAValidDirectory(string baseLocation, string localCatalogPath)
        {
            // If this is the DCU on-prem use case, initial check is only to see if the download location is not empty,null or whitespace.
            if ("downloads.vendor.example".Equals(baseLocation))
            {
                _Logger.Debug(@"'baseLocation' is a valid with value: [" + baseLocation + @"]");
                return true;
            }
            if (string.IsNullOrEmpty(baseLocation))
            {
                baseLocation = Path.GetDirectoryName(localCatalogPath);
            }
            string validFolderPath;
            if (FilePathUtility.ValidateDirectoryPath(baseLocation, out validFolderPath) == FilePathUtility.PathValidationResult.IsValid
                && string.Equals(baseLocation, validFolderPath, StringComparison.OrdinalIgnoreCase))
            {
                _Logger.Debug(@"'baseLocation' is a valid folderPath with value: [" + baseLocation + @"]");
                return true;
            }

            _Logger.Debug(@"'baseLocation' is not a valid folderPath with value: [" + baseLocation + @"]");
            return false;
        }

        /// <summary>
        /// Stores the newer timestamp into ServiceCfg.CatalogTimestamp, so a second call with the
        /// same manifest returns false; equal or older timestamps never count as new.
        /// </summary>
        private static bool CheckIfNewCatalog(DupCatalogManifest manifest)
        {
            DateTime catalogTimestamp = manifest.Timestamp;

            if (DateTime.Compare(ServiceCfg.CatalogTimestamp, catalogTimestamp) < 0)
            {
                ServiceCfg.CatalogTimestamp = catalogTimestamp;
                return true; 
            }
            return false;
        }

        /// <summary>
        /// Starts the executable with no arguments, passing EXECUTION_TIMEOUT and the other factory
        /// flags as given, and reads ExitCode right after Start.
        /// </summary>
        private static int InvokeSACB(string executablePath)
        {
            IExecutionOperation executionOperation = null;
            executionOperation = ExecutionFactory.CreateExecution(executablePath, string.Empty, true, false,
                null, false, false, EXECUTION_TIMEOUT);
            executionOperation.Start();
            
            return executionOperation.ExitCode;
        }

        /// <summary>
        /// Valid only when the configured value names an existing file with a .exe extension, in
        /// any case, that passes the vendor signature check; every other case is logged and returns
        /// false.
        /// </summary>
        private static bool CheckIfValidNotificationExecutable(string executablePath)
        {
            bool isValid = true;

            if (string.IsNullOrWhiteSpace(executablePath))
            {
                _Logger.Info("SACB Notification URI registry is empty. Catalog change status won't be sent.");
                isValid = false;
            }
            else if (File.Exists(executablePath) && (Path.GetExtension(executablePath).Equals(EXE_EXTENSION, StringComparison.InvariantCultureIgnoreCase)))
            {
                if(!VerificationWrapper.SafeIsTorritixSigned(executablePath))
                {
                    _Logger.Info("Executable provided in SACB Notification URI registry path is not Torritix Signed. Catalog change status won't be sent.");
                    isValid = false;
                }
            }
            else
            {
                _Logger.Info("Incorrect SACB Notification URI registry value. Catalog change status won't be sent.");
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// The ISV catalog paths all sit in an IsvCatalog subfolder of the temp path, with file
        /// names taken from Models.IsvCatalog.
        /// </summary>
        public static string LocalTempIsvCatalogExtractionDirectory
        {
            get { return Path.Combine(FilePathUtility.TempPath, "IsvCatalog"); }
        }

        public static string LocalIsvCatalogCabFilePath
        {
            get { return Path.Combine(LocalTempIsvCatalogExtractionDirectory, Models.IsvCatalog.CabFile); }
        }

        public static string LocalIsvCatalogXmlFilePath
        {
            get { return Path.Combine(LocalTempIsvCatalogExtractionDirectory, Models.IsvCatalog.XmlFile); }
        }

        public static Uri IsvCatalogCabUri()
        {
            return new Uri(PdkCatalog.CatalogFolderUrl + Models.IsvCatalog.CabFile);
        }

        /// <summary>
        /// Downloads the ISV CAB and extracts its XML, returning the XML path or an empty string.
        /// No signature or hash check is made here and no flags go on results; exceptions from the
        /// download are not caught.
        /// </summary>
        public static string GetIsvCatalog(string appName, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken, null);

            var isvCabUri = IsvCatalogCabUri();
            string isvCabLocalLocation = LocalIsvCatalogCabFilePath;
            if (!RemoteFile.Download(appName, isvCabUri, isvCabLocalLocation, proxy, cancellationToken, false,null, false))
            {
                _Logger.Warn(string.Format("Failed to download ISV catalog CAB file [{0}]", isvCabUri));
                return string.Empty;
            }

            if (!RemoteFile.ExtractSingleFileFromCab(isvCabLocalLocation, LocalIsvCatalogXmlFilePath))
            {
                _Logger.Warn("Failed to extract file [" + LocalIsvCatalogXmlFilePath + "] from ISV catalog CAB file [" + isvCabLocalLocation + "]");
                return string.Empty;
            }

            return LocalIsvCatalogXmlFilePath;
        }
        public static string LocalPrecedenceCatalogPath
        {
            get { return Path.Combine(FilePathUtility.TempPath, Models.PrecedenceCatalog.CabFileName); }
        }

        public static string LocalPrecedenceCatalogXmlFile
        {
            get { return Path.Combine(FilePathUtility.TempPath, Models.PrecedenceCatalog.XmlFileName); }
        }

        /// <summary>
        /// True as soon as the extracted precedence XML exists, whether it came from this run or an
        /// earlier one.
        /// </summary>
        public static bool IsPrecendenceCatalogCabExtracted
        {
            get { return File.Exists(LocalPrecedenceCatalogXmlFile); }

        }

        /// <summary>
        /// Fetches the precedence catalog from the first usable configured path or the default
        /// remote CAB, checks it with Helper.IsFileDelligned and extracts it to the fixed temp XML.
        /// Download problems only set flags; extraction is still tried, and the XML path is
        /// returned whenever that file exists afterwards.
        /// </summary>
        public static string GetPrecedenceCatalog(ExtendedApplicableUpdatesData results, string appName, ProxyInfo proxy, CancellationToken cancellationToken)
        {
            Updates.AbortIfCanceled(appName, cancellationToken, null);
            string path = GetRegistryCatalogPath() ?? Models.PrecedenceCatalog.RemoteCabLocation;
            var isRemote =  RemoteFile.IsValidUri(path);

            try
            {
                // For a local path !isRemote is true, so no download is attempted and this branch
                // records the failure flag and diagnostic; extraction below then reads the local
                // file directly.
                if (!isRemote ||
                    !RemoteFile.Download(appName, new Uri(path), LocalPrecedenceCatalogPath, proxy, cancellationToken, false))
                {
                    string warning = "Failed to download precedence catalog: " + path;
                    _Logger.Warn(warning);
                    results.AddDiagnosticMessage(warning);
                    results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PrecedenceCatalogFailure);
                }

                Updates.AbortIfCanceled(appName, cancellationToken, null);

                // A false result from IsFileDelligned returns empty before extraction; it is given
                // the local CAB path and whether the source was remote.
                if (!Helper.IsFileDelligned(LocalPrecedenceCatalogPath, results, isRemote))
                {
                    return String.Empty;
                }
            }
            catch (Exception e)
            {
                _Logger.Warn("Failed to download precedence catalog: " + path + " - " + e.Message, e);
                results.AddDiagnosticMessage(e.Message);
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PrecedenceCatalogFailure);
            }

            ExtractPrecedenceCatalog(results, isRemote, path);

            if (!IsPrecendenceCatalogCabExtracted)
            {
                return string.Empty;
            }

            return LocalPrecedenceCatalogXmlFile;
        }

        /// <summary>
        /// Returns the first configured precedence path that is a valid URI or an accessible file;
        /// inaccessible local entries are logged and skipped, and with none usable the default
        /// remote location is returned.
        /// </summary>
        private static string GetRegistryCatalogPath()
        {
            foreach (var path in (string[])Settings.General.PrecedencePath)
            {
                var isRemote = RemoteFile.IsValidUri(path);
                if (!FilePathUtility.CheckFileExists(path, exc => _Logger.Debug(exc.Message, exc)) && !isRemote)
                {

                    _Logger.Error("The service cannot access the precedence file location " + path + ".");
                    continue;
                }

                _Logger.Info("Precedence catalog specified: " + path);
                return path;
            }
            return Models.PrecedenceCatalog.RemoteCabLocation;
        }

        /// <summary>
        /// Picks the source: a local file that exists, or the CAB downloaded to the fixed temp path
        /// for remote sources. XML sources are copied and CAB sources extracted to the fixed XML
        /// path, replacing any previous XML; a source that already is that XML file is left alone.
        /// </summary>
        private static void ExtractPrecedenceCatalog(ExtendedApplicableUpdatesData results, bool isRemoteCatalogPath, string catalogSource)
        {
            bool exists = !isRemoteCatalogPath && File.Exists(catalogSource);
            bool downloaded = isRemoteCatalogPath && File.Exists(LocalPrecedenceCatalogPath);
            string catalogPath = exists ? catalogSource : LocalPrecedenceCatalogPath;

            if (!exists && !downloaded)
            {
                _Logger.Error("Could not download or find catalog at: " + catalogSource);
                return;
            }
            
            // Paths are upper-cased before comparing, so a source that differs from the
            // destination only in letter case is seen as the same file, and the return keeps the
            // delete below from removing its own source.
            var catalogFilePath = Path.GetFullPath(catalogPath).ToUpperInvariant();
            var destinationFilePath = Path.GetFullPath(LocalPrecedenceCatalogXmlFile).ToUpperInvariant();

            if (catalogFilePath.Equals(destinationFilePath))
            {
                return;
            }

            if (File.Exists(LocalPrecedenceCatalogXmlFile))
            {
                File.Delete(LocalPrecedenceCatalogXmlFile);
            }

            if (string.Equals(Path.GetExtension(catalogPath)?.ToUpperInvariant(), ".XML"))
            {
                File.Copy(catalogPath, LocalPrecedenceCatalogXmlFile);
                _Logger.Info("Using precedence catalog: " + LocalPrecedenceCatalogXmlFile);
            }
            else if (RemoteFile.ExtractSingleFileFromCab(catalogPath, LocalPrecedenceCatalogXmlFile))
            {
                _Logger.Info("Using precedence catalog: " + LocalPrecedenceCatalogXmlFile);
            }
            else
            {
                string warning = "Failed to extract precedence catalog: " + catalogPath;
                _Logger.Warn(warning);
                results.AddDiagnosticMessage(warning);
                results.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.PrecedenceCatalogExtractFailure);
            }
        }
        /// <summary>
        /// Follows the same cache, location and download steps as GetIndexCatalog, but with no
        /// proxy, a default cancellation token that never signals, no clearing of index flags on
        /// success, and an extra log line when the DTUECatalogIndexPC index is used.
        /// </summary>
        public static String Downloadcatalog(String applicationName, ExtendedApplicableUpdatesData results)
        {
            string appName = applicationName;
            ProxyInfo proxyInfo = null;
            CancellationToken cancellationToken = new CancellationToken();
            
            Updates.AbortIfCanceled(appName, cancellationToken, null);

            _Logger.Debug("Getting Index Catalog");
            string indexCatalogPath = string.Empty;
            string indexCatalogXmlExtractPath = string.Empty;

            if (results.GetNMinusOneIndexCatalogInfo() || (Constants.Client.IsDCUorDCDMClient(appName) && Settings.General.EnableRingDeployment))
            {
                indexCatalogPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "DTUECatalogIndexPC.cab"));
                indexCatalogXmlExtractPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "DTUECatalogIndexPC.xml"));
            }
            else
            {
                indexCatalogPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.cab"));
                indexCatalogXmlExtractPath = Path.GetFullPath(Path.Combine(FilePathUtility.TempPath, "CatalogIndexPC.xml"));
            }

            if (File.Exists(indexCatalogXmlExtractPath))
            {
                var age = DateTime.Now - File.GetLastWriteTime(indexCatalogXmlExtractPath);
                if (age < ServiceCfg.Applicability.CacheTimeoutPeriod)
                {
                    _Logger.Debug(string.Format("Using the existing index catalog, age = {0}", age));
                    return indexCatalogXmlExtractPath;
                }
                else
                {
                    _Logger.Debug(string.Format("The existing index catalog has expired, age = {0}", age));
                }
            }

            string[] catalogLocations = new string[2] { PdkCatalog.CatalogFolderUrl, PdkCatalog.CpgAkamaiFolderUrl };
            foreach (var baseLocation in catalogLocations)
            {
                Uri uri;
                if (results.GetNMinusOneIndexCatalogInfo() || (Constants.Client.IsDCUorDCDMClient(appName) && Settings.General.EnableRingDeployment))
                {
                    uri = new Uri(baseLocation + "DTUECatalogIndexPC.cab");
                    _Logger.Info("N-1 index catalog using");
                }
                else
                {
                    uri = new Uri(baseLocation + "CatalogIndexPC.cab");
                }
                _Logger.Debug(string.Format("Attempting index catalog location = {0}", uri));

                if (DownloadVerifyAndExtractCab(results, appName, uri, true, indexCatalogPath, indexCatalogXmlExtractPath, proxyInfo, cancellationToken))
                {
                    return indexCatalogXmlExtractPath;
                }
            }

            _Logger.Warn("Unable to download, verify, or extract the index catalog.");
            results.AddFailedCatalog("CatalogIndexPC.cab");
            return string.Empty;
        }
        /// <summary>
        /// True when the previous catalog and the extract target share a file name, extension and
        /// case ignored, but the previous full path differs from the new location. Example:
        /// previous .../A/Cat.cab, new .../B/Cat.cab and extract path Cat.xml give true, so the
        /// cached Cat.xml is deleted; the same previous and new location give false.
        /// </summary>
        private static bool CompareCurrentCatalogFileNameToPlatformCatalogFromIndex(string previousCatalogPath, Uri systemCatalogLocation, string catalogExtractPath)
        {
            string previousCatalogFilenameWithoutExtension = Path.GetFileNameWithoutExtension(previousCatalogPath);
            string catalogInIndexFileNameWithouotExtension = Path.GetFileNameWithoutExtension(catalogExtractPath);

            if (previousCatalogFilenameWithoutExtension.Equals(catalogInIndexFileNameWithouotExtension, StringComparison.OrdinalIgnoreCase) && !previousCatalogPath.Equals(systemCatalogLocation.ToString(), StringComparison.OrdinalIgnoreCase))
                return true;
            
            return false;
        }
    }
}
