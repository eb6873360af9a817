/*
 * Downloads and checks a list of update packages and returns one result for each package that it
 * processes. First it prepares the regular and plugin download directories, securing each one if
 * its path comes back valid and otherwise only creating it. Packages with no PluginId are then
 * fetched one file each into the download path, and each file is checked for size, hash and
 * signature. Plugin packages are resolved through the Pdk applicability cache into a group of
 * files under the plugin download path. Both phases share the package counter and byte counters
 * that drive UpdateStage progress, and both can defer packages while user activity is in progress.
 * Any exception is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Torritix.Obviria.UserActivityMonitor;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;

namespace Torritix.Obviria.Update.Operations
{
    abstract partial class UpdateOperation : Operation
    {
        /// <summary>
        /// Returns a list that may be shorter than packages, because it returns early when a
        /// directory cannot be secured and when the list is empty. Regular packages are always
        /// handled before plugin packages, so results keep that order. A successful regular package
        /// is returned as a rebuilt package info whose file field holds the full local path. A
        /// successful plugin package is returned unchanged.
        /// </summary>
        protected List<UpdateComponentDownloadResult> Download(List<TorritixUpdatePackageInfo> packages, Dictionary<string, object> extendedParameters, CancellationToken cancellationToken)
        {
            // Set only inside the regular-package loop, so that the catch block can name a
            // package. During the plugin phase it still holds the name of the last regular
            // package, or null if there was none.
            string packageName = null;
            try
            {
                List<UpdateComponentDownloadResult> results = new List<UpdateComponentDownloadResult>();

                // Ensure the download path's enclosing directory is secured, creating it if it doesn't exist
                bool validUniqueDownloadPath;
                // When the out flag is true, the whole tree is secured and the operation stops if
                // that fails. When it is false, the directory is only created if missing and no
                // permission work is done.
                string downloadPath = Settings.General.ServiceUniqueDownloadPath(out validUniqueDownloadPath);
                if (validUniqueDownloadPath)
                {
                    // Ensure the effective privileges of the download path's members are correct
                    bool downloadPathSecured = SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(downloadPath), true, true, _Logger);
                    SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, downloadPath);
                    if (!downloadPathSecured)
                    {
                        _Logger.Error("The download directory could not be secured, so the download was canceled");
                        // The list is still empty here, so the caller gets no per-package results
                        // when the directory cannot be secured.
                        return results;
                    }
                }
                else
                {
                    if (!Directory.Exists(downloadPath))
                    {
                        Directory.CreateDirectory(downloadPath);
                    }
                }

                // Ensure the plugin download path's enclosing directory is secured, creating it if it doesn't exist
                bool validUniquePluginDownloadPath;
                // Same pattern as the main download path. Both directories are prepared before the
                // empty-list check, so they exist even when there is nothing to download.
                string pluginDownloadPath = Settings.General.ServiceUniquePluginDownloadPath(out validUniquePluginDownloadPath);
                if (validUniquePluginDownloadPath)
                {
                    // Ensure the effective privileges of the plugin download path's members are correct
                    bool pluginDownloadPathSecured = SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(pluginDownloadPath), true, true, _Logger);
                    SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, pluginDownloadPath);
                    if (!pluginDownloadPathSecured)
                    {
                        _Logger.Error("The plugin download directory could not be secured, so the download was canceled");
                        return results;
                    }
                }
                else
                {
                    if (!Directory.Exists(pluginDownloadPath))
                    {
                        Directory.CreateDirectory(pluginDownloadPath);
                    }
                }

                // The empty-list check comes after directory preparation, so an empty call still
                // creates or secures both directories.
                if (!packages.Any())
                {
                    string text = "No packages to download";
                    _Logger.Info(text);
                    _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                    return results;
                }

                // packageCount counts regular and plugin packages together. packageNumber keeps
                // counting across both loops, so plugin progress numbering continues after the
                // last regular package.
                int packageCount = packages.Count;
                int packageNumber = 1;

                // Total expected bytes across every package, plugins included. It is the
                // denominator for all overall progress reports. Packages with FileSize 0 add
                // nothing.
                var totalSize = packages.Aggregate(0L, (value, item) => value + item.FileSize);

                long currentSize = 0L;
                long currentPluginSize = 0L;
                long pluginSize = 0L;
                // Overwritten for each plugin package before it is read, so this starting value is
                // never used in a calculation.
                bool isFileSizeZero = true;

                // A consent value on ApplicationInfo takes precedence, and the stored user consent
                // is used only when that value is null.
                var telemetryConsent = ApplicationInfo.TelemetryConsent ?? Settings.General.UserConsent;
                var telemetryHoldingDirectory = Settings.General.TelemetryHoldingDirectory;
                _Logger.Info(string.Format("Torritix Improvement Program Participation: {0}", telemetryConsent));
                System.Uri serviceURL = new System.Uri(PlatinumEventing.ServerUrl);
                WebProxy autoSelectedWebProxy = ProxySelector.GetAutoSelectedWebProxy(serviceURL, ProxyInfo);
                // The eventing object lives only for the regular-package loop and is disposed
                // before the plugin phase, so plugin downloads send no telemetry events.
                using (var eventing = new PlatinumEventing(ApplicationName, ApplicationVersion, telemetryHoldingDirectory, autoSelectedWebProxy, telemetryConsent, 60))
                {
                    bool retryDownload = false;
                    UserActivity userActivity = new UserActivity();
                    // Passed by ref to IsUserActivityInProgress, which can set it. Once
                    // retryDownload is true, every remaining regular package is reported with
                    // whatever value that call left here.
                    DownloadResultCode droc = unchecked((DownloadResultCode)(-1));
                    // Read once before the loop and copied into every successfully verified
                    // package that is rebuilt below.
                    CapsuleUpdate capsuleUpdateStatus = LocalSystem.GetCapsuleUpdateStatus();
                    BypassPassword bypassPasswordStatus = LocalSystem.GetBypassPasswordStatus();
                    foreach (var package in packages.Where(package => package.PluginId == null))
                    {
                        packageName = package.Name;
                        // The token is checked before each package, so cancellation takes effect
                        // between packages rather than only during a transfer.
                        AbortIfCanceled(cancellationToken);
                        UpdateOperationFileErrors errors = UpdateOperationFileErrors.NoError;

                        // Reports the start of this package. packageNumber is incremented even
                        // when the package is later skipped, deferred or rejected.
                        UpdateStage(packageNumber++, packageCount, package.Name, package.FileSize, false, itemId: package.ReleaseId);

                        // Only an explicit true counts. A missing, invalid or false parameter
                        // leaves the flag false.
                        bool isScheduled = (((bool?)ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extendedParameters)) == true);
                        bool isForceUpdate = (((bool?)ExtendedParameters.GetValidExtendedParameter("FORCEUPDATE", extendedParameters)) == true);
                        bool isHonorUserActivity = (((bool?)ExtendedParameters.GetValidExtendedParameter("HONOR_USER_ACTIVITY", extendedParameters)) == true);

                        // Set only by the scheduled user-activity branch. After the first
                        // deferral, the rest of the regular packages are recorded with the same
                        // code and are not checked or downloaded.
                        if (retryDownload)
                        {
                            results.Add(new UpdateComponentDownloadResult(droc, package));
                            continue;
                        }

                        // When the client process is running, the force flag is passed to the
                        // activity check and retryDownload is not set, so the next package is
                        // checked again. The scheduled and honor-activity branches are only tried
                        // when that process is not running.
                        if (UserSettings.Configuration.Constants.Client.IsDCUCLIClientProcessRunning() == true)
                        {
                            if (userActivity.IsUserActivityInProgress(ref droc, isForceUpdate))
                            {
                                _Logger.Info(string.Format("{0}, operation will continue after the user activity is over", droc));
                                results.Add(new UpdateComponentDownloadResult(droc, package));
                                continue;
                            }
                        }
                        else if (isScheduled && userActivity.IsUserActivityInProgress(ref droc, false))
                        {
                            retryDownload = true;
                            _Logger.Info(string.Format("{0}, AutoUpdate will continue after the user activity is over.", droc));
                            results.Add(new UpdateComponentDownloadResult(droc, package));
                            continue;
                        }
                        else if (isHonorUserActivity && userActivity.IsUserActivityInProgress(ref droc, false))
                        {
                            _Logger.Info(string.Format("{0}, Application = [{1}] Download is paused for the package {2}", droc, ApplicationName, package.ReleaseId));
                            results.Add(new UpdateComponentDownloadResult(droc, package));
                            continue;
                        }

                        // Check to ensure the full path does not escape download directory
                        string path = Path.GetFullPath(Path.Combine(downloadPath, package.File));
                        _Logger.Debug("Package: " + package.Name + ", File: " + package.File + ", Download Path: " + downloadPath + ", resulting file path = " + path);
                        // A trailing separator is appended so that a sibling directory whose name
                        // starts with the download directory's name does not pass the prefix test.
                        var preparedDownloadPath = downloadPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? downloadPath : (downloadPath + Path.DirectorySeparatorChar.ToString());
                        if (!(path.StartsWith(preparedDownloadPath)))
                        {
                            _Logger.Error("The download destination path is not properly rooted by the secured download path " + preparedDownloadPath + ".");
                            results.Add(new UpdateComponentDownloadResult(DownloadResultCode.FileDownloadError, package));
                            continue;
                        }

                        bool isDownload = false;
                        // A BIOS package is rejected only when a BIOS password is set, none was
                        // passed in the extended parameters, and bypass is reported as disabled.
                        // An enabled or any other bypass status lets it continue without a
                        // password.
                        if (Updates.IsBIOSUpdate(package))
                        {
                            var biosPasswordStatus = Updates.GetBiosPasswordSetStatusFromComponentType(ComponentType.Bios);
                            if (biosPasswordStatus.Equals(BiosPasswordStatus.Yes) && !IsBIOSPasswordPassed(extendedParameters))
                            {
                                // This reads the bypass status again at this point rather than
                                // using the value captured before the loop.
                                if (LocalSystem.GetBypassPasswordStatus() == BypassPassword.Disabled)
                                {
                                    var text = "BIOS password missing and BypassAdminPassword is disabled, installation of Package '" + package.Name + "' will be skipped";
                                    _Logger.Info(text);
                                    results.Add(new UpdateComponentDownloadResult(DownloadResultCode.PasswordMissingAdminIssue, package));
                                    continue;
                                }
                                else
                                {
                                    _Logger.Info("Bypass admin password is enabled/unknown. Proceeding with BIOS installation without password");
                                }
                            }
                        }

                        // An existing file is not downloaded again, but it still goes through the
                        // size, hash and signature checks below. isDownload records which case
                        // applied so that telemetry is sent only for real transfers.
                        if (!FilePathUtility.CheckFileExists(path, null))
                        {
                            isDownload = true;
                            _Logger.Debug("Attempting download of " + package.Name + " from " + package.DownloadUri.AbsoluteUri + " to " + path);
                            // Telemetry events are sent only for sources other than file and ftp
                            // URIs. The same scheme test guards the failure and completion events.
                            if (package.DownloadUri.Scheme != Uri.UriSchemeFile && package.DownloadUri.Scheme != Uri.UriSchemeFtp)
                            {
                                eventing.SendDownloadStartedEvent(package.DownloadUri.AbsoluteUri, package.File, package.ReleaseId);
                            }
                            // The interrupt callback passes each transfer report to
                            // ReportActualTransferSize for this package. A false return means the
                            // download is treated as incomplete.
                            if (!RemoteFile.Download(ApplicationIdentifier, package.DownloadUri, path, ProxyInfo, cancellationToken, interruptFunction: (fro) => ReportActualTransferSize(package, fro)))
                            {
                                _Logger.Warn("Incomplete download of package " + package.Name + " from " + package.DownloadUri.AbsoluteUri + " to " + path);
                                _Logger.ActivityNormal(ApplicationName, "Download incomplete '" + package.Name + "'.", memberName: "Download");
                                results.Add(new UpdateComponentDownloadResult(DownloadResultCode.FileDownloadError, package));
                                errors = UpdateOperationFileErrors.DownloadError;
                                if (package.DownloadUri.Scheme != Uri.UriSchemeFile && package.DownloadUri.Scheme != Uri.UriSchemeFtp)
                                {
                                    eventing.SendDownloadFailedEvent(errors.ToString(), package.HashValue, package.File, package.FileSize.ToString(), package.ReleaseId, package.DownloadUri.AbsoluteUri);
                                }
                                // A failed transfer skips verification and deletion, because its
                                // result and failure event are already recorded.
                                continue;
                            }
                            else
                            {
                                currentSize += package.FileSize;
                                // The catalog size is added to currentSize rather than the real
                                // file length, so overall progress reaches totalSize only if every
                                // catalog size is accurate.
                                UpdateStage(package.FileSize, package.FileSize, currentSize, totalSize, true, package.Name, itemReleaseId: package.ReleaseId);
                                _Logger.Info("Downloaded package " + package.Name + " from " + package.DownloadUri.AbsoluteUri + " to " + path);
                                _Logger.ActivityNormal(ApplicationName, string.Format("Downloaded '{0}' [{1} Bytes]", package.Name, package.FileSize), memberName: "Download");
                            }
                        }
                        else
                        {
                            isDownload = false;
                            currentSize += package.FileSize;
                            UpdateStage(package.FileSize, package.FileSize, currentSize, totalSize, true, package.Name, itemReleaseId: package.ReleaseId);
                            _Logger.Info("Package " + package.Name + " already exists at " + path + ", skipping download");
                            _Logger.ActivityNormal(ApplicationName, "Package '" + package.Name + "' already exists, skipping download.", memberName: "Download");
                        }

                        _Logger.Info("Verifying package size: " + path);
                        // This default is used only if errors ends up non-zero. Each failed check
                        // below overwrites result, so the last failing check decides the code: if
                        // both size and signature fail, result is FileSignatureInvalid while
                        // errors holds both flags.
                        DownloadResultCode result = DownloadResultCode.FileDownloadError;
                        FileInfo info = new FileInfo(path);
                        // Omitted packages will have zero size
                        if ((package.FileSize > 0) && (package.FileSize != info.Length))
                        {
                            var text = string.Format("Package '{0}' file size check failed ({1})/ Actual ({2}).", package.Name, package.FileSize, info.Length);
                            _Logger.Warn(text);
                            _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                            errors |= UpdateOperationFileErrors.FileSizeError;
                            result = DownloadResultCode.PackageValidationFailure;
                        }

                        _Logger.Info("Verifying package check sum: " + path);
                        try
                        {
                            // A missing hash value is treated as a failed hash check rather than a
                            // skipped one.
                            if ((package.HashValue == null) ||
                                !VerificationProvider.VerifyHash(path, package.HashValue, package.HashAlgorithm))
                            {
                                _Logger.Warn("Package '" + package.Name + "' has invalid check sum [" + package.HashAlgorithm + "][" + package.HashValue + "]");
                                _Logger.ActivityNormal(ApplicationName, "Package '" + package.Name + "' has invalid check sum.", memberName: "Download");
                                errors |= UpdateOperationFileErrors.HashError;
                                result = DownloadResultCode.FileContentInvalid;
                            }
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error("Error verifying Package '" + package.Name + "'");
                            _Logger.Error(ex.Message, ex);
                            errors |= UpdateOperationFileErrors.HashError;
                            result = DownloadResultCode.FileContentInvalid;
                        }

                        _Logger.Info("Verifying package signature: " + path);
                        // The signature check always runs, even when size or hash has already
                        // failed, so errors can collect every failing flag for the telemetry
                        // message.
                        if (!VerificationProvider.IsTorritixSigned(path))
                        {
                            var text = string.Format("Package '{0}' [{1}] is not signed.", package.Name, package.DownloadUri);
                            _Logger.Warn(text);
                            _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                            errors |= UpdateOperationFileErrors.SignatureError;
                            result = DownloadResultCode.FileSignatureInvalid;
                        }

                        // Any failed check deletes the file, including one that was already on
                        // disk before this call, so a later run has to download it again.
                        if (errors != UpdateOperationFileErrors.NoError)
                        {
                            string message = "Failed, deleting Package '" + package.Name + "' [" + package.File + "]";
                            _Logger.Warn(message);
                            _Logger.ActivityNormal(ApplicationName, message, memberName: "Download");
                            // A failure to delete is logged, and the failed result is still
                            // recorded for the package.
                            try
                            {
                                File.Delete(path);
                            }
                            catch (Exception ex)
                            {
                                _Logger.Error("Failed to delete invalid download. Maybe this is an attempted exploit?");
                                _Logger.Error(ex.Message, ex);
                            }
                            results.Add(new UpdateComponentDownloadResult(result, package));

                            // A failure event is sent only when this call did the transfer. A
                            // pre-existing file that fails verification is deleted with no event.
                            if (isDownload && (package.DownloadUri.Scheme != Uri.UriSchemeFile && package.DownloadUri.Scheme != Uri.UriSchemeFtp))
                            {
                                eventing.SendDownloadFailedEvent(errors.ToString(), package.HashValue, package.File, package.FileSize.ToString(), package.ReleaseId, package.DownloadUri.AbsoluteUri);
                            }
                        }
                        else
                        {
                            _Logger.ActivityNormal(ApplicationName, "Package '" + package.Name + "' verified.", memberName: "Download");
                            _Logger.Info("Package '" + package.Name + "' [" + package.File + "] verified.");

                            if (isDownload && (package.DownloadUri.Scheme != Uri.UriSchemeFile && package.DownloadUri.Scheme != Uri.UriSchemeFtp))
                            {
                                eventing.SendDownloadCompletedEvent(package.File, package.HashValue, package.ReleaseId, package.DownloadUri.AbsoluteUri);
                            }
                            // The package is rebuilt with the verified local path in place of the
                            // original file value. Both BIOS password status and BitLocker
                            // protection are reset to NotDetermined, and the capsule and bypass
                            // statuses are read once before the loop.
                            var updatedPackage = new TorritixUpdatePackageInfo(package.Identifier, package.ReleaseId, package.Name, package.VendorVersion,
                                package.TorritixVersion, package.ReleaseDate, package.Criticality, package.ComponentType,
                                package.Category, package.IsInventoryComponent, package.IsIsvLocked, package.DownloadUri,
                                path, package.FileSize, package.HashValue, package.HashAlgorithm, package.Description,
                                package.Dependencies, package.HasDependency, package.IsDependency, package.IsDockUpdate, package.IsRebootRequiredToContinue,
                                package.ImportantInfoUrl, package.ComponentIdMatchingInventory, package.InventoryVersion, package.SharedModules, package.Certifications, package.PluginId,
                                package.IsPowerAdapterRequired, BiosPasswordStatus.NotDetermined, false, BitLockerProtection.NotDetermined,
                                capsuleUpdateStatus, bypassPasswordStatus);

                            results.Add(new UpdateComponentDownloadResult(DownloadResultCode.NoError, updatedPackage));
                        }
                    }
                }

                // Plugin packages depend on the Pdk cache. If the cache is empty, each plugin
                // package is reported as FileDownloadError and the method returns without
                // attempting any plugin transfer.
                var applicabilityCacheManager = ApplicabilityCachesManager.GetCacheInstance(Domain.CacheCatalogType.Pdk);
                if (applicabilityCacheManager.IsEmpty)
                {
                    foreach (var package in packages.Where(package => package.PluginId != null))
                    {
                        string text = "Downloading failed Plugin '" + package.Description + "'";
                        _Logger.Warn(text);
                        _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                        results.Add(new UpdateComponentDownloadResult(DownloadResultCode.FileDownloadError, package));
                    }
                    return results;
                }
                var sourceCache = applicabilityCacheManager.GetData();
                // This is a separate deferral flag and code for the plugin phase. A deferral in
                // the regular loop does not carry over, so plugins are checked for user activity
                // again.
                bool retryPluginDownload = false;
                UserActivity pluginUserActivity = new UserActivity();
                DownloadResultCode dorc = unchecked((DownloadResultCode)(-1));

                foreach (var package in packages.Where(package => package.PluginId != null))
                {
                    AbortIfCanceled(cancellationToken);
                    // Plugin packages are not protected by the cancellation catch in the regular
                    // loop. A cancellation here goes to the outer catch, which logs packageName
                    // from the regular phase.
                    UpdateStage(packageNumber++, packageCount, package.Name, package.FileSize, false, itemId: package.ReleaseId);

                    bool isScheduled = ((bool?)ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extendedParameters)) == true;
                    bool isForceUpdate = ((bool?)ExtendedParameters.GetValidExtendedParameter("FORCEUPDATE", extendedParameters)) == true;
                    bool isHonorUserActivity = ((bool?)ExtendedParameters.GetValidExtendedParameter("HONOR_USER_ACTIVITY", extendedParameters)) == true;

                    // Follows the same deferral rules as the regular loop: after one scheduled
                    // deferral, all remaining plugin packages get the same code with no further
                    // checks.
                    if (retryPluginDownload)
                    {
                        results.Add(new UpdateComponentDownloadResult(dorc, package));
                        continue;
                    }
                    if (UserSettings.Configuration.Constants.Client.IsDCUCLIClientProcessRunning() == true)
                    {
                        if (pluginUserActivity.IsUserActivityInProgress(ref dorc, isForceUpdate))
                        {
                            _Logger.Info(string.Format("{0}, operation will continue after the user activity is over.", dorc));
                            results.Add(new UpdateComponentDownloadResult(dorc, package));
                            continue;
                        }
                    }
                    else if (isScheduled && pluginUserActivity.IsUserActivityInProgress(ref dorc, false))
                    {
                        retryPluginDownload = true;
                        _Logger.Info(string.Format("{0}, AutoUpdate will continue after the user activity is over.", dorc));
                        results.Add(new UpdateComponentDownloadResult(dorc, package));
                        continue;
                    }
                    else if (isHonorUserActivity && pluginUserActivity.IsUserActivityInProgress(ref dorc, false))
                    {
                        _Logger.Info(string.Format("{0}, Application = [{1}] Download is paused for the package {2}", dorc, ApplicationName, package.ReleaseId));
                        results.Add(new UpdateComponentDownloadResult(dorc, package));
                        continue;
                    }
                    pluginSize = package.FileSize;
                    ComponentRequestInfo componentRequestInfo;
                    // PluginId is non-null because of the Where filter, so the cast cannot fail
                    // here. A plugin with no entry in the cache dictionary is reported as
                    // FileDownloadError.
                    if (sourceCache.ComponentRequestInfoDictionary.TryGetValue((Guid)package.PluginId, out componentRequestInfo))
                    {
                        bool success = false;
                        bool fileVerified = false;

                        // The package Identifier selects one request group within the plugin's
                        // cache entry. Each item in that group is a separate file to fetch.
                        var requestGroupInfo = componentRequestInfo.GetGroup(package.Identifier);
                        string text = String.Format("Downloading {0} files for Plugin - '{1}' Pluginid - '{2}' Groupid - '{3}'", requestGroupInfo.RequestItemList.Count, requestGroupInfo.Description, package.PluginId, requestGroupInfo.UniqueID);
                        _Logger.Info(text);
                        _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");

                        // When any item lacks a size, progress uses an even split of the package
                        // size instead of per-item sizes. For example, a FileSize of 1000 over 3
                        // items gives 333 per item with a remainder of 1.
                        isFileSizeZero = requestGroupInfo.RequestItemList.Any(item => item.FileSize == 0);
                        long computedFileSize = package.FileSize / requestGroupInfo.RequestItemList.Count;
                        long reminder = package.FileSize % requestGroupInfo.RequestItemList.Count;

                        // The items are processed in order. A bad path, a failed transfer or a new
                        // download that fails verification stops the group at that item.
                        foreach (var requestItemInfo in requestGroupInfo.RequestItemList)
                        {
                            // Each target path must be canonical under the plugin download path.
                            // The first item that fails stops the group with success false.
                            if (!Updates.CheckPathIsCanonicalized(pluginDownloadPath, requestItemInfo.FilePathName))
                            {
                                text = "Invalid plugin file path [" + requestItemInfo.FilePathName + "], skipping download";
                                _Logger.Warn(text);
                                _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                                success = false;
                                break;
                            }
                            // An existing file is verified in place instead of being fetched
                            // again. Its bytes count toward progress only if it verifies, and an
                            // unverified existing file does not stop the loop.
                            if (System.IO.File.Exists(requestItemInfo.FilePathName))
                            {
                                text = "Plugin file '" + requestItemInfo.FilePathName + "' already exists, skipping download";
                                _Logger.Info(text);
                                _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                                fileVerified = VerifyPluginDownload(requestItemInfo);
                                success = true;
                                if (fileVerified)
                                {
                                    long currentItemFileSize = ComputeItemFileSize(isFileSizeZero, requestItemInfo, computedFileSize);
                                    currentSize += currentItemFileSize;
                                    currentPluginSize += currentItemFileSize;
                                    UpdateStage(currentPluginSize, package.FileSize, currentSize, totalSize, false, package.Name, itemReleaseId: package.ReleaseId);
                                }
                            }
                            // This test runs separately rather than as an else, so a file that is
                            // absent at this point is downloaded even if the branch above had run.
                            if (!System.IO.File.Exists(requestItemInfo.FilePathName))
                            {
                                text = "Downloading plugin file '" + requestItemInfo.FilePathName + "'";
                                _Logger.Info(text);
                                _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                                if (
                                    !RemoteFile.Download(ApplicationIdentifier, requestItemInfo.RequestUri,
                                        requestItemInfo.FilePathName, ProxyInfo, cancellationToken, interruptFunction: (fro) => ReportActualTransferSize(package, fro)))
                                {
                                    text = String.Format("Download failed '{0}', skipping any remaining files", requestItemInfo.RequestUri);
                                    _Logger.Warn(text);
                                    _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                                    success = false;
                                    break;
                                }

                                // Progress is credited before verification, so a file that then
                                // fails verification still counts toward currentSize.
                                long currentItemFileSize = ComputeItemFileSize(isFileSizeZero, requestItemInfo, computedFileSize);
                                currentSize += currentItemFileSize;
                                currentPluginSize += currentItemFileSize;
                                UpdateStage(currentPluginSize, package.FileSize, currentSize, totalSize, false, package.Name, itemReleaseId: package.ReleaseId);
                                fileVerified = VerifyPluginDownload(requestItemInfo);
                                success = true;
                                // Only a newly downloaded file that fails verification ends the
                                // group. success stays true, so the result below becomes
                                // FileContentInvalid.
                                if (!fileVerified)
                                {
                                    _Logger.Info("File [" + requestItemInfo.FilePathName + "] could not be verified");
                                    break;
                                }
                            }
                        }
                        // The remainder of the even split is added once after the loop, so a
                        // complete group counts the full package size (333 × 3 + 1 = 1000). It is
                        // added even when the loop stopped early.
                        if (isFileSizeZero)
                        {
                            currentSize += reminder;
                            currentPluginSize += reminder;
                        }
                        // Reports the plugin package as finished, whatever the outcome, before the
                        // result is recorded.
                        UpdateStage(currentPluginSize, package.FileSize, currentSize, totalSize, true, package.Name, itemReleaseId: package.ReleaseId);
                        // Both flags come from the last item handled. A group passes only when
                        // that item was fetched or found and it verified.
                        if (success && fileVerified)
                        {
                            text = string.Format("Downloaded {0} files for Plugin '{1}'", requestGroupInfo.RequestItemList.Count, requestGroupInfo.Description);
                            _Logger.Info(text);
                            _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                            results.Add(new UpdateComponentDownloadResult(DownloadResultCode.NoError, package));
                        }
                        else
                        {
                            // fileVerified starts false, so a stop before any file verified, such
                            // as a bad path on the first item or a failed first transfer, gives
                            // FileContentInvalid. FileDownloadError appears only when the last
                            // verification passed but success is false.
                            if (!fileVerified)
                                results.Add(new UpdateComponentDownloadResult(DownloadResultCode.FileContentInvalid, package));
                            else
                                results.Add(new UpdateComponentDownloadResult(DownloadResultCode.FileDownloadError, package));
                        }
                    }
                    else
                    {
                        string text = "Downloading failed for Plugin '" + package.Description + "'";
                        _Logger.Warn(text);
                        _Logger.ActivityNormal(ApplicationName, text, memberName: "Download");
                        results.Add(new UpdateComponentDownloadResult(DownloadResultCode.FileDownloadError, package));
                    }
                }


                return results;
            }
            catch (Exception ex)
            {
                // Every exception is logged with the last regular package name and then rethrown
                // unchanged, so a partial results list is never returned.
                _Logger.Warn("Incomplete download of Package Name - " + packageName);
                _Logger.Error(ex.Message, ex);
                throw;
            }
        }


        /// <summary>
        /// Returns the byte amount to credit for one plugin file. In even-split mode it returns the
        /// per-item share regardless of the item's own size, otherwise the item's catalog size. The
        /// caller adds the split remainder separately, once per package.
        /// </summary>
        private long ComputeItemFileSize(bool isFileSizeZero, ComponentRequestItemInfo itemInfo, long computedSize)
        {
            if (isFileSizeZero)
            {
                _Logger.Info(string.Format("FileSize : [{0}]", computedSize));
                return computedSize;
            }

            _Logger.Info(string.Format("FileSize : [{0}]", itemInfo.FileSize));
            return itemInfo.FileSize;
        }
    }
}
