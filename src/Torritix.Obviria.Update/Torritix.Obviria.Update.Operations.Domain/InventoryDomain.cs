/*
 * Keeps the inventory collector executable current and turns its XML output into an Inventory
 * model. UpdateInventoryCollectorFromCatalog compares the local file version with the catalog
 * version. When the local copy is older or missing, GetLatestIC uses DownloadLatestIC to fetch it,
 * check its hash and signature, and swap it into place, then sets a static flag that forces fresh
 * output on the next run. GetLatestInventoryXmlFile reuses the cached output unless it is missing,
 * stale, flagged, invalid or needed for remediation. Otherwise GetUpdatedInventoryXmlFile runs the
 * collector into a temp file, moves it into place, and falls back to the older workflow and
 * recurses when optimized download is enabled. GetInventory and GetExistingInventory parse that
 * XML through ScanInventory and map it onto domain types, while GetSystemId resolves and caches an
 * ID shared by all callers.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Nearly everything here is static and shares process-wide state; an instance is created only
    /// to call ICExist, which records its answer in the per-instance field _isicExist.
    /// </summary>
    internal class InventoryDomain
    {
        #region Constructor

        public InventoryDomain() { }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Milliseconds between progress log lines while the collector runs, so a line and a
        /// progress update are emitted roughly every two seconds.
        /// </summary>
        private const int IC_PROGRESS_REPORT_INTERVAL = 2000;

        /// <summary>
        /// Elapsed milliseconds (200 seconds) at which the square-root progress curve would reach
        /// 1.0. For example, 50,000 ms gives sqrt(0.25) = 0.5, and the reported value is capped at
        /// 0.95.
        /// </summary>
        private const double IC_PROGRESS_REPORT_BASELINE = (200 * 1000);

        /// <summary>
        /// Collector switches are written as "-name=value"; this one carries the driver image path
        /// when remediation parameters are set.
        /// </summary>
        private const string IC_ARG_DRIVERPATH = "driverimagepath";

        /// <summary>
        /// Switch that carries the driver version, sent only together with the driver path switch.
        /// </summary>
        private const string IC_ARG_DRIVERVERSION = "driverversion";

        /// <summary>
        /// Switch that carries the application component ID when that parameter is set and passes
        /// its pattern check.
        /// </summary>
        private const string IC_ARG_COMPONENTID = "componentid";

        /// <summary>
        /// Switch that receives the temp output path the collector writes to, before the file is
        /// moved to its final name.
        /// </summary>
        private const string IC_ARG_OUTPARAMETER = "outc";

        /// <summary>
        /// Switch added only on the first run attempt; RunInventoryCollector retries without it if
        /// that attempt fails.
        /// </summary>
        private const string IC_ARG_FILTERTYPE = "filtertype";

        /// <summary>
        /// Value sent with the filter type switch on the first attempt, producing " -filtertype=0".
        /// </summary>
        private const string IC_ARG_FILTERTYPE_VALUE_ZERO = "0";

        /// <summary>
        /// Driver path pattern; the value must end with a dot followed by exactly three word
        /// characters, so a name like net.inf passes and net.cat2 does not.
        /// </summary>
        private const string REMED_DRIVER_PATH_REGEX = "^[\\w\\s-:.\\\\/]+\\.[\\w]{3}$";

        /// <summary>
        /// Driver version pattern: only numeric characters and dots, e.g. "10.2.3"; letters or
        /// spaces cause the remediation switches to be left out.
        /// </summary>
        private const string REMED_DRIVER_VERSION_REGEX = "^[\\p{N}\\.]+$";

        /// <summary>
        /// Component ID pattern: one or more digits and nothing else, e.g. "12345"; a signed or
        /// spaced value is rejected and the switch is not added.
        /// </summary>
        private const string REMED_APP_COMPONENT_ID_REGEX = "^[\\d]+$";

        /// <summary>
        /// Result of the most recent ICExist call on this instance; false when the file is missing
        /// or the check threw.
        /// </summary>
        private bool _isicExist = false;

        /// <summary>
        /// Four-character ID that IsValidSystemId rejects even though it is valid hex.
        /// </summary>
        private const string ALL_ZERO_SYSTEM_ID = "0000";

        /// <summary>
        /// Three-state override: true or false wins outright, while null defers to the general
        /// setting in IsDefaultSourceLocation.
        /// </summary>
        public static bool? IsDefaultSourceLocationFromApi;

        /// <summary>
        /// Resolves the override first and only reads Settings.General.EnableDefaultTorritixCatalog
        /// when IsDefaultSourceLocationFromApi is null.
        /// </summary>
        public static bool IsDefaultSourceLocation
        {
            get
            {
                if (IsDefaultSourceLocationFromApi == true)
                    return true;
                if (IsDefaultSourceLocationFromApi == false)
                    return false;
                return Settings.General.EnableDefaultTorritixCatalog;
            }
        }

        #region UpdateInventoryCollector from catalog

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(InventoryDomain));

        /// <summary>
        /// System ID cached for the life of the process once resolved from WMI or the inventory; an
        /// empty string means it has not been resolved yet, so the next GetSystemId call tries
        /// again.
        /// </summary>
        private static string _systemId = String.Empty;

        /// <summary>
        /// Set by GetLatestIC after a new collector is moved into place, which makes
        /// IsDirtyInventoryXmlFileCache report dirty regardless of file age.
        /// GetUpdatedInventoryXmlFile clears it once valid output has been produced.
        /// </summary>
        private static bool _regenrateICOutput = false;

        #endregion UpdateInventoryCollector from catalog

        #endregion Properties

        #region UpdateInventoryCollector from catalog

        /// <summary>
        /// Update Inventory Collector from the catalog, if needed.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="proxyInfo"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="inventoryComponent"></param>
        public static void UpdateInventoryCollectorFromCatalog(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, PdkCatalog inventoryComponent)
        {
            // Demo mode and a missing catalog entry both return without touching the disk. A
            // missing local file skips the version comparison, so the download always proceeds in
            // that case.
            _Logger.Info("Checking for updated inventory collector");

            // Abort if demo mode is enabled
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug("Inventory collector will not be updated in demo mode.");
                return;
            }

            if (inventoryComponent == null)
            {
                _Logger.Warn("No inventory component was provided. Inventory collector will not be updated.");
                return;
            }

            var localInventoryAppPath = InventoryCollector.ExecutablePathName;

            var inventoryDomain = new InventoryDomain();
            // A throwaway instance is needed only because ICExist is an instance method.
            if (inventoryDomain.ICExist(localInventoryAppPath))
            {
                // Get version of existing inventory collector
                var version = GetFileVersion(localInventoryAppPath);
                _Logger.Info(string.Format("Current inventory collector version: {0}", version));

                // Get latest version being offered
                var availableVersion = inventoryComponent.Version;

                // If we're up to date no need to update
                if (version.CompareTo(availableVersion) >= 0)
                {
                    _Logger.Info("Inventory collector is up to date.");
                    return;
                }
            }

            // If we are in out of date or don't exist locally we will update
            if (inventoryComponent.HashDictionary?.Count == 0)
            {
                // Reached only when the dictionary exists but is empty. A null dictionary makes
                // the null-conditional Count null, which is not equal to 0, so the download still
                // goes ahead and DownloadLatestIC then reports failure because no hash check ran.
                _Logger.Warn("The inventory collector component did not provide the required security. Inventory collector will not be updated.");
                return;
            }

            _Logger.Info("Getting the latest inventory collector.");
            // GetLatestIC downloads to a separate update path and only replaces the local file
            // after verification succeeds.
            GetLatestIC(appName, proxyInfo, cancellationToken, inventoryComponent, localInventoryAppPath);
        }

        /// <summary>
        /// Download latest Inventory Collector. Returns true if successfully downloaded, and false if IC is not downloaded.
        /// </summary>
        public static bool DownloadLatestIC(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, PdkCatalog inventoryComponent, string downloadPath, ILog customLogger = null)
        {
            try
            {
                // Without protocols from the catalog, a default is taken from RemoteFile so the
                // split below always has at least one entry to try.
                if (string.IsNullOrEmpty(inventoryComponent.BaseLocationProtocols))
                {
                    inventoryComponent.BaseLocationProtocols = RemoteFile.GetDefaultProtocol(null, customLogger);
                }

                // Protocols are space-separated and tried in order, e.g. "https http" yields two
                // attempts. The loop ends at the first file that passes both checks or at the
                // first verification failure.
                string[] basePathProtocols = inventoryComponent.BaseLocationProtocols.Split(' ');
                foreach (string protocol in basePathProtocols)
                {
                    // Clearing the target before each attempt ensures the existence check after
                    // download only sees a file written by this attempt.
                    if (File.Exists(downloadPath))
                    {
                        File.Delete(downloadPath);
                    }

                    // Build download URI and Download
                    Uri downloadLocation = Shell.PathIsURL(inventoryComponent.BaseLocation) ? new Uri(inventoryComponent.BaseLocation + "/" + inventoryComponent.InventoryAppPath)
                        : new Uri(protocol + "://" + inventoryComponent.BaseLocation + "/" + inventoryComponent.InventoryAppPath);
                    LogManager.CustomLog(customLogger, _Logger, (logger) => logger.Info(string.Format("Downloading inventory collector from {0}", downloadLocation)));

                    // The cancellation check comes right after the download, so a cancelled run
                    // stops before verification. OperationCanceledException is rethrown below
                    // rather than swallowed.
                    RemoteFile.Download(appName, downloadLocation, downloadPath, proxyInfo, cancellationToken, false, null, true, customLogger);
                    Updates.AbortIfCanceled(appName, cancellationToken, null);

                    // Verify the download
                    if (File.Exists(downloadPath))
                    {
                        bool validHash = false;

                        // With no hash entries, validHash stays false and the file is deleted as
                        // unverified.
                        if (inventoryComponent.HashDictionary?.Count > 0)
                        {
                            // Sort hash algorithms by strength, highest first
                            #region Validate File hash
                            var hashTypes = inventoryComponent.HashDictionary.Keys.ToList();
                            // Keys are sorted by HashType order and then reversed, so the first
                            // key is the highest enum value, which is treated as the strongest
                            // algorithm. This depends on the enum being declared weakest to
                            // strongest.
                            hashTypes.Sort();
                            hashTypes.Reverse();

                            // Use the strongest hash algorithm and corresponding hash in our Hash Dictionary to validate the file
                            var strongestHashType = hashTypes.First();
                            validHash = ValidateFileHash(downloadPath, inventoryComponent.HashDictionary[strongestHashType], strongestHashType, customLogger);

                            #endregion Validate File hash
                        }

                        // A failed hash or signature check deletes the file and leaves the
                        // protocol loop entirely, so the method returns false. If no file appeared
                        // at all, the loop moves on to the next protocol instead.
                        if (!validHash)
                        {
                            LogManager.CustomLog(customLogger, _Logger, (logger) => logger.Error("Hash verification failed. Inventory collector downloaded failed."));
                            Updates.TryDeleteFile(downloadPath, customLogger);

                            break;
                        }

                        // Verify the Torritix signature on the downloaded file
                        LogManager.CustomLog(customLogger, _Logger, (logger) => logger.Info("Verifying Torritix signature"));
                        // Signature is checked only after the hash matched, so both checks must
                        // pass before true is returned.
                        if (!VerificationWrapper.SafeIsTorritixSigned(downloadPath))
                        {
                            LogManager.CustomLog(customLogger, _Logger, (logger) => logger.Error("Torritix signature verification failed. Inventory collector downloaded failed."));
                            Updates.TryDeleteFile(downloadPath, customLogger);

                            break;
                        }
                        LogManager.CustomLog(customLogger, _Logger, (logger) => logger.Info("Inventory collector verified!"));

                        // Success is only reported from here, with the verified file at
                        // downloadPath.
                        return true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates so GetLatestIC can remove the partial file.
                throw; // Rethrow the exception to be handled by the caller.
            }
            catch (Exception ex)
            {
                // Any other failure is logged and turned into a false return.
                LogManager.CustomLog(customLogger, _Logger, (logger) => logger.Error(
                    "Error downloading inventory collector, '" + ex.Message + "' continuing...", ex));
            }
            // Reached when no protocol produced a file, when verification failed, or when an
            // exception was caught.
            return false;
        }

        /// <summary>
        /// Downloads the latest Inventory Collector and moves it into place.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="proxyInfo"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="inventoryComponent"></param>
        /// <param name="localInventoryAppPath"></param>
        public static void GetLatestIC(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, PdkCatalog inventoryComponent, string localInventoryAppPath)
        {
            try
            {
                // The download goes to the update path rather than over the live executable, so
                // the current collector stays usable if the download fails.
                var updatedInventoryAppPath = GetUpdatedInventoryAppPath();
                bool isSuccess = DownloadLatestIC(appName, proxyInfo, cancellationToken, inventoryComponent, updatedInventoryAppPath);

                // Download failed
                if (!isSuccess)
                {
                    // Nothing on disk has changed at this point; the existing collector, if any,
                    // remains in place.
                    _Logger.Error("Error downloading inventory collector");
                    return;
                }

                // Download Success
                var invAppBackupPath = localInventoryAppPath + ".rename";

                // Remove any existing backup file
                if (File.Exists(invAppBackupPath))
                {
                    // The backup path is the local path with ".rename" appended, e.g. ic.exe
                    // becomes ic.exe.rename. A leftover backup is removed first because File.Move
                    // will not overwrite an existing destination.
                    File.Delete(invAppBackupPath);
                }

                // Create a backup of the existing inventory app, if present
                if (File.Exists(localInventoryAppPath))
                {
                    // Move the existing inventory collector
                    File.Move(localInventoryAppPath, invAppBackupPath);
                }

                // Move the new inventory collector into place
                File.Move(GetUpdatedInventoryAppPath(), localInventoryAppPath);

                // Verify we were able to upgrade
                if (File.Exists(localInventoryAppPath))
                {
                    // Once the new file is confirmed at the local path, the backup of the old
                    // collector is no longer needed.
                    _Logger.Info("Inventory App Updated!");

                    // Delete the backup inventory app

                    if (File.Exists(invAppBackupPath))
                    {
                        File.Delete(invAppBackupPath);
                    }

                    // Forces the next GetLatestInventoryXmlFile call to rerun the collector, since
                    // output from the old executable may still look fresh by age.
                    _regenrateICOutput = true;
                }
            }
            catch (OperationCanceledException)
            {
                // On cancellation the half-written file at the update path is removed and the
                // exception is rethrown to the caller.
                var partiallyDownloadedLatestICFilePath = GetUpdatedInventoryAppPath();
                if (File.Exists(partiallyDownloadedLatestICFilePath))
                {
                    File.Delete(partiallyDownloadedLatestICFilePath);
                    _Logger.Info("Since cancellation has initiated during the IC update operation, deleted the residue " + partiallyDownloadedLatestICFilePath + ".");
                }
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are logged and swallowed, so callers carry on with whatever
                // collector is currently on disk.
                _Logger.Error("Error updating inventory collector, '" + ex.Message + "' continuing...", ex);
            }

        }

        /// <summary>
        /// Retrieve list of available upgrades based on the current inventory
        /// </summary>
        /// <remarks>if Optimized IC download is enabled and the IC is uptodate then we cannot rely on the last modified datetime
        /// of invreport hence we decided to force a IC re-run using the regenerateICOutput flag</remarks>
        /// <returns></returns>
        private static string GetUpdatedInventoryXmlFile(string appName, CancellationToken cancellationToken, Action<float> updateStage,
            ProxyInfo proxyInfo, PdkCatalog inventoryCatalog)
        {
            // Returns the output file path on success, or an empty string when the collector
            // cannot be run or its data is invalid.
            Updates.AbortIfCanceled(appName, cancellationToken, null);

            var invColOutputPath = InventoryCatalog.FilePath;
            var validInventoryCollectorData = string.Empty;

            // Each failure branch below follows the same pattern when optimized download is on.
            // FallbackToOlderICWorkflow switches that flag off and refreshes the collector, then
            // the method calls itself. Because the flag is now false, the recursive pass takes the
            // non-fallback branches, so recursion goes at most one level deep.
            try
            {
                // Any collector process still running under either known process name is ended
                // before a new run starts.
                KillInventoryCollectorAndItsChildren();

                // Get path to inventory collector exe
                var inventoryApplicationPath = InventoryCollector.ExecutablePathName;
                if (string.IsNullOrEmpty(inventoryApplicationPath))
                {
                    _Logger.Info("Unable to get inventory app path.");
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info("Falling back to older IC workflow as the inventory app path is null or empty");
                        //fall back to old IC ASimov scan. 
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);

                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage,
                            proxyInfo, inventoryCatalog);
                    }
                    else
                        return string.Empty;
                }
                // Get inventory collector, if it's not there.
                if (!File.Exists(inventoryApplicationPath))
                {
                    _Logger.Info("Inventory collector not found.");
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info("Falling back to older IC workflow as the inventory collector doesn't exist");
                        //fall back to old IC ASimov scan. 
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);

                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage,
                            proxyInfo, inventoryCatalog);
                    }
                    else
                        return string.Empty;
                }

                // The existing executable is checked before every run, not only after a download.
                _Logger.Info("Verifying Torritix signature for [" + inventoryApplicationPath + "]");
                if (!VerificationWrapper.SafeIsTorritixSigned(inventoryApplicationPath))
                {
                    _Logger.Error("Verification failed. Inventory Collector will be downloaded from the Catalog.");
                    // The unsigned file is removed first, so either branch below starts from a
                    // missing executable.
                    Updates.TryDeleteFile(inventoryApplicationPath);

                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info("Falling back to older IC workflow as the inventory collector signature failed");
                        //fall back to old IC ASimov scan. 
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);

                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage,
                            proxyInfo, inventoryCatalog);
                    }
                    else
                    {
                        // Outside the optimized path, the collector is re-fetched from the catalog
                        // and the run continues with the same path. An empty string is returned if
                        // the file still does not exist afterwards.
                        if (!RetryDownloadInventory(appName, proxyInfo, cancellationToken, inventoryCatalog))
                        {
                            return string.Empty;
                        }
                    }
                }
                else
                {
                    _Logger.Info("Verification successful!");
                }

                var directory = Path.GetDirectoryName(invColOutputPath);
                // Path.GetDirectoryName gives null or empty for a root or bare file name, in which
                // case there is nothing to create.
                if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                {
                    _Logger.Info("Inventory collector output directory does not exist, creating directory " + directory);

                    try
                    {
                        Directory.CreateDirectory(directory);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Error creating inventory collector output directory" , ex);
                        if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                        {
                            _Logger.Info("Falling back to older IC workflow as there was error creating inventory collector output directory");
                            //fall back to old IC ASimov scan. 
                            FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);

                            return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage,
                                proxyInfo, inventoryCatalog);
                        }
                        else
                            return string.Empty;
                    }

                }

                // Remove invColOutputPath if exists to ensure non-corrupted output in the event of IC failure
                if (File.Exists(invColOutputPath))
                {
                    // Removing the old output before the run means a failed run leaves no file at
                    // all, so stale data cannot pass as fresh.
                    File.Delete(invColOutputPath);
                }

                // Run inventory collector
                var icArguments = string.Empty;
                // The collector writes next to the final file with a .tmp extension, e.g. out.xml
                // becomes out.tmp. Any leftover temp file is deleted so the move below only picks
                // up this run's output.
                var icTempOutputFilePath = Path.ChangeExtension(invColOutputPath, "tmp");
                if (File.Exists(icTempOutputFilePath))
                {
                    File.Delete(icTempOutputFilePath);
                }
                // The path is not quoted here, e.g. "-outc=C:\data\out.tmp".
                icArguments = "-" + IC_ARG_OUTPARAMETER + "=" + icTempOutputFilePath;
                // Driver path and version are added only when both match their patterns; otherwise
                // the run proceeds without them and the mismatch is logged.
                if (InventoryCollector.IsRemediationParametersSet())
                {
                    var driverPathRegex = new Regex(REMED_DRIVER_PATH_REGEX);
                    var driverVersionRegex = new Regex(REMED_DRIVER_VERSION_REGEX);

                    if (driverPathRegex.IsMatch(InventoryCollector.DRIVER_IMAGE_PATH)
                        && driverVersionRegex.IsMatch(InventoryCollector.DRIVER_IMAGE_VERSION))
                    {
                        // Produces for example ` -driverimagepath="C:\d\net.inf"
                        // -driverversion="10.2.3"`, with both values quoted.
                        icArguments += " -" + IC_ARG_DRIVERPATH + "=\"" + InventoryCollector.DRIVER_IMAGE_PATH + "\""
                            + " -" + IC_ARG_DRIVERVERSION + "=\"" + InventoryCollector.DRIVER_IMAGE_VERSION + "\"";
                    }
                    else
                    {
                        _Logger.Error("Unable to set the IC remediation parameters as the format of driverPath or driverVersion is incorrect");
                    }
                }

                if (InventoryCollector.IsComponentIdParameterSet())
                {
                    var appComponentIdRegex = new Regex(REMED_APP_COMPONENT_ID_REGEX);
                    // A component ID that fails the digits-only pattern is left out and only
                    // logged; the collector still runs.
                    if (appComponentIdRegex.IsMatch(InventoryCollector.APP_COMPONENT_ID))
                    {
                        icArguments += " -" + IC_ARG_COMPONENTID + "=\"" + InventoryCollector.APP_COMPONENT_ID + "\"";
                    }
                    else
                    {
                        _Logger.Error("Unable to set the IC remediation parameters as the format of AppComponentId is incorrect");
                    }
                }

                // Passing true makes the first attempt add "-filtertype=0" and retry once without
                // it on a non-zero exit code, so the status seen here is from the last attempt.
                var exitStatus = RunInventoryCollector(inventoryApplicationPath, icArguments, appName, cancellationToken, updateStage, true);

                // A non-zero exit code is checked after both attempts have run.
                if (exitStatus != 0)
                {
                    _Logger.Error(string.Format("Inventory collector returned error code {0}", exitStatus));
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info(string.Format("Falling back to older IC workflow as the exit code is {0}", exitStatus));
                        //fall back to old IC ASimov scan. 
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);

                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage,
                            proxyInfo, inventoryCatalog);
                    }
                    else
                        return string.Empty;
                }

                // Waits half a second before handling the output, then checks for cancellation
                // again before moving the temp file.
                Thread.Sleep(500);
                Updates.AbortIfCanceled(appName, cancellationToken);

                // Move the temp file to InvColOutputPath
                if (File.Exists(icTempOutputFilePath))
                {
                    // The final path was deleted earlier in this run, which File.Move requires
                    // because it will not overwrite.
                    File.Move(icTempOutputFilePath, invColOutputPath);
                }

                // The collector can exit with code 0 without writing its temp file, so the final
                // path is checked separately.
                if (!File.Exists(invColOutputPath))
                {
                    _Logger.Info("Inventory collector output not found: " + invColOutputPath);
                    if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                    {
                        _Logger.Info("Falling back to older IC workflow as inventory collector output was not found");
                        //fall back to old IC ASimov scan. 
                        FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);

                        return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage,
                            proxyInfo, inventoryCatalog);
                    }
                    else
                        return string.Empty;
                }

                // A valid result clears the regenerate flag. With optimized download off, invalid
                // data leaves validInventoryCollectorData empty, and that empty string is
                // returned.
                validInventoryCollectorData = ValidateICDataAndGetICPath(invColOutputPath);
                if (!string.IsNullOrEmpty(validInventoryCollectorData))
                {
                    _regenrateICOutput = false;
                }
                else if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                {
                    //Fall back to the old IC scan incase the IC output is empty 
                    _Logger.Info("Falling back to older IC workflow as the IC data is invalid");
                    FallbackToOlderICWorkflow(appName, proxyInfo, cancellationToken, inventoryCatalog);

                    return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage,
                        proxyInfo, inventoryCatalog);
                }
            }
            catch (OperationCanceledException)
            {
                // On cancellation the collector is killed so it does not keep running after the
                // caller has stopped waiting.
                KillInventoryCollectorAndItsChildren();
                throw;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message, ex);
                // Unlike the download helpers, unexpected errors here are rethrown to the caller
                // after logging.
                throw;
            }

            return validInventoryCollectorData;
        }

        /// <summary>
        /// The optimized-download flag is static and is only switched off here, so every later run
        /// in the process also uses the older path. The catalog update then replaces the collector
        /// if it is missing or older than the catalog version.
        /// </summary>
        public static void FallbackToOlderICWorkflow(string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken,
            PdkCatalog inventoryComponent)
        {
            //disabling as a fallback measure to use the older IC ASimov scan (as INVColPC doesn't need to be verified or run again)
            InventoryDomainManifest.IsOptimizedICDownloadEnabled = false;
            //downloading the latest Supported version(@Target) of InvColPC from CUP Catalog via RFD
            UpdateInventoryCollectorFromCatalog(appName, proxyInfo, cancellationToken, inventoryComponent);
        }

        /// <summary>
        /// Kills every process named InvColPC and then every process named invcol. A failure on one
        /// process, such as one that has already exited, is logged at debug level and the loop
        /// carries on.
        /// </summary>
        public static void KillInventoryCollectorAndItsChildren()
        {
            //Get all processes
            Process[] processes = Process.GetProcessesByName("InvColPC");
            foreach (Process process in processes)
            {
                try
                {
                    process.Kill();
                    _Logger.Debug("Killed Inventory collector process " + process.ProcessName);
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                }
            }

            Process[] childProcesses = Process.GetProcessesByName("invcol");
            foreach (Process childProcess in childProcesses)
            {
                try
                {
                    childProcess.Kill();
                    _Logger.Debug("Killed Inventory collector process " + childProcess.ProcessName);
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Dirty when the regenerate flag is set or the file is older than the configured cache
        /// timeout. For example, with a one-hour timeout a file written 90 minutes ago gives 5400
        /// &gt; 3600 and counts as dirty. Callers check that the file exists before calling.
        /// </summary>
        private static bool IsDirtyInventoryXmlFileCache()
        {
            // Verify that the cache has not timed out
            if (_regenrateICOutput)
                return true;

            DateTime lastWriteTime = File.GetLastWriteTime(InventoryCatalog.FilePath);
            var span = DateTime.Now.Subtract(lastWriteTime);
            _Logger.Debug(string.Format("Age of the existing inventory collector output file is {0} seconds", span.TotalSeconds));

            return span.TotalSeconds > ((TimeSpan)ServiceCfg.Applicability.CacheTimeoutPeriod).TotalSeconds;
        }

        /// <summary>
        /// Returns a file path rather than XML content. Checks run in order: demo file, missing
        /// output, stale cache, remediation parameters, component ID parameter, then validity of
        /// the existing output. Each failed check reruns the collector.
        /// </summary>
        public static string GetLatestInventoryXmlFile(string appName, CancellationToken cancellationToken,
            Action<float> updateStage = null,
            ProxyInfo proxyInfo = null, PdkCatalog inventoryComponent = null)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            // Demo mode - simply use the specified demo mode inventory file
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug("Demo Mode: Using the specified demo mode inventory file '" + ServiceCfg.DemoMode.InventoryFile + "'");

                // In demo mode progress is reported as complete at once, since nothing runs.
                updateStage?.Invoke(1);
                return ServiceCfg.DemoMode.InventoryFile;
            }

            // If previous inventory collector output does not exist run inventory collector
            if (!File.Exists(InventoryCatalog.FilePath))
            {
                _Logger.Info("Inventory collector output file does not exist. Getting system inventory.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }

            // Verify the age of the export output file
            if (IsDirtyInventoryXmlFileCache())
            {
                _Logger.Info("Inventory collector output file is too old. Updating system inventory.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }

            // Verify if the remediation parameters are set
            if (InventoryCollector.IsRemediationParametersSet())
            {
                _Logger.Info("New Inventory collector output required for remediation calls.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }

            // Verify if the component id parameters is set
            if (InventoryCollector.IsComponentIdParameterSet())
            {
                _Logger.Info("New Inventory collector output required for component id calls.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }

            // Verify that the existing inventory collector output is valid.
            var existingValidInventoryCollectorData = ValidateICDataAndGetICPath(InventoryCatalog.FilePath);
            // ValidateICDataAndGetICPath returns either the path it was given or an empty string,
            // so this equality test detects invalid data.
            if (existingValidInventoryCollectorData == string.Empty)
            {
                _Logger.Info("Existing inventory collector output data is invalid, re-generating the inventory collector output.");
                return GetUpdatedInventoryXmlFile(appName, cancellationToken, updateStage, proxyInfo, inventoryComponent);
            }

            // Use the existing inventory collector output
            return existingValidInventoryCollectorData;
        }

        /// <summary>
        /// Get existing inventory data for all components on the system
        /// </summary>
        /// <remarks>Fast</remarks>
        public static Inventory GetExistingInventory()
        {
            // Never runs the collector; returns null when neither a demo file nor existing output
            // is available.
            var invCollectorDoc = new XmlDocument();

            // Demo mode - simply use the specified demo mode inventory file
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug("Demo Mode: Loading the specified demo mode inventory file '" + ServiceCfg.DemoMode.InventoryFile + "'");
                invCollectorDoc.Load(ServiceCfg.DemoMode.InventoryFile);
            }
            else if (File.Exists(InventoryCatalog.FilePath))
            {
                _Logger.Info("Using existing inventory collector output file.");
                invCollectorDoc.Load(InventoryCatalog.FilePath);
            }
            else
            {
                return null;
            }
            // ScanInventory is given the XML text rather than a file path.
            var scanInventory = new ScanInventory(invCollectorDoc.InnerXml);
            var legacyOperatingSystem = scanInventory.GetOperatingSystemInfo();
            var legacyDevices = scanInventory.GetSystemDevices();
            var legacySystem = scanInventory.GetSystemInfo();

            // MapToArchitecture can throw for an unrecognised architecture name, and that
            // exception propagates to the caller.
            return new Inventory(scanInventory.GetTimeStamp(), MapToOperatingSystem(legacyOperatingSystem), MapToInventorySystem(legacySystem),MapToDevices(legacyDevices));
        }

        /// <summary>
        /// May run the collector through GetLatestInventoryXmlFile, with no proxy passed. Returns
        /// null when no valid output can be produced.
        /// </summary>
        public static Inventory GetInventory(string appName, CancellationToken cancellationToken,
            Action<float> updateStage = null,
            PdkCatalog catalog = null)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);

            var invCollectorDoc = new XmlDocument();
            ScanInventory scanInventory;

            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug("Demo Mode: Loading the specified demo mode inventory file '" + ServiceCfg.DemoMode.InventoryFile + "'");
                invCollectorDoc.Load(ServiceCfg.DemoMode.InventoryFile);
            }
            else
            {
                var invCollectorOutputFile = GetLatestInventoryXmlFile(appName, cancellationToken, updateStage, null, catalog);
                if (string.IsNullOrEmpty(invCollectorOutputFile))
                {
                    // An empty path means the collector could not produce valid data.
                    return null;
                }
                invCollectorDoc.Load(invCollectorOutputFile);
            }

            scanInventory = new ScanInventory(invCollectorDoc.InnerXml);
            var legacyOperatingSystem = scanInventory.GetOperatingSystemInfo();
            var legacyDevices = scanInventory.GetSystemDevices();
            var legacySystem = scanInventory.GetSystemInfo();

            return new Inventory(scanInventory.GetTimeStamp(), MapToOperatingSystem(legacyOperatingSystem), MapToInventorySystem(legacySystem),MapToDevices(legacyDevices));
        }

        /// <summary>
        /// Resolution order: test setting, then cached value, then WMI (skipped in demo mode), then
        /// the existing inventory file. The test value is returned each time without being cached.
        /// </summary>
        public static string GetSystemId()
        {
            if ((string)UserSettings.Configuration.MiscSettings.Test.TestSystemID != null)
            {
                _Logger.Info(string.Format("Using Test System ID: {0}", UserSettings.Configuration.MiscSettings.Test.TestSystemID));
                return UserSettings.Configuration.MiscSettings.Test.TestSystemID;
            }

            if (!String.IsNullOrEmpty(_systemId))
            {
                _Logger.Info("Using Cached System ID: " + _systemId);
                return _systemId;
            }

            if (!ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Info("Getting System ID from WMI");
                var systemIdFromWmi = GetSystemIdFromWmi();
                if (!string.IsNullOrWhiteSpace(systemIdFromWmi))
                {
                    _systemId = systemIdFromWmi;
                    _Logger.Info("System ID from WMI: " + _systemId);
                    return _systemId;
                }
            }
            // In demo mode, or when WMI gives nothing valid, the ID comes from the existing
            // inventory file without running the collector.
            var inventory = InventoryDomain.GetExistingInventory();
            if (inventory == null)
            {
                _Logger.Warn("Unable to get existing inventory");
                // An empty result is not cached, so a later call tries every source again.
                return String.Empty;
            }
            // An integral ID is written as at least four uppercase hex digits, e.g. 1234 becomes
            // "04D2".
            _systemId = String.Format("{0:X4}", inventory.System.SystemId);
            _Logger.Info("System ID from Inventory: " + _systemId);
            return _systemId;
        }

        /// <summary>
        /// Reads Win32_ComputerSystem properties in WMI's enumeration order. It first tries the
        /// second OEMStringArray entry and takes the text between its first '[' and first ']': for
        /// "abc[0A1B]", Remove gives "abc[0A1B" and Substring gives "0A1B". Returns the first value
        /// that IsValidSystemId accepts, uppercased, or an empty string.
        /// </summary>
        private static string GetSystemIdFromWmi()
        {
            var systemModel = string.Empty;
            try
            {
                using (var managementClass = new ManagementClass(@"\\.\root\cimv2:Win32_ComputerSystem"))
                {
                    foreach (ManagementObject mo in managementClass.GetInstances())
                    {
                        foreach (PropertyData properties in mo.Properties)
                        {
                            if (properties.Name.Equals("OEMStringArray", StringComparison.InvariantCultureIgnoreCase))
                            {
                                try
                                {
                                    // An array with fewer than two entries, or an entry without
                                    // brackets, throws inside this try and falls through to the
                                    // SKU property.
                                    var strArray = (string[])properties.Value;
                                    if (strArray != null && strArray.Length > 0)
                                    {
                                        systemModel = (strArray[1]).Remove(strArray[1].IndexOf(']')).Substring((strArray[1]).IndexOf('[') + 1);
                                        if (IsValidSystemId(systemModel))
                                        {
                                            return systemModel.ToUpperInvariant();
                                        }
                                        systemModel = string.Empty;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _Logger.Debug("Failed to get system ID from WMI using OEMStringArray Property", ex);
                                    systemModel = string.Empty;
                                }
                            }

                            // The SKU number is used only while no OEM value has been kept. A null
                            // property value throws in ToString, which the outer catch turns into
                            // an empty result.
                            if (string.IsNullOrEmpty(systemModel) && properties.Name.Equals("SystemSKUNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                systemModel = properties.Value.ToString();
                                if (IsValidSystemId(systemModel))
                                {
                                    return systemModel.ToUpperInvariant();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug("Unable to get system ID from WMI", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Accepts exactly four hex characters in any case, except "0000". For example, "0a1b"
        /// passes, while "0G12", "12345" and "0000" fail.
        /// </summary>
        private static bool IsValidSystemId(string systemId)
        {
            if (string.IsNullOrWhiteSpace(systemId))
            {
                return false;
            }

            if (systemId.Length != 4)
            {
                return false;
            }

            if (string.Equals(systemId, ALL_ZERO_SYSTEM_ID, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return systemId.ToUpperInvariant().ToCharArray().All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F'));
        }

        /// <summary>
        /// Archive the inventory collector output file by moving it to a backup file and deleting the orignal.
        /// </summary>
        public static void ArchiveInventoryXmlFile()
        {
            // Demo mode is skipped so the configured demo inventory file is never moved.
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                _Logger.Debug("Demo Mode: Skipping archiving of the inventory XML file");
                return;
            }

            var filename = InventoryCatalog.FilePath;

            try
            {
                if (!File.Exists(filename))
                {
                    _Logger.Info("Inventory XML file does not exist [" + filename + "]");
                    return;
                }

                // For example, out.xml becomes out.old. An existing .old file is deleted first
                // because File.Move will not overwrite it, and File.Delete does nothing when that
                // file is absent.
                var backup = Path.ChangeExtension(filename, ".old");
                File.Delete(backup);
                _Logger.Info("Moving the inventory XML file to [" + backup + "]");
                File.Move(filename, backup);
                // A successful move returns here; the delete below only runs when archiving threw.
                return;
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to archive the inventory XML file [" + filename + "]");
                _Logger.Error(ex.Message);
            }

            // As a second attempt, the output file is removed outright so stale data is not
            // reused.
            try
            {
                _Logger.Info("Deleting the inventory XML file [" + filename + "]");
                File.Delete(filename);
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to delete the inventory XML file [" + filename + "]");
                _Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Reports whether the file exists, treating any exception as absent, and records the
        /// answer in _isicExist.
        /// </summary>
        public bool ICExist(string FilePath)
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    _isicExist = true;
                }
                else
                {
                    _isicExist = false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(string.Format("IC file does not exist {0}", ex));
                _isicExist = false;
            }
            return _isicExist;
        }

        /// <summary>
        /// Devices whose ComponentID is present but not an integer are skipped. An empty
        /// ComponentID is only logged and the device is still mapped.
        /// </summary>
        private static List<InventoryDevice> MapToDevices(List<InvColDevice> legacyDevices)
        {
            var inventoryDevices = new List<InventoryDevice>();

            foreach (var legacyDevice in legacyDevices)
            {
                // Perform initial filter to verify ComponentID is numeric
                if (string.IsNullOrWhiteSpace(legacyDevice.ComponentID))
                {
                    _Logger.Info("Component ID is null/empty");
                }
                else
                {
                    int componentIdValue;
                    if (!int.TryParse(legacyDevice.ComponentID, out componentIdValue))
                    {
                        _Logger.Error("Ignoring device entry for '" + legacyDevice.Display + "'. Invalid ComponentID encountered: '" + legacyDevice.ComponentID + "'");
                        continue;
                    }
                }

                InventoryDevice inventoryDevice = null;
                bool hasComponentId = !string.IsNullOrWhiteSpace(legacyDevice.ComponentID);
                bool hasVendorId = !string.IsNullOrWhiteSpace(legacyDevice.VendorID);
                bool hasPnpProdId = !string.IsNullOrWhiteSpace(legacyDevice.PnpProductID);
                bool hasSwCompClassID = !string.IsNullOrWhiteSpace(legacyDevice.SoftwareComponentClassID);
                bool hasPackageFamilyName = !string.IsNullOrWhiteSpace(legacyDevice.PackageFamilyName);
                bool hasExtensionID = !string.IsNullOrWhiteSpace(legacyDevice.ExtensionID);

                // InvColComponent - ComponentID
                bool isSystemComponent = hasComponentId && !hasPnpProdId && !hasVendorId;

                // InvColPci - VendorID
                bool isPciComponent = hasVendorId && !hasComponentId;

                // InvColAcpiPnp - ComponentID, PnpProductID
                bool isAcpiPnpComponent = hasPnpProdId && hasComponentId;
                // Default used when no category matches, so every device that is not skipped adds
                // exactly one entry to the list.
                inventoryDevice = new InventoryComponentDevice();

                var display = legacyDevice.Display;
                var apps = MapToInventoryApplication(legacyDevice.DeviceApplications);

                // Later assignments replace earlier ones, so precedence runs extension, package
                // family, software class, ACPI/PnP, PCI, system component. For example, a device
                // with ComponentID "123", a PnpProductID and an ExtensionID ends up as an
                // InventoryExtensionDevice.
                if (isSystemComponent)
                {
                    inventoryDevice = new InventoryComponentDevice(uint.Parse(legacyDevice.ComponentID), display, apps, legacyDevice.ServiceTag);
                }

                if (isPciComponent)
                {
                    inventoryDevice = new InventoryPciDevice(

                        legacyDevice.VendorID,
                        legacyDevice.SubVendorID,
                        legacyDevice.DeviceID,
                        legacyDevice.SubDeviceID,
                        legacyDevice.Bus,
                        legacyDevice.Device,
                        legacyDevice.Function,
                            display, apps);
                }

                if (isAcpiPnpComponent)
                {
                    inventoryDevice = new InventoryAcpiPnpDevice(uint.Parse(legacyDevice.ComponentID), legacyDevice.AcpiID, legacyDevice.PnpID, legacyDevice.PnpProductID, legacyDevice.HardwareID, display, apps);
                }

                if (hasSwCompClassID)
                {
                    inventoryDevice = new InventorySoftwareComponentDevice(legacyDevice.SoftwareComponentClassID, display, apps);
                }

                if (hasPackageFamilyName)
                {
                    inventoryDevice = new InventoryApplicationComponentDevice(legacyDevice.PackageFamilyName, display, apps);
                }

                if (hasExtensionID)
                {
                    inventoryDevice = new InventoryExtensionDevice(legacyDevice.ExtensionID, display, apps, null);
                }

                inventoryDevices.Add(inventoryDevice);
            }
            return inventoryDevices;
        }

        /// <summary>
        /// Each application is mapped on its own; one that fails to map, for example on an unknown
        /// component type, is logged and left out while the rest are kept.
        /// </summary>
        private static List<InventoryApplication> MapToInventoryApplication(List<InvColApplication> legacyDeviceApplications)
        {
            var inventoryApplications = new List<InventoryApplication>();

            foreach (var legacyApp in legacyDeviceApplications)
            {
                try
                {
                    var app = new InventoryApplication(
                        ComponentType.Create(new ComponentTypeValue(legacyApp.ComponentType), null),
                        legacyApp.Version, legacyApp.PackageVersion,
                        legacyApp.Display, legacyApp.InboxDriver);
                    inventoryApplications.Add(app);
                }
                catch (Exception ex)
                {
                    _Logger.Warn("Unable to map InvColApplication '" + legacyApp.Display + "' to InventoryApplication", ex);
                }
            }

            return inventoryApplications;
        }

        private static InventorySystem MapToInventorySystem(InvColSystem legacySystem)
        {
            // Carries the system ID across unchanged; GetSystemId formats it later as hex.
            return new InventorySystem(legacySystem.SystemID);
        }

        private static InventoryOperatingSystem MapToOperatingSystem(InvColOperatingSystem legacyOs)
        {
            return new InventoryOperatingSystem(legacyOs.Vendor, MapToArchitecture(legacyOs.Arch), GetOperatingSystemVersion(legacyOs), GetServicePackVersion(legacyOs));
        }

        /// <summary>
        /// A blank minor version becomes "0", e.g. major "10", minor empty and build "19045" give
        /// "10.0.19045".
        /// </summary>
        private static string GetOperatingSystemVersion(InvColOperatingSystem legacyOs)
        {
            var minorVersion = string.IsNullOrWhiteSpace(legacyOs.MinorVersion) ? "0" : legacyOs.MinorVersion;
            return legacyOs.MajorVersion + "." + minorVersion + "." + legacyOs.BuildNumber;
        }
        /// <summary>
        /// No service pack (empty or "0" major) gives an empty string. A zero or empty minor gives
        /// only the major, e.g. "2". Otherwise both parts are joined, e.g. "2.1".
        /// </summary>
        private static string GetServicePackVersion(InvColOperatingSystem legacyOs)
        {
            if (string.IsNullOrEmpty(legacyOs.SPMajorVersion) || legacyOs.SPMajorVersion == "0")
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(legacyOs.SPMinorVersion) || legacyOs.SPMinorVersion == "0")
            {
                return legacyOs.SPMajorVersion;
            }

            return legacyOs.SPMajorVersion + "." + legacyOs.SPMinorVersion;
        }
        private static InventoryArchitecture MapToArchitecture(string legacyOsArch)
        {
            // Name lookup ignores case; a name that matches no InventoryArchitecture member makes
            // Enum.Parse throw ArgumentException.
            return (InventoryArchitecture)Enum.Parse(typeof(InventoryArchitecture), legacyOsArch, true);
        }

        /// <summary>
        /// Returns true only when VerificationProvider.VerifyHash confirms the file matches the
        /// given hash; both the attempt and the result are logged.
        /// </summary>
        public static bool ValidateFileHash(string filePath, string hashValue, HashType hashType, ILog customLogger = null)
        {
            bool validFileHash = false;

            #region File Hashing

            LogManager.CustomLog(customLogger, _Logger, (logger) => logger.Info(string.Format("Validating {0} file hash for {1}", hashType, Path.GetFileName(filePath))));
            if (VerificationProvider.VerifyHash(filePath, hashValue, hashType))
            {
                validFileHash = true;
            }
            LogManager.CustomLog(customLogger, _Logger, (logger) => logger.Info(string.Format("Valid {0} file hash: {1}", hashType, validFileHash)));

            #endregion File Hashing

            return validFileHash;
        }

        /// <summary>
        /// Get updated inventory application file system path.
        /// </summary>
        /// <returns></returns>
        private static string GetUpdatedInventoryAppPath()
        {
            // The update path is where new downloads land before being moved over the live
            // executable; an empty string is returned if it cannot be read.
            try
            {
                return InventoryCollector.UpdateExecutablePathName;
            }
            catch (Exception ex)
            {
                _Logger.Error("Unable to retrieve inventory application path.", ex);
                _Logger.Error(ex.StackTrace);
            }

            return string.Empty;
        }
        /// <summary>
        /// return file version if exists else 0.0.0.0
        /// </summary>
        /// <returns></returns>
        public static Version GetFileVersion(string file)
        {
            // Joins FileVersion with ProductPrivatePart, e.g. "1.2.3" and 4 give 1.2.3.4. A
            // FileVersion that already has four parts yields five components, which Version.Parse
            // rejects, and the catch returns 0.0.0.0. A missing file also gives 0.0.0.0.
            try
            {
                if (System.IO.File.Exists(file))
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(file);
                    return Version.Parse(string.Format(fvi.FileVersion + "." + fvi.ProductPrivatePart, string.Empty));
                }
                _Logger.Info(file + " doesnot exists. Returning 0.0.0.0 as Version ");
                return new Version ("0.0.0.0");
            }
            catch (Exception ex)
            {
                _Logger.Error("GetFileVersion failed: " + file + ". Returning 0.0.0.0 as Version");
                _Logger.Error(ex.StackTrace);
                return new Version("0.0.0.0");
            }
        }

        /// <summary>
        /// Validates the data output by the inventory collector and returns the valid path if the data is valid.
        /// Returns an empty string if the data is invalid.
        /// </summary>
        /// <param name="icPath"></param>
        /// <returns></returns>
        private static string ValidateICDataAndGetICPath(string icPath)
        {
            bool self_description_metadata_invalid;
            var validIC = icPath;

            // A throw while inspecting the data counts as invalid, so callers only ever get the
            // path back or an empty string.
            try
            {
                self_description_metadata_invalid = ScanInventory.IsICDataInvalid(validIC);
            }
            catch (Exception ex)
            {
                self_description_metadata_invalid = true;
                _Logger.Error("Error retrieving inventory collector data", ex);
            }

            // If IC exe/data retrieval/verification fails, don't attempt to rerun IC again.
            if (self_description_metadata_invalid)
            {
                _Logger.Info("Inventory collector data is invalid: " + validIC);
                validIC = string.Empty;
            }

            return validIC;
        }

        /// <summary>
        /// Returns true whenever an executable exists at the collector path after the catalog
        /// update, without checking its version or signature here.
        /// </summary>
        private static bool RetryDownloadInventory(string appName, ProxyInfo proxyInfo,
            CancellationToken cancellationToken, PdkCatalog inventoryComponent)
        {
            var downloadStatus = false;

            // Download the latest inventory collector version as the existing one is invalid
            UpdateInventoryCollectorFromCatalog(appName, proxyInfo, cancellationToken, inventoryComponent);
            if (File.Exists(InventoryCollector.ExecutablePathName))
            {
                _Logger.Info("Inventory collector re-downloaded");
                downloadStatus = true;

            }

            return downloadStatus;
        }

        private static int RunInventoryCollector(string inventoryApplicationPath, string icArguments, string appName, CancellationToken cancellationToken, Action<float> updateStage, bool tryWithFilterType)
        {
            IExecutionOperation icExecution = null;

            // The first attempt appends " -filtertype=0"; the recursive retry passes false and
            // uses the plain arguments.
            var icArgumentsWithFilterType = tryWithFilterType
                ? icArguments + string.Format(" -{0}={1}", IC_ARG_FILTERTYPE, IC_ARG_FILTERTYPE_VALUE_ZERO)
                : icArguments;

            _Logger.Info("IC exe path: " + inventoryApplicationPath + ", arguments: " + icArgumentsWithFilterType);

            var theArguments = icArgumentsWithFilterType;
            try
            {
                // With optimized download enabled, the collector runs from its own directory;
                // otherwise no working directory is given.
                if (InventoryDomainManifest.IsOptimizedICDownloadEnabled)
                {
                    icExecution = ExecutionFactory.CreateExecution(inventoryApplicationPath,
                        theArguments, includeOutput: true, includeError: true, workingDirectory: Path.GetDirectoryName(inventoryApplicationPath),
                        noWindow: true, asynchronous: false);
                        
                }
                else
                {
                    icExecution = ExecutionFactory.CreateExecution(inventoryApplicationPath,
                        theArguments, includeOutput: true, includeError: true, workingDirectory: null,
                        noWindow: true, asynchronous: false);
                }

                Task<ExecutionStatus> runInventoryCollectorTask = icExecution.StartAsync();

                _Logger.Info("Running " + icExecution.ExecutableBinaryPath + " " + icExecution.Arguments);

                var executionTimer = Stopwatch.StartNew();
                // Next elapsed-time threshold for logging; it advances by the interval each time
                // it is crossed.
                long elapsedTimeToBeLogged = IC_PROGRESS_REPORT_INTERVAL;

                // Polls the task until it completes, checking for cancellation on each pass. Every
                // two seconds it logs elapsed time and reports progress, e.g. at 2000 ms sqrt(2000
                // / 200000) gives 0.1.
                while (!runInventoryCollectorTask.IsCompleted && !runInventoryCollectorTask.IsFaulted)
                {
                    // Abort the operation if a cancellation has been requested.
                    Updates.AbortIfCanceled(appName, cancellationToken);

                    // The inventory collector process is still running and we're interested in the running duration so far.
                    long currentElapsedTime = executionTimer.ElapsedMilliseconds;
                    if (currentElapsedTime > elapsedTimeToBeLogged)
                    {
                        _Logger.Debug(string.Format("Inventory collector elapsed time = {0} seconds",
                                currentElapsedTime / 1000));
                        elapsedTimeToBeLogged += IC_PROGRESS_REPORT_INTERVAL;
                        if (updateStage != null)
                        {
                            // Taking the square root of the current ratio is done simply to make the progress bar
                            // go a bit faster in the beginning then slow down near the end.
                            updateStage(Math.Min(0.95f, (float)Math.Pow((double)currentElapsedTime / IC_PROGRESS_REPORT_BASELINE, 0.5)));
                        }
                    }

                }
                executionTimer.Stop();

                _Logger.Info(string.Format("Inventory collector exit code = {0}. Arguments = {1} ", icExecution.ExitCode, icArgumentsWithFilterType));

                _Logger.Info(string.Format("Total elapsed time = {0} seconds", executionTimer.ElapsedMilliseconds / 1000));
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so callers can kill the collector and clean up.
                throw;
            }
            catch (Exception ex)
            {
                // Other errors are only logged. The return below then retries once without
                // -filtertype if the first exit code was non-zero; the retry passes false, so
                // there are at most two runs.
                _Logger.Error("Exception while running inventory collector with arguments " + icArgumentsWithFilterType + ": "
                              + ex.GetType().Name + " - " + ex.Message + "\n" + ex.StackTrace);
            }

            // If -filtertype was used and returned non-zero, try again without -filtertype.
            return (tryWithFilterType && icExecution.ExitCode != 0)
                                        ? RunInventoryCollector(inventoryApplicationPath, icArguments, appName, cancellationToken, updateStage, false)
                                        : icExecution.ExitCode;
        }

        #endregion
    }
}
