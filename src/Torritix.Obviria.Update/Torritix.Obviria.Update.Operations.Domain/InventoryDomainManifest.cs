/*
 * Updates an installed inventory collector from a catalog entry. A manifest cab is downloaded over
 * HTTPS, verified and extracted to the temp folder, and the version in its JSON is compared with
 * the last recorded one. Each manifest core file is then given a FileStatus by comparing it with
 * the install directory, and that status drives the rest. Either a full root cab or only the
 * changed files are staged under the temp copy of ServiceCfg.ICRootDir. SafeCopy then moves them
 * into place behind a backup, which it restores from if copying throws.
 */
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.XmlModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using FrameworkCore=Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// All members are static. The operations return an ICOperationInfo that carries a ReturnCode,
    /// a message and a byte count, so callers branch on ReturnCode.
    /// </summary>
    public class InventoryDomainManifest
    {
        /// <summary>
        /// flag for IC optimization.
        /// </summary>
        private static readonly object _optimizedICDownloadLockObject = new object();
        /// <summary>
        /// Backing value for IsOptimizedICDownloadEnabled; within this class it is read and written
        /// only under _optimizedICDownloadLockObject.
        /// </summary>
        private static bool _isOptimizedICDownloadEnabled = false;
        /// <summary>
        /// Both accessors lock the same object, so a set on one thread and a get on another are
        /// serialized. Nothing else in this class takes that lock.
        /// </summary>
        public static bool IsOptimizedICDownloadEnabled
        {
            get
            {
                lock (_optimizedICDownloadLockObject)
                {
                    return _isOptimizedICDownloadEnabled;
                }
            }
            set
            {
                lock (_optimizedICDownloadLockObject)
                {
                    _isOptimizedICDownloadEnabled = value;
                }
            }
        }
        #region SupportFile Download - IC optimization

        /// <summary>
        /// Repository and logger names passed to the static constructor, so every log line from
        /// this class goes to the log that is set up there.
        /// </summary>
        const string IC_LOGGER_REPO = "IC_LOGGER_REPO";
        const string IC_LOGGER = "InventoryDomainManifest";
        private static readonly Torritix.Obviria.Logger.ILog _ICLogger;

        /// <summary>
        /// Runs once, before any static member is first used, so _ICLogger is ready for every
        /// method below. The log file setup must come before GetNamedLogger asks for the logger in
        /// that repository. If either call throws, the runtime raises TypeInitializationException
        /// on every later use of the class.
        /// </summary>
        static InventoryDomainManifest()
        {
            ConfigureLogManager.ICLogFileSetup(IC_LOGGER_REPO, IC_LOGGER);
            _ICLogger = Torritix.Obviria.Logger.LogManager.GetNamedLogger(IC_LOGGER_REPO, IC_LOGGER);
        }
        /// <summary>
        /// The manifest cab is saved under this name in the temp folder and extracted into the temp
        /// folder itself. The JSON file named below must therefore sit at the root of the cab to be
        /// found at jsonLocalPath.
        /// </summary>
        const string IC_MANIFEST_CAB = "ICManifest.cab";
        const string IC_MANIFEST_JSON = "ICManifest.json";
        const string CAB_EXTENSION = ".cab";
        const string EXE_EXTENSION = ".exe";
        const string DLL_EXTENSION = ".dll";
        const string INI_EXTENSION = ".ini";

        /// <summary>
        /// Treats the up-to-date and demo-mode outcomes as success alongside Succeeded, because
        /// UpdateInventoryCollectorFromCatalogManifest returns those codes when it has nothing to
        /// do. Every other code counts as failure, including InValidArguments for a null catalog.
        /// </summary>
        public static bool IsSuccessfulReturnCode(ReturnCode returnCode)
        {
            return returnCode == ReturnCode.Succeeded ||
            returnCode == ReturnCode.InventoryCollectorUptodate ||
            returnCode == ReturnCode.DemoModeEnabled;
        }

        /// <summary>
        /// Runs one update: it checks demo mode and the catalog, compares versions, stops the
        /// running collector, fetches and parses the manifest, classifies core files, stages them,
        /// and installs them with SafeCopy. The first failing step's ICOperationInfo is returned
        /// unchanged, and other exceptions become Failed. On success, DownloadSize is the manifest
        /// cab's length plus whatever the staging step reports.
        /// </summary>
        public static ICOperationInfo UpdateInventoryCollectorFromCatalogManifest
            (string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, Models.PdkCatalog catalog)
        {
            string message = String.Empty;
            long downloadSize = 0;
            try
            {
                _ICLogger.Info("--------------------------------Optimized IC download starts------------------------------------ ");
                Updates.AbortIfCanceled(appName, cancellationToken);

                //Do not update in demo mode
                if (ServiceCfg.DemoMode.IsEnabled)
                {
                    message = "Inventory collector will not be updated in demo mode.";
                    _ICLogger.Debug(message);
                    return GetICOperationInfo(ReturnCode.DemoModeEnabled, message);
                }

                if (catalog == null)
                {
                    message = "No inventory component present in Index Catalog. Inventory collector will not be updated.";
                    _ICLogger.Warn(message);
                    return GetICOperationInfo(ReturnCode.InValidArguments, message);
                }

                _ICLogger.Info("Checking for updated inventory collector");


                // Only a strictly greater catalog version continues. For example, catalog 5.2
                // against a recorded 5.2 does not compare as greater, so
                // InventoryCollectorUptodate is returned before anything is stopped or downloaded.
                if (LegacyDCU.Common.Versioning.VersionCompare(catalog.Version.ToString(), ServiceCfg.LastICVersion) != LegacyDCU.Common.VersionCompareResult.VersionGreater)
                {
                    message = $"Inventory collector already up-to-date with version {ServiceCfg.LastICVersion}";
                    _ICLogger.Info(message);
                    return GetICOperationInfo(ReturnCode.InventoryCollectorUptodate, message);
                }
                _ICLogger.Info("Newer version of inventory collector is detected.");

                // Reached only when an update is due, and placed before any download. The running
                // collector is therefore already stopped even if a later step fails or the
                // manifest turns out not to be newer.
                InventoryDomain.KillInventoryCollectorAndItsChildren();

                #region Download IC Manifest from URL
                // A malformed ICManifestSourceURL makes the Uri constructor throw, and the general
                // catch turns that into ReturnCode.Failed.
                Uri uri = new Uri(catalog.ICManifestSourceURL);
                _ICLogger.Info($"Downloading ICManifest JSON from {uri}");
                string downloadPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, IC_MANIFEST_CAB);
                string jsonLocalPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, IC_MANIFEST_JSON);
                // Combining a single element yields TempPath itself, so the cab extracts into the
                // temp root, which is where jsonLocalPath expects the JSON.
                string extractPath = Path.Combine(new String[]
                    {
                        FrameworkCore.Utility.FilePathUtility.TempPath,
                    });
                // Passing size 0 with SizeCalculatedfromPayload true makes the reported size the
                // downloaded file's real length. The catalog's hash dictionary verifies the cab.
                // Because the last flag is false and .cab files are signature-checked, the cab
                // must also carry a Torritix signature before it is extracted.
                var ICManifestValues = DownloadVerifyExtract(
                                                 appName,
                                                 proxyInfo,
                                                 cancellationToken,
                                                 uri,
                                                 downloadPath,
                                                 0,
                                                 catalog.HashDictionaryManifest,
                                                 extractPath,
                                                 true, //SizeCalculatedfromPayload
                                                 true, //CabExtractionRequired
                                                 false//isSignedButNotTorritixSigned
                                                 );
                // Any non-success from the helper, such as InvalidProtocol, ChecksumFailed or
                // ExtractionFailed, is passed straight back so the caller sees the exact cause.
                if (ICManifestValues.ReturnCode != ReturnCode.Succeeded)
                {
                    _ICLogger.Error(ICManifestValues.Message);
                    return ICManifestValues;
                }

                // Running total that the final success result reports; the staging steps below add
                // their own sizes to it.
                downloadSize += ICManifestValues.DownloadSize;

                // Check for ICManifest.json exists. Sometimes the Cab fails to download and the cab doesnt even hold the file.
                if (!Torritix.Obviria.FrameworkCore.Utility.FilePathUtility.CheckFileExists(jsonLocalPath))
                {
                    message = "ICManifest.json does not exist for file " + jsonLocalPath;
                    _ICLogger.Error(message);
                    return GetICOperationInfo(ReturnCode.DownloadFailed, message);
                }
                #endregion Download IC Manifest from URL


                #region Deserialize JSON to Get ICManifest object
                // Reads the whole JSON into memory. Malformed JSON throws from the deserializer
                // and ends up as ReturnCode.Failed in the general catch.
                ICManifest ICManifestObj = JsonConvert.DeserializeObject<ICManifest>(File.ReadAllText(jsonLocalPath));
                #endregion Deserialize JSON to Get ICManifest object

                #region Check Version against the last version of IC 
                // When deserialization yields null, this whole block is skipped and control goes
                // to the final success return, with only the manifest size counted.
                if (ICManifestObj != null)
                {

                    // A second check, this time on the manifest's own version. A newer catalog
                    // whose ManifestVersion is not greater than ServiceCfg.LastICVersion still
                    // returns InventoryCollectorUptodate, although the collector was already
                    // stopped above.
                    if (LegacyDCU.Common.Versioning.VersionCompare(ICManifestObj.ManifestVersion, ServiceCfg.LastICVersion) != LegacyDCU.Common.VersionCompareResult.VersionGreater)
                    {
                        message = $"IC Manifest already up-to-date with version {ServiceCfg.LastICVersion}";
                        _ICLogger.Info(message);
                        return GetICOperationInfo(ReturnCode.InventoryCollectorUptodate, message);
                    }
                    #endregion Check Version against the last version of IC 

                    #region Successfully Parsed ICManifest JSON

                    // Sets the shared ServiceCfg values with edge slashes stripped; for example, a
                    // RootDir of \App\ becomes App. They must be set here because
                    // FreshRootICDownload, UpdateDownload and SafeCopy build the temp staging path
                    // from ServiceCfg.ICRootDir, and UpdateDownload also builds its per-file URIs
                    // from it.
                    ServiceCfg.ICRootDir = SanitizeRelativePaths(ICManifestObj.RootDir);
                    ServiceCfg.ICHostExecutablePath = Path.Combine(ServiceCfg.ICRootDir, SanitizeRelativePaths(ICManifestObj.HostExePath));

                    #region Update CoreFile.FileStatus field based  ICManifestObj.RootDir directory
                    // Must run before the logging, the size sum and the staging steps below, all
                    // of which read the FileStatus values it sets. It also appends ToBeDeleted
                    // entries to CoreFiles for installed files the manifest does not list.
                    var result = UpdatingTheFileStatusOfEachFileInCoreFiles(ICManifestObj);
                    if (result.ReturnCode != ReturnCode.Succeeded)
                    {
                        return result;
                    }
                    #endregion

                    _ICLogger.Debug($"Version: {ICManifestObj.ManifestVersion}, RootDir: {ServiceCfg.ICRootDir}, ReleaseType: {ICManifestObj.ReleaseType}");
                    _ICLogger.Debug("Core files status list: ");
                    foreach (var coreFile in ICManifestObj.CoreFiles)
                    {
                        _ICLogger.Debug($"~\\{coreFile.Destination}: {coreFile.FileStatus}");
                    }

                    #region Update InventoryCollector.exe files

                    Updates.AbortIfCanceled(appName, cancellationToken);

                    // Only the four listed release types download and copy anything. Any other
                    // value matches no case and falls through to the success log.
                    switch (ICManifestObj.ReleaseType)
                    {
                        case ReleaseType.RootIC:
                            {
                                // RootIC releases always stage the full package.
                                // FreshRootICDownload falls back to the catalog's executable when
                                // the manifest has no RootIC entry.
                                var freshRootICDownloadResult = FreshRootICDownload(appName, proxyInfo, cancellationToken, ICManifestObj, catalog);
                                if (freshRootICDownloadResult.ReturnCode != ReturnCode.Succeeded)
                                {
                                    _ICLogger.Error($"Fresh install/Root IC download failed with ReturnCode: {freshRootICDownloadResult.ReturnCode}, Message: {freshRootICDownloadResult.Message}");
                                    return freshRootICDownloadResult;
                                }
                                downloadSize += freshRootICDownloadResult.DownloadSize;
                                _ICLogger.Info("Fresh Root IC Download Verify and Extract was successfull");
                                Updates.AbortIfCanceled(appName, cancellationToken);
                                #region safe copy to C drive
                                // Installs from the temp staging directory into the install
                                // directory. It is reached only after staging succeeded, so a
                                // failed download leaves installed files untouched.
                                var safeCopyResult = SafeCopy(ICManifestObj);
                                if (safeCopyResult.ReturnCode != ReturnCode.Succeeded)
                                {
                                    _ICLogger.Error($"SafeCopy failed with ReturnCode: {safeCopyResult.ReturnCode}, Message: {safeCopyResult.Message}");
                                    return safeCopyResult;
                                }
                                _ICLogger.Info("SafeCopy was successfull");
                                #endregion safe copy to C drive

                                break;
                            }
                        case ReleaseType.Metadata:
                        case ReleaseType.Functional:
                        case ReleaseType.Security:
                            {
                                // Sums Size over the files that would need downloading. Example:
                                // changed files of 4, 6 and 10 MB give 20 MB; with an 18 MB RootIC
                                // the full package is smaller and is fetched instead. In Metadata
                                // releases, non-.ini files were marked NoChange and add nothing. A
                                // null CoreFiles list counts as 0.
                                var partialICSizeToDownload = ICManifestObj?.CoreFiles?.Where(file => file.FileStatus == FileStatus.NewlyAdded || file.FileStatus == FileStatus.Modified).Sum(file => file.Size) ?? 0;
                                // A missing RootIC also takes this branch, where
                                // FreshRootICDownload then falls back to the catalog executable.
                                if (ICManifestObj.RootIC == null || ICManifestObj.RootIC.Size <= partialICSizeToDownload)
                                {
                                    _ICLogger.Info("Partial IC files download size is greater than or equal to the full IC. Hence Full IC will be downloaded instead of the parital IC files");
                                    _ICLogger.Info($"RootIC size: {ICManifestObj?.RootIC?.Size}; PartialICSizeToDownload: {partialICSizeToDownload}");
                                    var freshRootICDownloadResult = FreshRootICDownload(appName, proxyInfo, cancellationToken, ICManifestObj, catalog);
                                    if (freshRootICDownloadResult.ReturnCode != ReturnCode.Succeeded)
                                    {
                                        _ICLogger.Error($"Fresh install/Root IC download failed with ReturnCode: {freshRootICDownloadResult.ReturnCode}, Message: {freshRootICDownloadResult.Message}");
                                        return freshRootICDownloadResult;
                                    }
                                    downloadSize += freshRootICDownloadResult.DownloadSize;
                                    _ICLogger.Info("Fresh Root IC Download was successfull");
                                }
                                else
                                {
                                    _ICLogger.Info("Individual/partial IC files to be downloaded");
                                    // Stages only the changed files, reusing any already in the
                                    // staging directory whose hash matches.
                                    var updateDownloadResult = UpdateDownload(appName, proxyInfo, cancellationToken, ICManifestObj, catalog);
                                    if (updateDownloadResult.ReturnCode != ReturnCode.Succeeded)
                                    {
                                        _ICLogger.Error($"UpdateDownload failed with ReturnCode: {updateDownloadResult.ReturnCode}, Message: {updateDownloadResult.Message}");
                                        return updateDownloadResult;
                                    }
                                    downloadSize += updateDownloadResult.DownloadSize;
                                    _ICLogger.Info("UpdateDownload was successfull");

                                }
                                // Last cancellation check before SafeCopy begins changing the
                                // install directory.
                                Updates.AbortIfCanceled(appName, cancellationToken);

                                #region safe copy to C drive
                                var safeCopyResult = SafeCopy(ICManifestObj);
                                if (safeCopyResult.ReturnCode != ReturnCode.Succeeded)
                                {
                                    _ICLogger.Error($"SafeCopy failed with ReturnCode: {safeCopyResult.ReturnCode}, Message: {safeCopyResult.Message}");
                                    return safeCopyResult;
                                }
                                _ICLogger.Info("SafeCopy was successfull");
                                #endregion safe copy to C drive
                                break;
                            }
                    }
                    _ICLogger.Info("Inventory collector updated successfully");
                    #endregion Successfully Parsed ICManifest JSON
                    #endregion
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown rather than reported as Failed, so the caller can tell
                // a stop request from an error. The finally block still writes the end marker.
                throw;
            }
            catch (Exception ex)
            {
                // Formatting the exception itself puts its type, message and stack trace into the
                // returned message.
                message = string.Format("Error updating inventory collector, '{0}'", ex);
                _ICLogger.Error(message);
                return GetICOperationInfo(ReturnCode.Failed, message);
            }
            finally
            {
                _ICLogger.Info("--------------------------------Optimized IC download ends------------------------------------ ");

            }
            message = "Inventory collector updated.";

            return GetICOperationInfo(ReturnCode.Succeeded, message, downloadSize);
        }

        /// <summary>
        /// Stages the complete collector. It downloads the RootIC cab from BaseLocation plus
        /// RootIC.Source into the temp folder, checks its hash and Torritix signature, and extracts
        /// it into the temp copy of ServiceCfg.ICRootDir, which is the directory SafeCopy copies
        /// from. The reported size is the manifest's RootIC.Size rather than a measured one, and a
        /// success carries an empty message. Any exception inside the try becomes DownloadFailed.
        /// </summary>
        public static ICOperationInfo FreshRootICDownload(
            string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken,
            ICManifest icManifest, Models.PdkCatalog inventoryComponent)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            string message = string.Empty;

            try
            {
                // Without a RootIC entry there is no cab to fetch, so the collector executable
                // named in the catalog is downloaded instead.
                if (icManifest.RootIC == null)
                    return DownloadICIndexCatalog(appName, proxyInfo, cancellationToken, inventoryComponent);

                #region Download ICManifest ICFilesDiff RootIC.cab file
                // Joins the parts with single slashes. For example, a BaseLocation ending in /ic
                // and a Source of pkg/Root.cab give a URI ending in /ic/pkg/Root.cab.
                Uri uri = CreateUri(new Uri(icManifest.BaseLocation), icManifest.RootIC.Source);
                string downloadPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, SanitizeRelativePaths(icManifest.RootIC.FileName));
                _ICLogger.Info($"Downloading the RootIC {uri}");
                // Same temp staging directory that SafeCopy reads from, so extracted files must
                // sit at the paths given by each CoreFile.Destination.
                string extractPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir));
                var ICFilesDiffValues = DownloadVerifyExtract(
                                                 appName,
                                                 proxyInfo,
                                                 cancellationToken,
                                                 uri,
                                                 downloadPath,
                                                 icManifest.RootIC.Size,
                                                 icManifest.RootIC.FileHash,
                                                 extractPath,
                                                 false, //SizeCalculatedfromPayload
                                                 true, //CabExtractionRequired
                                                 false//isSignedButNotTorritixSigned
                                                 );
                if (ICFilesDiffValues.ReturnCode != ReturnCode.Succeeded)
                {
                    _ICLogger.Error(ICFilesDiffValues.Message);
                    return ICFilesDiffValues;
                }
                _ICLogger.Info(ICFilesDiffValues.Message);
                return GetICOperationInfo(ReturnCode.Succeeded, message, ICFilesDiffValues.DownloadSize);
                #endregion

            }
            catch (Exception ex)
            {
                message = $"Exception occured: {ex}";
                _ICLogger.Error(message);
                return GetICOperationInfo(ReturnCode.DownloadFailed, message);
            }

        }

        /// <summary>
        /// Stages the changed files for a partial release. If a diff cab is listed and at least one
        /// file is NewlyAdded or Modified, the cab is fetched and extracted into the staging
        /// directory first. Then each changed file is checked there and downloaded individually
        /// only if it is missing or fails its hash. A failed diff cab is not returned, because the
        /// per-file loop fetches whatever the cab did not supply. The first failed individual
        /// download ends the method with that result.
        /// </summary>
        public static ICOperationInfo UpdateDownload(
            string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken,
            ICManifest icManifest, Models.PdkCatalog inventoryComponent)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            string message = string.Empty;
            long downloadSize = 0;
            var releaseType = icManifest.ReleaseType;
            try
            {
                #region Download ICManifest ICFilesDiff
                // Deferred query: Count() below and the foreach each re-run the filter over
                // CoreFiles, so both see the statuses set during classification.
                var overallCoreFilesForDownload = icManifest?.CoreFiles?.Where(file => file.FileStatus == FileStatus.NewlyAdded || file.FileStatus == FileStatus.Modified) ?? new List<CoreFile>();

                if (icManifest.ICFilesDiff != null && overallCoreFilesForDownload.Count() > 0)
                {
                    Uri uri = CreateUri(new Uri(icManifest.BaseLocation), icManifest.ICFilesDiff.Source);
                    string downloadPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, SanitizeRelativePaths(icManifest.ICFilesDiff.Destination));
                    _ICLogger.Info($"Downloading the ICFilesDiff {uri}");
                    string extractPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir));
                    var ICFilesDiffValues = DownloadVerifyExtract(
                                                     appName,
                                                     proxyInfo,
                                                     cancellationToken,
                                                     uri,
                                                     downloadPath,
                                                     icManifest.ICFilesDiff.Size,
                                                     icManifest.ICFilesDiff.FileHash,
                                                     extractPath,
                                                     false, //SizeCalculatedfromPayload
                                                     true, //CabExtractionRequired
                                                     false//isSignedButNotTorritixSigned
                                                     );
                    if (ICFilesDiffValues.ReturnCode == ReturnCode.Succeeded)
                    {

                        _ICLogger.Info("ICFilesDiff downloaded successfully");
                        downloadSize += ICFilesDiffValues.DownloadSize;
                    }
                }
                #endregion

                foreach (CoreFile file in overallCoreFilesForDownload)
                {
                    _ICLogger.Info($"Current file in download process: {file.Destination}");
                    // Individual files are fetched from BaseLocation/ICRootDir/Source on the
                    // server. Uri resolution treats a part that starts with a slash as
                    // host-absolute, so Source has to be relative.
                    Uri uri = CreateUri(new Uri(icManifest.BaseLocation), ServiceCfg.ICRootDir, file.Source);
                    // Files are staged by Destination under the temp root directory, the same
                    // place the diff cab extracted to. Files the cab already supplied are
                    // therefore found by the existence check below.
                    string downloadPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir), SanitizeRelativePaths(file.Destination));
                    // Metadata releases stage only .ini files. Any other changed file under a
                    // Metadata manifest is skipped here, even if classification had marked it.
                    if (releaseType == ReleaseType.Metadata && !FrameworkCore.Utility.FilePathUtility.ExtensionMatch(Path.GetExtension(downloadPath), INI_EXTENSION))
                    {
                        continue;
                    }
                    switch (file.FileStatus)
                    {
                        case FileStatus.NewlyAdded:
                        case FileStatus.Modified:
                            {
                                if (FrameworkCore.Utility.FilePathUtility.CheckFileExists(downloadPath))
                                {
                                    _ICLogger.Info("File already exists " + downloadPath);
                                    // Checks the hash only, with no signature check. On a
                                    // mismatch, the verifier's default deleteOnFailure already
                                    // tries to delete the file, which is why the delete below
                                    // first checks that it still exists. A file that matches, such
                                    // as one just extracted from the diff cab, is kept and not
                                    // downloaded again.
                                    var result = VerifyFileIntegrityWithLockRemoval(downloadPath, file.FileHash, true);
                                    if (result.ReturnCode == ReturnCode.Succeeded)
                                    {
                                        _ICLogger.Info("Retaining the file " + downloadPath + " as it passed the hash check");
                                        continue;
                                    }
                                    else
                                    {
                                        _ICLogger.Error("Deleting the file " + downloadPath + " as hash check failed");
                                        if (File.Exists(downloadPath))
                                        {
                                            File.Delete(downloadPath);
                                        }
                                    }
                                }


                                _ICLogger.Info($"Downloading the file {uri}");
                                string extractPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, SanitizeRelativePaths(ServiceCfg.ICRootDir));
                                // Individual files are not extracted. The final flag switches
                                // signature checking for .exe, .dll and .cab files to any valid CA
                                // instead of the Torritix signature required for the cabs. Other
                                // extensions get only the hash check.
                                var downloadValues = DownloadVerifyExtract(
                                                                                                appName,
                                                                                                proxyInfo,
                                                                                                cancellationToken,
                                                                                                uri,
                                                                                                downloadPath,
                                                                                                file.Size,
                                                                                                file.FileHash,
                                                                                                extractPath,
                                                                                                false, //SizeCalculatedfromPayload
                                                                                                false, //CabExtractionRequired
                                                                                                true //isSignedButNotTorritixSigned
                                                                                                );
                                // Stops at the first failed file. Files already staged stay on
                                // disk and pass the hash check on a later run, so they are not
                                // fetched again.
                                if (downloadValues.ReturnCode != ReturnCode.Succeeded)
                                {
                                    _ICLogger.Error(downloadValues.Message);
                                    return downloadValues;
                                }
                                downloadSize += downloadValues.DownloadSize;
                                break;
                            }
                    }
                    _ICLogger.Info("Download successful");
                }
            }
            catch (Exception ex)
            {
                message = $"Exception occured: {ex}";
                _ICLogger.Error(message);
                return GetICOperationInfo(ReturnCode.DownloadFailed, message);
            }
            message = $"IC files downloaded successfully. Total Size downloaded: {downloadSize}";
            _ICLogger.Info(message);
            return GetICOperationInfo(ReturnCode.Succeeded, message, downloadSize);

        }

        /// <summary>
        /// Fallback staging used when the manifest has no RootIC: InventoryDomain.DownloadLatestIC
        /// saves the catalog's collector as InvColPC.exe in the temp folder. The result reports no
        /// download size. A failure is logged at Info level and returned as DownloadFailed.
        /// </summary>
        public static ICOperationInfo DownloadICIndexCatalog(string appName, ProxyInfo proxyInfo,
            CancellationToken cancellationToken, Models.PdkCatalog inventoryComponent)
        {
            _ICLogger.Info("RootICSource is missing, downloading the original InvColPC.exe");
            var localPath = Path.Combine(FrameworkCore.Utility.FilePathUtility.TempPath, SanitizeRelativePaths("InvColPC.exe"));
            if (!InventoryDomain.DownloadLatestIC(appName, proxyInfo, cancellationToken, inventoryComponent, localPath, _ICLogger))
            {
                string returnMessage = "Download of IC failed";
                _ICLogger.Info(returnMessage);
                return GetICOperationInfo(ReturnCode.DownloadFailed, returnMessage);
            }
            string message = "Download Extract Verify operation successful";

            return GetICOperationInfo(ReturnCode.Succeeded, message);
        }

        /// <summary>
        /// Sets FileStatus on every manifest entry by comparing it with the installed collector
        /// directory, then adds a ToBeDeleted entry for each installed file the manifest does not
        /// list. Security releases mark every file Modified or NewlyAdded by existence alone, so
        /// all of them are replaced. Functional releases compare hashes. RootIC matches no case, so
        /// those statuses stay as deserialized. Exceptions inside the try, including a null
        /// CoreFiles list, return FileStatusUpdationFailed with the exception message.
        /// </summary>
        public static ICOperationInfo UpdatingTheFileStatusOfEachFileInCoreFiles(ICManifest icManifest)
        {
            // The installed directory, which is also the destination SafeCopy copies into. It is
            // obtained outside the try, so an exception here reaches the caller.
            string localRootDirPath = Models.InventoryCollector.GetNewInventoryDirectory();
            var coreFiles = icManifest.CoreFiles;
    
            try
            {
                foreach (var file in coreFiles)
                {
                    string LocalFilePath = Path.Combine(localRootDirPath, SanitizeRelativePaths(file.Destination));
                    switch (icManifest.ReleaseType)
                    {
                        case ReleaseType.Security:
                            {
                                if (FrameworkCore.Utility.FilePathUtility.CheckFileExists(LocalFilePath))
                                {
                                    file.FileStatus = FileStatus.Modified;
                                }
                                else
                                {

                                    file.FileStatus = FileStatus.NewlyAdded;
                                }
                                break;
                            }
                        case ReleaseType.Functional:
                            {

                                UpdateStatusForRelTypeFunctionalOrINIFiles(LocalFilePath, file);
                                break;
                            }
                        case ReleaseType.Metadata:
                            {

                                // For Metadata releases only .ini files are compared. Everything
                                // else becomes NoChange, so it is neither downloaded nor copied.
                                if (!FrameworkCore.Utility.FilePathUtility.ExtensionMatch(Path.GetExtension(LocalFilePath), INI_EXTENSION))
                                {
                                    file.FileStatus = FileStatus.NoChange;
                                }
                                else
                                {
                                    UpdateStatusForRelTypeFunctionalOrINIFiles(LocalFilePath, file);
                                }
                                break;
                            }
                    }
                }

                // Second pass to find installed files the manifest does not list. Example: with
                // root X, an installed X\logs\old.txt becomes \logs\old.txt once the root is
                // removed, then logs\old.txt after sanitizing; if no Destination equals it, a
                // ToBeDeleted entry is added. The comparison is ordinal and case-sensitive, so
                // Bin\a.dll in the manifest does not match an installed bin\a.dll. Forward and
                // back slashes do not match each other either.
                if (Directory.Exists(localRootDirPath))
                {
                    var allFilesUnderICApp = Directory.GetFiles(localRootDirPath, "*.*", SearchOption.AllDirectories);
                    foreach (var appfile in allFilesUnderICApp)
                    {
                        bool IsPresent = false;
                        foreach (var file in coreFiles)
                        {
                            if (string.Equals(SanitizeRelativePaths(appfile.Replace(localRootDirPath, "")), SanitizeRelativePaths(file.Destination)))
                            {
                                IsPresent = true;
                                break;
                            }
                        }
                        if (!IsPresent)
                        {
                            _ICLogger.Info("Marking the FileStatus of " + appfile + " as ToBeDeleted");
                            // Adding to CoreFiles does not disturb enumeration, because the inner
                            // loop over it has already ended and the outer loop walks the
                            // directory listing. The entry has no source and size 0. BackupFiles,
                            // SafeCopy and RestoreFiles act on it through its Destination.
                            coreFiles.Add(new CoreFile
                            {
                                FileName = Path.GetFileName(appfile),
                                Source = String.Empty,
                                Destination = SanitizeRelativePaths(appfile.Replace(localRootDirPath, "")),
                                Size = 0,
                                FileStatus = FileStatus.ToBeDeleted
                            });
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                return GetICOperationInfo(ReturnCode.FileStatusUpdationFailed, ex.Message);
            }
            string message = "File status updated successfully.";
            return GetICOperationInfo(ReturnCode.Succeeded, message);
        }
        /// <summary>
        /// Compares an installed file's hash without deleting it, since deleteOnFailure is false. A
        /// missing file gives NewlyAdded, any verification failure gives Modified, and a match
        /// gives NoChange. An empty hash dictionary counts as a failure, so the file is marked
        /// Modified. A null dictionary throws, which aborts classification with
        /// FileStatusUpdationFailed.
        /// </summary>
        public static void UpdateStatusForRelTypeFunctionalOrINIFiles(string localFilePath, CoreFile coreFile)
        {
            if (!FrameworkCore.Utility.FilePathUtility.CheckFileExists(localFilePath))
            {
                coreFile.FileStatus = FileStatus.NewlyAdded;
            }
            else
            {
                var ICOperationInfoResult = VerifyFileIntegrityWithLockRemoval(localFilePath, coreFile.FileHash, true, false);
                if (ICOperationInfoResult.ReturnCode != ReturnCode.Succeeded)
                {
                    coreFile.FileStatus = FileStatus.Modified;
                }
                else
                {
                    coreFile.FileStatus = FileStatus.NoChange;
                }
            }
        }

        /// <summary>
        /// Moves staged files into the installed directory in three phases. First it backs up every
        /// Modified or ToBeDeleted file to a temp backup directory. Then it deletes the files the
        /// release removes. Finally it copies every NewlyAdded or Modified file from the staging
        /// directory over the installed one. Each file deleted or copied is recorded, so that if a
        /// later step throws, RestoreFiles can undo those changes from the backup.
        /// </summary>
        public static ICOperationInfo SafeCopy(ICManifest icManifest)
        {
            // Staging directory filled by the download steps: the temp folder plus the sanitized
            // root directory name.
            string localInvAppPath = Path.Combine(new string[]
                {
                FrameworkCore.Utility.FilePathUtility.TempPath,
                SanitizeRelativePaths(ServiceCfg.ICRootDir) // relative path
                });
            string localFinalDestinationPath = Models.InventoryCollector.GetNewInventoryDirectory();
            string localTempBackupPath = Models.InventoryCollector.GetTempNewInventoryDirectory();
            var releaseType = icManifest.ReleaseType;
            var icCoreFiles = icManifest.CoreFiles;
            // Files changed so far, in order. RestoreFiles deletes the entries marked NewlyAdded
            // and copies back from the backup those marked Modified or ToBeDeleted.
            var filesToBeRestoredListList = new List<CoreFile>();
            try
            {
                #region backup the files
                // The backup runs before anything is deleted or overwritten. Any failure here
                // removes the partial backup and returns without touching the installed files.
                var backupResultStatus = BackupFiles(localFinalDestinationPath, localTempBackupPath, icCoreFiles);
                if (backupResultStatus.ReturnCode != ReturnCode.Succeeded)
                {
                    if (Directory.Exists(localTempBackupPath))

                    {
                        _ICLogger.Debug("Deleting the backup directory " + localTempBackupPath);
                        Directory.Delete(localTempBackupPath, true);
                    }
                    _ICLogger.Error(backupResultStatus.Message);
                    return backupResultStatus;
                }
                #endregion backup the files
            }
            catch (Exception ex)
            {
                _ICLogger.Error(ex);
                _ICLogger.Error("Backup failed so we should not copy the files.");
                if (Directory.Exists(localTempBackupPath))
                {
                    _ICLogger.Debug("Deleting the backup directory " + localTempBackupPath);
                    Directory.Delete(localTempBackupPath, true);
                }
                return GetICOperationInfo(ReturnCode.BackupFailed, ex.Message);
            }
            #region Delete the marked files

            // Delete and copy share one try, so an exception in either phase triggers the restore
            // in the catch below.
            try
            {
                //navigate each core file for each release type
                //Full IC
                switch (releaseType)
                {
                    // A full release deletes the marked files one by one, recording each for
                    // restore, and then removes the whole installed directory, including NoChange
                    // files. Only NewlyAdded and Modified entries are copied back afterwards, so a
                    // RootIC manifest has to mark every file it installs with one of those two
                    // statuses.
                    case ReleaseType.RootIC:
                        {
                            if (Directory.Exists(localFinalDestinationPath))
                            {
                                _ICLogger.Debug(string.Format("Deleting the files inside directory {0} as ReleaseType is {1}", localFinalDestinationPath, releaseType));
                                foreach (var file in icCoreFiles.Where(file => file.FileStatus == FileStatus.Modified || file.FileStatus == FileStatus.ToBeDeleted))
                                {
                                    string delLocPath = Path.Combine(localFinalDestinationPath, SanitizeRelativePaths(file.Destination));
                                    if (FrameworkCore.Utility.FilePathUtility.CheckFileExists(delLocPath))
                                    {
                                        //delete
                                        try
                                        {
                                            File.Delete(delLocPath);
                                        }
                                        catch (Exception ex)
                                        {
                                            _ICLogger.Error(delLocPath + " file is locked trying to release.", ex);
                                            // Single retry: the processes holding the file are
                                            // killed and the helper waits two seconds. If the
                                            // second delete throws, the outer catch restores from
                                            // the backup.
                                            ReleaseLockFromFileOrFolder(delLocPath);
                                            File.Delete(delLocPath);
                                        }
                                        // Recorded only after the delete succeeded, so restore
                                        // copies back just what was removed.
                                        filesToBeRestoredListList.Add(file);
                                        _ICLogger.Info($"Deleted the file {delLocPath} as file status is {file.FileStatus}");
                                    }
                                }
                                if (Directory.Exists(localFinalDestinationPath))
                                {
                                    _ICLogger.Info("Deleted the directory " + localFinalDestinationPath);
                                    Directory.Delete(localFinalDestinationPath, true);
                                }

                            }
                            break;
                        }
                    //ReleaseType-functional and metadata
                    //Partial IC files
                    default:
                        {
                            // Partial releases delete only the files classification marked
                            // ToBeDeleted. Modified files are overwritten by the copy phase
                            // instead.
                            foreach (var file in icCoreFiles.Where(file => file.FileStatus == FileStatus.ToBeDeleted))
                            {
                                string delLocPath = Path.Combine(localFinalDestinationPath, SanitizeRelativePaths(file.Destination));
                                if (FrameworkCore.Utility.FilePathUtility.CheckFileExists(delLocPath))
                                {
                                    //delete
                                    try
                                    {
                                        File.Delete(delLocPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        _ICLogger.Error(delLocPath + " file is locked trying to release.", ex);
                                        ReleaseLockFromFileOrFolder(delLocPath);
                                        File.Delete(delLocPath);
                                    }
                                    filesToBeRestoredListList.Add(file);
                                    _ICLogger.Info($"Deleted the file {delLocPath} as file status is {file.FileStatus} ");
                                }
                            }
                            break;
                        }
                }

            #endregion

                #region Copy the files
                var copyFiles = icCoreFiles?.Where(file => file.FileStatus == FileStatus.NewlyAdded || file.FileStatus == FileStatus.Modified);

                foreach (var file in copyFiles ?? new List<CoreFile>())
                {
                    string cpyDestLocFile = Path.Combine(localFinalDestinationPath, SanitizeRelativePaths(file.Destination));
                    string cpyDestLocalFile;
                    // The copy target is the validated path from the out parameter, not the
                    // combined one.
                    var ValidateOutputPathResult = FrameworkCore.Utility.FilePathUtility.ValidateOutputPath(cpyDestLocFile, out cpyDestLocalFile);
                    if (ValidateOutputPathResult != FrameworkCore.Utility.FilePathUtility.PathValidationResult.OK)
                    {
                        var invalidPathMessage = "Invalid local path: " + cpyDestLocFile;
                        _ICLogger.Error(invalidPathMessage);
                        return GetICOperationInfo(ReturnCode.InvalidPath, invalidPathMessage);
                    }
                    // Staged files are found by Destination, matching how they were downloaded or
                    // extracted into the staging directory.
                    string cpySourceLocFile = Path.Combine(localInvAppPath, SanitizeRelativePaths(file.Destination));
                    _ICLogger.Info("Copying the file FileName: " + file.FileName + " from " + cpySourceLocFile + " to " + cpyDestLocalFile);
                    try
                    {
                        // Overwrite is allowed because, in partial releases, Modified files still
                        // exist at the destination.
                        File.Copy(cpySourceLocFile, cpyDestLocalFile, true);
                    }
                    catch (Exception ex)
                    {
                        _ICLogger.Error("Either " + cpyDestLocalFile + " OR " + cpySourceLocFile + " file is locked trying to release", ex);
                        ReleaseLockFromFileOrFolder(cpyDestLocalFile);
                        ReleaseLockFromFileOrFolder(cpySourceLocFile);
                        File.Copy(cpySourceLocFile, cpyDestLocalFile, true);
                    }
                    //if no exception add it to the list
                    filesToBeRestoredListList.Add(file);
                    _ICLogger.Info(file.FileName + " has been copied successfully to path " + cpyDestLocalFile);


                }
                #endregion Copy the files
            }
            catch (Exception ex)
            {
                _ICLogger.Error(ex.Message);
                // If restoring fails, its result (RestoreFailed or InvalidPath) is returned
                // instead of CopyFailed, so the caller sees that the rollback did not complete.
                var restoreResult = RestoreFiles(localTempBackupPath, localFinalDestinationPath, filesToBeRestoredListList);
                if (restoreResult.ReturnCode != ReturnCode.Succeeded) //restore has failed
                {
                    return restoreResult;
                }
                return GetICOperationInfo(ReturnCode.CopyFailed, ex.Message);
            }
            finally
            {
                // Runs on every exit from the delete and copy phases, so the backup is removed
                // after success, after a restore and after the InvalidPath return alike.
                if (Directory.Exists(localTempBackupPath))
                {
                    _ICLogger.Debug("Deleting the backup directory " + localTempBackupPath);
                    Directory.Delete(localTempBackupPath, true);
                }
            }
            //copy was succesful, if the cleanup of the temp backup folder fails, we dont care
            string message = "Safe copy operation successful.";
            _ICLogger.Info(message);
            return GetICOperationInfo(ReturnCode.Succeeded, message);
        }

        /// <summary>
        /// Downloads, verifies and extracts a payload.
        /// </summary>
        /// <param name="appName">Name of the application downloading this.</param>
        /// <param name="proxyInfo">Proxy to use.</param>
        /// <param name="uri">URL to download from.</param>
        /// <param name="downloadPath">Local path to download to and verify at.</param>
        /// <param name="size">Expected size of the file.</param>
        /// <param name="isSignedButNotTorritixSigned">Specifies whether the binaries are not
        /// Torritix signed, but signed by an alternate certificate.</param>
        private static ICOperationInfo DownloadVerifyExtract(
            string appName, ProxyInfo proxyInfo,
            CancellationToken cancellationToken, Uri uri, string downloadPath,
            long size, Dictionary<Asimov.Verification.HashType, string> hashValues,
            string extractPath, bool SizeCalculatedfromPayload = false, bool CabExtractionRequired = false, bool isSignedButNotTorritixSigned = false)
        {
            // Checked first, so a cancelled update does not start a transfer.
            Updates.AbortIfCanceled(appName, cancellationToken);

            string message = string.Empty;

            // Rejects any non-HTTPS source before anything is written to disk.
            if (Transfer.ProtocolMapper.GetProtocolType(uri) != Transfer.ProtocolMapper.ProtocolType.Https)
            {
                message = string.Format("URI is not having HTTPS protocol: {0}", uri);

                _ICLogger.Error(message);
                return GetICOperationInfo(ReturnCode.InvalidProtocol, message);
            }

            string localPath;
            // The download target is the path returned by validation, and every later step in this
            // method uses that same path.
            var ValidateOutputPathResult = FrameworkCore.Utility.FilePathUtility.ValidateOutputPath(downloadPath, out localPath);
            if (ValidateOutputPathResult != FrameworkCore.Utility.FilePathUtility.PathValidationResult.OK)
            {
                message = "Invalid local path: " + downloadPath;
                _ICLogger.Error(message);
                return GetICOperationInfo(ReturnCode.InvalidPath, message);
            }

            // Two attempts in total: after a failure the thread sleeps 1 to 3 seconds and tries
            // once more. A second failure returns DownloadFailed.
            if (!RemoteFile.Download(appName, uri,
                                    localPath, proxyInfo,
                                    cancellationToken, false, null, false, _ICLogger))
            {
                AddRandomizedSleep();
                if (!RemoteFile.Download(appName, uri,
                                                            localPath, proxyInfo,
                                                            cancellationToken, false, null, false, _ICLogger))
                {
                    message = string.Format("Could not download file at: {0}", uri);

                    _ICLogger.Warn(message);
                    return GetICOperationInfo(ReturnCode.DownloadFailed, message);
                }
            }

            // Check for file exists. Sometimes the download gets aborted midway.
            if (!FrameworkCore.Utility.FilePathUtility.CheckFileExists(localPath))
            {
                message = "Unable to find the file " + localPath;
                _ICLogger.Error(message);
                return GetICOperationInfo(ReturnCode.DownloadFailed, message);
            }

            // With SizeCalculatedfromPayload, the caller's size is replaced by the file's real
            // length; for example, a cab of 48,213 bytes reports 48,213 whatever was passed in.
            // Otherwise the size argument is only echoed back in the result.
            if (SizeCalculatedfromPayload)
            {
                size = new FileInfo(localPath).Length;
            }

            // Full check with deletion on failure. A bad hash or signature removes the file, so
            // the next attempt downloads it again instead of reusing it.
            var VerifyFileIntegrityWithLockRemovalResult = VerifyFileIntegrityWithLockRemoval(localPath, hashValues, false, true, isSignedButNotTorritixSigned);
            if (VerifyFileIntegrityWithLockRemovalResult.ReturnCode != ReturnCode.Succeeded)
            {
                _ICLogger.Error(VerifyFileIntegrityWithLockRemovalResult.Message);
                return VerifyFileIntegrityWithLockRemovalResult;
            }


            // Extraction happens only after verification has passed, so only checked cabs are
            // unpacked.
            if (CabExtractionRequired)
            {
                _ICLogger.Info("Extracting " + localPath + " to " + extractPath);
                // A wrong extension returns before extraction but leaves the downloaded file in
                // place.
                if (!FrameworkCore.Utility.FilePathUtility.ExtensionMatch(Path.GetExtension(localPath), CAB_EXTENSION))
                {

                    message = "Invalid File extension " + Path.GetFileName(localPath);

                    return GetICOperationInfo(ReturnCode.InvalidFileExtension, message, size);
                }

                // A cab that fails to extract is deleted, so the next run downloads it again
                // instead of reusing it.
                if (!RemoteFile.ExtractAllFilesFromCab(localPath, extractPath, null, _ICLogger))
                {
                    if (FrameworkCore.Utility.FilePathUtility.CheckFileExists(localPath))
                    {
                        //Delete the file if its corrupt
                        File.Delete(localPath);
                        _ICLogger.Info("Extract failed. Deleted the cab file " + localPath + " ");
                    }
                    message = "Failed to extract cab " + localPath;

                    _ICLogger.Error(message);
                    return GetICOperationInfo(ReturnCode.ExtractionFailed, message);
                }
            }
            message = "Download Extract Verify operation successful";

            return GetICOperationInfo(ReturnCode.Succeeded, message, size);
        }
        /// <summary>
        /// Copies each Modified or ToBeDeleted file from sourceDirectory to the same relative
        /// Destination under destinationDirectory. NewlyAdded and NoChange files have nothing to
        /// preserve and are skipped. A null list returns BackupFailed. Exceptions, including a
        /// second failed copy after lock release, also return BackupFailed. Files copied before a
        /// failure stay in the destination, and SafeCopy deletes that directory.
        /// </summary>
        public static ICOperationInfo BackupFiles(string sourceDirectory,
                                        string destinationDirectory,
                                        List<CoreFile> coreFiles)
        {
            string message = string.Empty;
            try
            {
                //copy the files
                _ICLogger.Info("Backing up files from " + sourceDirectory + " to " + destinationDirectory);
                // A null list fails the backup, which makes SafeCopy stop before deleting or
                // copying anything.
                if (coreFiles == null)
                {
                    message = "Files object null during back up.";
                    return GetICOperationInfo(ReturnCode.BackupFailed, message);
                }
                foreach (var file in coreFiles)
                {
                    var status = file.FileStatus;

                    switch (status)
                    {
                        case FileStatus.Modified:
                        case FileStatus.ToBeDeleted:
                            {
                                #region backup the file
                                string locPathFile = Path.Combine(sourceDirectory, SanitizeRelativePaths(file.Destination));

                                if (FrameworkCore.Utility.FilePathUtility.CheckFileExists(locPathFile))
                                {
                                    //copy the file
                                    string locBkpDestLocFile = Path.Combine(destinationDirectory, SanitizeRelativePaths(file.Destination));

                                    string destLocalFile;
                                    var ValidateOutputPathResult = FrameworkCore.Utility.FilePathUtility.ValidateOutputPath(locBkpDestLocFile, out destLocalFile);

                                    if (ValidateOutputPathResult != FrameworkCore.Utility.FilePathUtility.PathValidationResult.OK)
                                    {
                                        message = "Invalid path: " + locBkpDestLocFile;
                                        _ICLogger.Error(message);
                                        _ICLogger.Error("Error backing up the files");
                                        return GetICOperationInfo(ReturnCode.InvalidPath, message);
                                    }
                                    _ICLogger.Info("Copying file: " + locPathFile);
                                    try
                                    {
                                        File.Copy(locPathFile, destLocalFile, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        _ICLogger.Error("Either " + locPathFile + " OR " + destLocalFile + " file is locked trying to release", ex);
                                        ReleaseLockFromFileOrFolder(destLocalFile);
                                        ReleaseLockFromFileOrFolder(locPathFile);
                                        File.Copy(locPathFile, destLocalFile, true);
                                    }
                                    _ICLogger.Info("Copy successful");
                                }
                                else
                                {
                                    message = "File doesn't exist: " + locPathFile;
                                    _ICLogger.Info(message);
                                    _ICLogger.Debug("THIS IS AN UNEXPECTED STATE. THIS SHOULD NEVER HAPPEN");
                                    _ICLogger.Error("Error backing up the files");
                                    // A Modified or ToBeDeleted entry must exist in the installed
                                    // directory. If it does not, the backup fails and SafeCopy
                                    // stops before changing anything.
                                    return GetICOperationInfo(ReturnCode.InvalidPath, message);
                                }
                                break;
                                #endregion backup the file
                            }
                    }
                }
                message = "Successfully backed up the files in the directory: " + destinationDirectory;
                _ICLogger.Info(message);
                return GetICOperationInfo(ReturnCode.Succeeded, message);
            }
            catch (Exception exp)
            {
                message = "Error backing up the files";
                _ICLogger.Error(message, exp);
                return GetICOperationInfo(ReturnCode.BackupFailed, message);
            }
        }
        /// <summary>
        /// Undoes SafeCopy's changes for the given files. A NewlyAdded file is deleted from
        /// invAppDirectory, and a Modified or ToBeDeleted file is copied back from backupDirectory
        /// to its Destination. NoChange entries are ignored. Processing stops at the first invalid
        /// path or exception, so entries later in the list are left as SafeCopy made them.
        /// </summary>
        public static ICOperationInfo RestoreFiles(string backupDirectory,
                                       string invAppDirectory,
                                        List<CoreFile> filesToBeRestoredList)
        {
            string message = string.Empty;
            try
            {
                //copy the files
                _ICLogger.Info("Restoring files from " + backupDirectory + " to " + invAppDirectory);
                if (filesToBeRestoredList == null)
                {
                    message = "Files object null during restore.";
                    return GetICOperationInfo(ReturnCode.RestoreFailed, message);
                }
                // Entries are replayed in the order SafeCopy recorded them. In a RootIC release a
                // Modified file is recorded once for its delete and once for its copy, so it is
                // restored twice.
                foreach (var file in filesToBeRestoredList)
                {
                    string restoreDestPath = Path.Combine(invAppDirectory, SanitizeRelativePaths(file.Destination));

                    //delete newly added folders
                    switch (file.FileStatus)
                    {
                        case FileStatus.NewlyAdded:
                            {
                                if (FrameworkCore.Utility.FilePathUtility.CheckFileExists(restoreDestPath))
                                {
                                    _ICLogger.Info("Deleting file: " + restoreDestPath);
                                    try
                                    {
                                        File.Delete(restoreDestPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        _ICLogger.Error(restoreDestPath + " file is locked trying to release.", ex);
                                        ReleaseLockFromFileOrFolder(restoreDestPath);
                                        File.Delete(restoreDestPath);
                                    }
                                    _ICLogger.Info("Delete successful");
                                }
                                break;
                            }
                        //file modified/tobedeleted, restore too - copy backup files to the path
                        case FileStatus.Modified:
                        case FileStatus.ToBeDeleted:
                            {
                                // The backup location mirrors Destination, matching how
                                // BackupFiles wrote it.
                                string restoreSourcePath = Path.Combine(backupDirectory, SanitizeRelativePaths(file.Destination));
                                string restorePate;
                                var ValidateOutputPathResult = FrameworkCore.Utility.FilePathUtility.ValidateOutputPath(restoreDestPath, out restorePate);
                                if (ValidateOutputPathResult != FrameworkCore.Utility.FilePathUtility.PathValidationResult.OK)
                                {
                                    message = "Invalid path: " + restoreDestPath;
                                    _ICLogger.Error(message);
                                    return GetICOperationInfo(ReturnCode.InvalidPath, message);
                                }
                                _ICLogger.Info("Copying file: " + restoreSourcePath);
                                try
                                {
                                    File.Copy(restoreSourcePath, restorePate, true);
                                }
                                catch (Exception ex)
                                {
                                    _ICLogger.Error("Either " + restoreSourcePath + " OR " + restorePate + " file is locked trying to release", ex);
                                    ReleaseLockFromFileOrFolder(restoreSourcePath);
                                    ReleaseLockFromFileOrFolder(restorePate);
                                    File.Copy(restoreSourcePath, restorePate, true);
                                }
                                _ICLogger.Info("Copy successful");
                                break;
                            }
                    }
                }
                message = "Successfully restored the files in the directory: " + invAppDirectory;
                _ICLogger.Info(message);
                return GetICOperationInfo(ReturnCode.Succeeded, message);
            }
            catch (Exception exp)
            {
                message = "Error restoring files";
                _ICLogger.Error(message, exp);
                return GetICOperationInfo(ReturnCode.RestoreFailed, message);
            }
        }
        /// <summary>
        /// Copies every file under sourceDirectory, recursively, to the same relative path under
        /// destinationDirectory, overwriting existing files. Both directories are validated first,
        /// and any invalid path returns InvalidPath. An exception stops the copy with CopyFailed
        /// and leaves the files copied so far in place.
        /// </summary>
        public static ICOperationInfo CopyFiles(string sourceDirectory, string destinationDirectory)
        {
            string message;

            try
            {
                string localDir;
                // ValidateDirectoryPath returns the directory actually used through its out
                // parameter. The listing and the relative paths below are based on that value, not
                // on the original argument.
                if (FrameworkCore.Utility.FilePathUtility.ValidateDirectoryPath(sourceDirectory, out localDir, true, null, true) != FrameworkCore.Utility.FilePathUtility.PathValidationResult.OK)
                {
                    message = "Source directory path " + sourceDirectory + " is not valid";
                    _ICLogger.Info(message);
                    return GetICOperationInfo(ReturnCode.InvalidPath, message);
                }

                string destDir;
                if (FrameworkCore.Utility.FilePathUtility.ValidateDirectoryPath(destinationDirectory, out destDir, true, null, true) != FrameworkCore.Utility.FilePathUtility.PathValidationResult.OK)
                {
                    message = "Destination directory path " + destinationDirectory + " is not valid";
                    _ICLogger.Info(message);
                    return GetICOperationInfo(ReturnCode.InvalidPath, message);
                }
                var sourceFiles = Directory.GetFiles(localDir, "*.*", SearchOption.AllDirectories);

                foreach (var file in sourceFiles)
                {
                    // The relative part starts after the validated root and one separator; for
                    // example, root C:\s and file C:\s\x\y.txt give x\y.txt. This relies on
                    // localDir having no trailing separator.
                    var currSubPath = file.Substring(localDir.Length + 1);
                    var destPath = Path.Combine(destDir, currSubPath);

                    string destLocalFile;
                    var ValidateOutputPathResult = FrameworkCore.Utility.FilePathUtility.ValidateOutputPath(destPath, out destLocalFile);
                    if (ValidateOutputPathResult != FrameworkCore.Utility.FilePathUtility.PathValidationResult.OK)
                    {
                        message = "Invalid destination path: " + destPath;
                        _ICLogger.Error(message);
                        return GetICOperationInfo(ReturnCode.InvalidPath, message);
                    }
                    File.Copy(file, destLocalFile, true);
                }
            }

            catch (Exception exp)
            {
                message = string.Format("Error copying files from {0} to {1}. Exception: {2} ", sourceDirectory, destinationDirectory, exp);
                _ICLogger.Error(message);
                return GetICOperationInfo(ReturnCode.CopyFailed, message);
            }

            message = "Successfully copied files from " + sourceDirectory + " to " + destinationDirectory;
            _ICLogger.Info(message);
            return GetICOperationInfo(ReturnCode.Succeeded, message);
        }

        /// <summary>
        /// Determines whether the signature of the file should be checked.
        /// </summary>
        /// <param name="filePath">Path of the file to check the signature of.</param>
        /// <returns>True if the file is a CAB, EXE or DLL file, false otherwise.</returns>
        private static bool IsSigningSupported(string filePath)
        {
            // A missing file throws rather than returning false. Inside VerifyFileIntegrity,
            // existence has already been checked before this call.
            if (!FrameworkCore.Utility.FilePathUtility.CheckFileExists(filePath))
            {
                throw new InvalidOperationException("Cannot check signature as " + filePath + " does not exist");
            }

            // .cat files too can be checked for signature on some OSes, but there's no real point of doing so
            // since those are mostly present as a compliance measure and do not contain anything which should
            // be explicitly blocked from installation.
            var normalizedExt = Path.GetExtension(filePath)?.ToLowerInvariant();
            // Lower-casing lets .DLL or .Cab match. Files with .ini or any other extension get
            // only the hash check.
            return normalizedExt == CAB_EXTENSION || normalizedExt == EXE_EXTENSION || normalizedExt == DLL_EXTENSION;
        }
        /// <summary>
        /// Removes runs of forward or back slashes at the start and end only; for example,
        /// /bin\a.dll\ becomes bin\a.dll, and inner separators stay as they are. It is applied to
        /// manifest paths before Path.Combine, because a rooted second argument would make
        /// Path.Combine discard the first. A null argument throws from Regex.Replace.
        /// </summary>
        public static string SanitizeRelativePaths(string relativePath)
        {
            return Regex.Replace(relativePath, @"^[/\\]+|[/\\]+$", "");
        }

        /// <summary>
        /// Appends each part to the base URI as a path segment and returns the result without a
        /// trailing slash. Trace: a base ending in /ic becomes /ic/, adding pkg gives /ic/pkg/,
        /// adding Root.cab gives /ic/pkg/Root.cab/, and the final trim leaves /ic/pkg/Root.cab.
        /// </summary>
        private static Uri CreateUri(Uri baseUri, params string[] relativePaths)
        {
            //add the last forward slash to baseUri
            Uri finalUri = baseUri;

            // Relative resolution replaces the last segment of a base that has no trailing slash,
            // so /ic plus pkg would give /pkg. The slash added here, and after each part, keeps
            // every segment.
            if (!(finalUri.ToString().EndsWith("/")))
            {
                finalUri = new Uri(String.Format("{0}/", finalUri));
            }
            foreach (string relativePath in relativePaths)
            {

                // A part that starts with a slash resolves against the host root and drops
                // everything before it.
                finalUri = new Uri(finalUri, relativePath);
                var st = finalUri.ToString();
                if (!st.EndsWith("/"))
                {
                    finalUri = new Uri(st + "/");
                }


            }
            // Trims all trailing slashes, so the returned URI never ends in one.
            finalUri = new Uri(finalUri.ToString().TrimEnd('/'));
            return finalUri;
        }

        /// <summary>
        /// Verifies the strongest supplied checksum value and, where supported, the signature. If deleteOnFailure is true, the 
        /// given file will be deleted on checksum or signature mismatch.
        /// </summary>
        /// <param name="localFilePath">The file path on local file system to verify.</param>
        /// <param name="onlyHashCHeck">When true, only hash check will be performed, doesn't check for signing
        /// even if file extension is exe/cab</param>
        /// <param name="isSignedButNotTorritixSigned">When true, the file is checked for a signature by a valid CA
        /// instead of a Torritix signature.</param>
        private static ICOperationInfo VerifyFileIntegrityWithLockRemoval(string localFilePath,
        Dictionary<Asimov.Verification.HashType, string> hashValues, bool onlyHashCHeck = false, bool deleteOnFailure = true, bool isSignedButNotTorritixSigned = false)
        {
            // Any exception from verification, including a missing file or a null hash dictionary,
            // triggers one lock release (with its two-second pause) and one more attempt. An
            // exception from that second attempt reaches the caller.
            try
            {
                return VerifyFileIntegrity(localFilePath, hashValues, onlyHashCHeck, deleteOnFailure, isSignedButNotTorritixSigned);
            }
            catch (Exception ex)
            {
                _ICLogger.Error("Error calculating the file integrity of the file: ", ex);
                ReleaseLockFromFileOrFolder(localFilePath);
                return VerifyFileIntegrity(localFilePath, hashValues, onlyHashCHeck, deleteOnFailure, isSignedButNotTorritixSigned);
            }
        }
        /// <summary>
        /// Checks the hash with the strongest algorithm in hashValues. Unless onlyHashCHeck is set,
        /// it then checks the signature of .cab, .exe and .dll files: a valid CA signature when
        /// isSignedButNotTorritixSigned is true, otherwise a Torritix signature. Each failure
        /// returns ChecksumFailed or SignatureFailed and, with deleteOnFailure, tries to delete the
        /// file. A missing file or a null dictionary throws instead of returning a code.
        /// </summary>
        private static ICOperationInfo VerifyFileIntegrity(string localFilePath,
                    Dictionary<Asimov.Verification.HashType, string> hashValues, bool onlyHashCHeck = false, bool deleteOnFailure = true, bool isSignedButNotTorritixSigned = false)
        {
            if (!FrameworkCore.Utility.FilePathUtility.CheckFileExists(localFilePath))
            {
                throw new InvalidOperationException("File " + localFilePath + " does not exist to verify integrity");
            }

            string message = String.Empty;


            var strongestHashAlgo = GetStrongestHashAlgo(hashValues);
            string checksum;
            // An empty dictionary yields the default HashType from GetStrongestHashAlgo, which
            // cannot be a key, so it ends up here as ChecksumFailed.
            if (!hashValues.TryGetValue(strongestHashAlgo, out checksum))
            {
                message = "hashValues parameter provided for the file " + localFilePath + " verification is invalid";

                _ICLogger.Info(message);
                return GetICOperationInfo(ReturnCode.ChecksumFailed, message);
            }

            _ICLogger.Info("Verifying checksum for file: " + localFilePath);
            // The hash calculation and comparison are delegated to
            // InventoryDomain.ValidateFileHash, with the chosen algorithm and the expected value.
            if (!InventoryDomain.ValidateFileHash(localFilePath, checksum, strongestHashAlgo, _ICLogger))
            {
                message = "Checksum verification failed.";

                _ICLogger.Error(message);
                if (deleteOnFailure)
                {
                    Updates.TryDeleteFile(localFilePath, null);
                    _ICLogger.Info("Deleted the file " + localFilePath + " due to checksum fail");
                }
                return GetICOperationInfo(ReturnCode.ChecksumFailed, message);
            }
            _ICLogger.Info("Hash verified.");
            // Only verify signature for files where it is supported
            if (!onlyHashCHeck && IsSigningSupported(localFilePath))
            {
                if (isSignedButNotTorritixSigned)
                {
                    _ICLogger.Info("Verifying signature for file: " + localFilePath);
                    if (!Verification.VerificationWrapper.SafeIsSignedByValidCA(localFilePath))
                    {
                        message = "Signature verification failed.";

                        _ICLogger.Error(message);
                        if (deleteOnFailure)
                        {
                            Updates.TryDeleteFile(localFilePath, null);
                            _ICLogger.Info("Deleted the file " + localFilePath + " due to signature fail");
                        }
                        return GetICOperationInfo(ReturnCode.SignatureFailed, message);
                    }
                    _ICLogger.Info("Signature verified.");
                }
                else
                {
                    _ICLogger.Info("Verifying Torritix signature for file: " + localFilePath);
                    if (!Verification.VerificationWrapper.SafeIsTorritixSigned(localFilePath))
                    {
                        message = "Torritix signature verification failed.";

                        _ICLogger.Error(message);
                        if (deleteOnFailure)
                        {
                            Updates.TryDeleteFile(localFilePath, null);
                            _ICLogger.Info("Deleted the file " + localFilePath + " due to signature fail");
                        }
                        return GetICOperationInfo(ReturnCode.SignatureFailed, message);
                    }
                    _ICLogger.Info("Torritix signature verified.");
                }
            }
            message = "File integrity verified.";


            return GetICOperationInfo(ReturnCode.Succeeded, message);
        }
        /// <summary>
        /// Sorts the keys by enum value in ascending order, reverses the list, and returns the
        /// first key, so the algorithm with the highest numeric value is treated as the strongest.
        /// An empty dictionary returns the default HashType value.
        /// </summary>
        private static Asimov.Verification.HashType GetStrongestHashAlgo(Dictionary<Asimov.Verification.HashType, string> hashValues)
        {
            if (hashValues == null)
            {
                throw new ArgumentNullException("hashValues parameter is null");
            }

            // Sort descending
            List<Asimov.Verification.HashType> hashAlgos = hashValues.Keys.ToList();
            hashAlgos.Sort();
            hashAlgos.Reverse();
            return hashAlgos.FirstOrDefault();
        }
        /// <summary>
        /// Random.Next excludes its upper bound, so the pause is 1001 to 3000 milliseconds, and it
        /// blocks the calling thread.
        /// </summary>
        private static void AddRandomizedSleep()
        {
            // Randomized back-off before retrying the download
            var sleepTime = new Random().Next(1001, 3001);
            System.Threading.Thread.Sleep(sleepTime);
        }
        /// <summary>
        /// A simple routine to create an ICOperationInfo object from its constituent members.
        /// </summary>
        private static ICOperationInfo GetICOperationInfo(ReturnCode returnCode, string message, long downloadSize = 0)
        {
            return new ICOperationInfo
            {
                ReturnCode = returnCode,
                Message = message,
                DownloadSize = downloadSize
            };
        }
        /// <summary>
        /// Kills every process that RestartManager.ProcessLockingFile reports for the file, or for
        /// each file under the directory when IsDirectory is set. It returns false if listing or
        /// killing throws, and true otherwise, including when the path does not exist. Callers in
        /// this class ignore the result and simply retry their operation.
        /// </summary>
        public static bool ReleaseLockFromFileOrFolder(string Path, bool IsDirectory = false)
        {
            bool result = true;
            try
            {
                if (IsDirectory)
                {
                    _ICLogger.Info("Attempting to release lock for the directory " + Path);
                    if (Directory.Exists(Path))
                    {
                        try
                        {
                            var files = Directory.GetFiles(Path, "*.*", SearchOption.AllDirectories);
                            foreach (var file in files)
                            {
                                try
                                {
                                    // A failure on one file sets the result to false, but the loop
                                    // goes on with the remaining files.
                                    foreach (var proc in FrameworkCore.Utility.RestartManager.ProcessLockingFile(file))
                                    {
                                        proc.Kill();
                                    }
                                }
                                catch (Exception)
                                {
                                    result = false;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    _ICLogger.Info("Attempting to release lock for the file " + Path);
                    if (File.Exists(Path))
                    {
                        try
                        {
                            //Releases lock only for an file
                            foreach (var proc in FrameworkCore.Utility.RestartManager.ProcessLockingFile(Path))
                            {
                                proc.Kill();
                            }

                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                    }
                }
                _ICLogger.Info("Release lock status: " + (result ? "Released" : "Not Released"));
                return result;

            }
            catch (Exception)
            {
                result = false;

                _ICLogger.Info("Release lock status: " + (result ? "Released" : "Not Released"));
                return result;
            }
            finally
            {
                // Runs on every path, so each call delays the caller by two seconds even when
                // nothing was locked, and the caller's retry starts at least two seconds after the
                // kills.
                Thread.Sleep(2000);
            }
        }

        #endregion SupportFile Download - IC optimization
    }
}
