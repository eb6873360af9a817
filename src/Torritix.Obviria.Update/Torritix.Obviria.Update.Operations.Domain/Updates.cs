/*
 * Static helpers that the update operations use to classify update packages, manage package files
 * on disk and check for cancellation. BIOS and firmware packages are the ones treated as needing a
 * power adapter, touching TPM measurements and needing BIOS password and BitLocker checks. The
 * BIOS password status is read from WMI once and cached in static fields until
 * ResetBiosPasswordStatusValues clears them. DeleteNotApplicableFiles secures a newly created
 * download directory, then hands the list of expected package paths to a recursive pass that
 * deletes every other file and every directory left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using System.Management;
using Torritix.Obviria.ServiceShell.Logger;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal class Updates
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof (Updates));
     
        /// <summary>
        /// Cached result of the WMI BIOS password query, shared by every caller; it stays NotSet
        /// until the first BIOS or firmware lookup.
        /// </summary>
        private static BiosPasswordStatus _BIOSPASSWORDSTATUS = BiosPasswordStatus.NotSet;
        /// <summary>
        /// Set once the WMI query has run, so later lookups return the cached status even if the
        /// query produced an unhelpful value.
        /// </summary>
        private static bool _WMIQUERYATTEMPTED = false;
        /// <summary>
        /// Password type passed to the WMI query; only the admin password status is checked.
        /// </summary>
        private const string _BIOSPASSWORDTYPE = "Admin";

        /// <summary>
        /// Splits packages by the major file version of the package executable; a major part of
        /// DUP_FRAMEWORK_VERSION (3) or higher counts as the newer framework.
        /// </summary>
        public static bool Is3XDup(TorritixUpdatePackageInfo packageInfo)
        {
            // A missing package file is reported as not 3.x, so IsLegacyDup returns true for it.
            if (!File.Exists(packageInfo.File))
            {
                return false;
            }

            var fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(packageInfo.File);
            return fvi.FileMajorPart >= DUP_FRAMEWORK_VERSION;
        }

        /// <summary>
        /// Exact complement of Is3XDup, including the missing-file case.
        /// </summary>
        public static bool IsLegacyDup(TorritixUpdatePackageInfo packageInfo)
        {
            return !Is3XDup(packageInfo);
        }

        /// <summary>
        /// Abbreviated and simplified logic code for determining if an update requires a power adapter.
        /// </summary>      
        /// <returns>True if a UPS or power adapter is required</returns>
        public static bool RequiresPowerAdapter(TorritixUpdatePackageInfo packageInfo)
        {
            if (packageInfo.ComponentType.Equals(ComponentType.Bios) || packageInfo.ComponentType.Equals(ComponentType.Firmware))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Abbreviated and simplified logic code for determining if an update requires a power adapter.
        /// </summary>      
        /// <returns>True if a UPS or power adapter is required</returns>
        public static bool RequiresPowerAdapterFromComponentType(ComponentType componentType)
        {
            if (componentType.Equals(ComponentType.Bios) || componentType.Equals(ComponentType.Firmware))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// BIOS and firmware packages get the cached admin password status, and every other type
        /// gets NotApplicable without touching WMI.
        /// </summary>
        public static BiosPasswordStatus GetBiosPasswordSetStatusFromComponentType(ComponentType componentType)
        {
            if (!componentType.Equals(ComponentType.Bios) && !componentType.Equals(ComponentType.Firmware))
            {
                return BiosPasswordStatus.NotApplicable;
            }

            // Only the first qualifying call pays for the WMI query; call
            // ResetBiosPasswordStatusValues to force a fresh read.
            if (!_WMIQUERYATTEMPTED)
            {
                _BIOSPASSWORDSTATUS = LocalSystem.GetBiosPasswordStatusFromWmi(_BIOSPASSWORDTYPE);
                _WMIQUERYATTEMPTED = true;
            }

            return _BIOSPASSWORDSTATUS;
        }

        /// <summary>
        /// BIOS and firmware packages are checked for BitLocker on any OS volume.
        /// isBitlockerStatusLogged is passed by reference to LocalSystem so the caller can track
        /// whether the status has already been logged.
        /// </summary>
        public static BitLockerProtection GetBitLockerFeatureStatusFromComponentTye(ComponentType componentType, ref bool isBitlockerStatusLogged)
        {
            BitLockerProtection bitLockerStatus;
            if (!componentType.Equals(ComponentType.Bios) && !componentType.Equals(ComponentType.Firmware))
            {
                bitLockerStatus = BitLockerProtection.NotApplicable;
            }
            else
            {
                try
                {
                    if (LocalSystem.IsBitLockerEnabledOnAnyOSVolume(ref isBitlockerStatusLogged))
                    {
                        bitLockerStatus = BitLockerProtection.On;
                    }
                    else
                    {
                        bitLockerStatus = BitLockerProtection.Off;
                    }
                }
                catch (Exception)
                {
                    bitLockerStatus = BitLockerProtection.State_undetermined;
                    _Logger.Info(" BitLocker Protection : Unknown ");
                }
            }
            return bitLockerStatus;
        }

        /// <summary>
        /// Clears both cache fields together so the next BIOS or firmware lookup queries WMI again.
        /// </summary>
        public static void ResetBiosPasswordStatusValues()
        {
            _BIOSPASSWORDSTATUS = BiosPasswordStatus.NotSet;
            _WMIQUERYATTEMPTED = false;
        }

        /// <summary>
        /// Same BIOS-or-firmware test as RequiresPowerAdapter.
        /// </summary>
        public static bool AffectsTpmMeasurements(TorritixUpdatePackageInfo packageInfo)
        {
            if (packageInfo.ComponentType.Equals(ComponentType.Bios) || packageInfo.ComponentType.Equals(ComponentType.Firmware))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the update is a BIOS update.
        /// </summary>               
        /// <returns>True if the update is a BIOS update, otherwise False.</returns>
        public static bool IsBIOSUpdate(TorritixUpdatePackageInfo packageInfo)
        {
            if (packageInfo.ComponentType.Equals(ComponentType.Bios))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the update is a BIOS update.
        /// </summary>               
        /// <returns>True if the update is a BIOS update, otherwise False.</returns>
        public static bool IsBIOSUpdate(SoftwareComponent softwareComponent)
        {
            // Builds a domain ComponentType from the XML model's raw value and display text so it
            // can be compared with ComponentType.Bios like the package-info overload.
            var componentType = ComponentType.Create(new ComponentTypeValue(softwareComponent.ComponentType.Value), softwareComponent.ComponentType.Display.Value);
            if (componentType.Equals(ComponentType.Bios))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the package log path from the package file name with its extension changed to
        /// .txt. For example, a package file named pkg.exe gives pkg.txt inside the package log
        /// directory.
        /// </summary>
        public static string DefaultLogPath(TorritixUpdatePackageInfo torritixUpdatePackageInfo)
        {
            // An empty or null package file name yields an empty string, and no directory is
            // created.
            if (string.IsNullOrEmpty(torritixUpdatePackageInfo.File))
            {
                return string.Empty;
            }

            string rootLogDir = FilePathUtility.UpdatePackageLogPath;
            // The log directory is created when missing. A failure here is only logged, and the
            // path is still returned.
            CreateDirectory(rootLogDir);

            string logFileName = Path.ChangeExtension(Path.GetFileName(torritixUpdatePackageInfo.File), ".txt");
            string logFilePath = Path.Combine(rootLogDir, logFileName);
            return logFilePath;
        }

        /// <summary>
        /// Returns true when the directory exists or was created. Errors are logged as warnings and
        /// reported as false.
        /// </summary>
        private static bool CreateDirectory(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                return true;
            }
            catch (Exception e)
            {
                _Logger.Warn("Unable to create directory: " + folderPath);
                _Logger.Warn(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Check if the specified file is rooted by the specified ancestor directory.
        /// For example /hello/world/foo is rooted by /hello.
        /// </summary>
        /// <param name="basePath">File path of the ancestor</param>
        /// <param name="fullPath">File path of the offspring</param>
        /// <returns>True if the offspring is rooted by the specified ancestor, otherwise false.</returns>
        public static bool CheckPathIsCanonicalized(string basePath, string fullPath)
        {
            // Either path null or empty is treated as not rooted.
            if (String.IsNullOrEmpty(basePath) || String.IsNullOrEmpty(fullPath)) return false;
            try
            {
                // Both paths are expanded with GetFullPath, which resolves relative segments such
                // as "..", and then given a trailing separator. With the separator, a base of
                // /hello does not match /helloworld/x, because "/hello/" is not a prefix of
                // "/helloworld/x/". A full path equal to the base also passes.
                string canonicalizedFullPath = Path.GetFullPath(fullPath);
                if (!canonicalizedFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    canonicalizedFullPath += Path.DirectorySeparatorChar.ToString();
                }
                string canonicalizedBasePath = Path.GetFullPath(basePath);
                if (!canonicalizedBasePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    canonicalizedBasePath += Path.DirectorySeparatorChar.ToString();                                    
                }                                                

                bool result = canonicalizedFullPath.StartsWith(canonicalizedBasePath);
                if (!result)
                {
                    _Logger.Error("File " + fullPath + " is not properly rooted by " + basePath);
                }
                return result;
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="file">The full file path of the file to delete.</param>
        /// <param name="customLogger">Optional participant logger</param>
        public static void TryDeleteFile(string file, ILog customLogger = null)
        {
            // Up to three attempts with no delay between them. The loop only breaks after a
            // successful delete, so a missing file is simply checked three times. The retry value
            // logged after each failure counts down 2, 1, 0.
            int retry = 3;
            while (retry-- > 0)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                        // CustomLog lets an optional caller-supplied logger take these messages
                        // alongside the class logger.
                        LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Deleted [" + file + "]"));
                        break;
                    }
                }
                catch (Exception e)
                {   
                    LogManager.CustomLog(customLogger, _Logger, logger => logger.Warn(string.Format("Unable to delete: {0} , retrying[{1}]...", file, retry)));
                    LogManager.CustomLog(customLogger, _Logger, logger => logger.Error(e.Message));
                }
            }
        }
        
        public static void DeleteNotApplicableFiles(List<TorritixUpdatePackageInfo> systemUpdates)
        {
            // Both flags are fixed to true for the directory-securing call below.
            const bool isSecureRequired = true;
            const bool performLocalOperation = true;
            bool isNewDirectory = false;
            // The out flag reports whether the download directory was just created; only a new
            // directory is secured here.
            string downloadPath = Settings.General.ServiceUniqueDownloadPath(out isNewDirectory);

            DirectoryInfo serviceDownloadDir = new DirectoryInfo(downloadPath);
            if (isNewDirectory)
            {                      
                //* Fix the security
                var result = SecureFileUtility.SecureDirectoryTree(serviceDownloadDir, isSecureRequired, performLocalOperation, _Logger, false);               
                SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, downloadPath);
                // When a new directory could not be secured, cleanup is abandoned so that nothing
                // inside it is deleted based on an unverified tree.
                if (!result)
                {
                    // If the creator isn't secure there is no guarantee that we will detect tampering of what exists, or what is added.
                    // The most practical solution is to stop.  Continuing with a tampered directory structure creates a security exposure.
                    _Logger.Error("The download directory could not be secured, skipping the directory cleanup");                   
                    return;
                }            

            }            

            // No download directory means nothing to clean.
            if (!Directory.Exists(downloadPath))
            {
                return;
            }

            _Logger.Info("Analyzing " + downloadPath + "...");
            //* To limit the confusion and to conform to the CERLS process, enforce a non-null value by allocating a zero length List.
            if (systemUpdates == null)
            {
                systemUpdates = new List<TorritixUpdatePackageInfo>(0);
            }
            // Package paths are combined with the download path and normalized with GetFullPath so
            // they can be matched exactly against FileInfo.FullName in the recursive pass. Every
            // file not in this list gets deleted, so an empty list clears the whole tree.
            var applicableFiles = new List<String>(systemUpdates.Count);
            foreach (var dup in systemUpdates)
            {
                applicableFiles.Add(Path.GetFullPath(Path.Combine(downloadPath, dup.File)));
            }            
            // The return value is ignored, so the root download directory itself is never deleted
            // here; only its contents are.
            DeleteUnwantedFilesAndEmptyDirectories(serviceDownloadDir, applicableFiles);            
        }

        /// <summary>
        /// Recursively removes files not listed in applicableFiles and any subdirectory that ends
        /// up empty. It returns true only when no file or subdirectory remains in thisDirectory,
        /// which tells the caller it may delete this directory. Any unexpected error is logged at
        /// debug level and returns false, so the directory is kept.
        /// </summary>
        public static bool DeleteUnwantedFilesAndEmptyDirectories(DirectoryInfo thisDirectory, List<string> applicableFiles)
        {            
            try
            {                
                var directories = thisDirectory.GetDirectories();
                int remainingDirectoryCount = directories.Length;   
                var applicableFilesWithinDirectory = new List<string>();
                
                // The list is narrowed to paths that begin with this directory's full name before
                // recursing, so deeper levels scan fewer entries. A null list means every file
                // here is deleted.
                if (applicableFiles != null)
                {
                    foreach(var applicableFile in applicableFiles)
                    {
                        if (applicableFile.StartsWith(thisDirectory.FullName))
                        {
                            applicableFilesWithinDirectory.Add(applicableFile);
                        }
                    }
                }

                foreach (var subDirectory in directories)
                {
                    // Subdirectories are handled first, so a directory emptied by the recursion
                    // can be removed in the same pass.
                    if (DeleteUnwantedFilesAndEmptyDirectories(subDirectory, applicableFilesWithinDirectory))
                    {
                        try
                        {
                            // Delete without recursion only succeeds on an empty directory. A
                            // failure leaves the remaining count unchanged, so the parent is kept
                            // too.
                            subDirectory.Delete();     
                            _Logger.Info(string.Format("Deleted empty folder [{0}]", subDirectory));
                            remainingDirectoryCount--;
                        }
                        catch (Exception deleteSubDirectoryException)
                        {
                            _Logger.Debug(deleteSubDirectoryException.Message, deleteSubDirectoryException);
                        }
                    }                    
                }

                var files = thisDirectory.GetFiles();
                int remainingFileCount = files.Length;
                foreach (var file in files)
                {                   
                    // Matching is an exact string comparison of full paths, so a file is kept only
                    // if its FullName equals one of the expected paths character for character.
                    if (!applicableFilesWithinDirectory.Contains(file.FullName))
                    {                        
                        try
                        {                            
                            file.Delete();
                            _Logger.Info(string.Format("Deleted not applicable file [{0}]", file));                            
                            remainingFileCount--;
                        }
                        catch (Exception deleteFileException)
                        {
                            _Logger.Debug(deleteFileException.Message, deleteFileException);                            
                        }
                    }
                }

                // For example, a directory with two subdirectories and three files, where one file
                // is expected and is kept, ends with one file remaining and returns false.
                return (remainingFileCount == 0) && (remainingDirectoryCount == 0);                

            }
            catch (Exception otherException)
            {
                _Logger.Debug(otherException.Message, otherException);
            }
            return false;
        }

        /// <summary>
        /// This method copies over the contents of a demo Dup into a production Dup.
        /// </summary>
        /// <param name="updateDup">The production Dup we want to use the file from</param>
        /// <returns>False if file does not exist or hash does not match</returns>
        public static bool MakeDemoPackage(TorritixUpdatePackageInfo updateDup)
        {            
            try
            {
                var demoDupFileName = DemoModeResources.GetDemoDupResource(updateDup.Category);

                // A category with no demo resource returns false, and the package file is left
                // untouched.
                if (string.IsNullOrWhiteSpace(demoDupFileName))
                {
                    return false;
                }

                _Logger.Debug("Demo Mode: Opening file at '" + demoDupFileName + "'");
                var fs = File.Open(demoDupFileName, FileMode.Open);
                _Logger.Debug("Demo Mode: Overwriting '" + updateDup.Name + "' package file '" + updateDup.File + "' with demo DUP file '" + demoDupFileName + "'");
                // The copy has to finish before the hash check, because the check compares the
                // demo file with the overwritten package file.
                CopyDemoDupToUpdateDupContents(fs, updateDup);
                var isValid = DemoModeResources.IsValidDemoDup(demoDupFileName, updateDup.File);
                if (isValid == false)
                {
                    _Logger.Error("Demo Mode: Failed to validate package file '" + updateDup.File + "' with demo DUP file '" + demoDupFileName + "'. Hash check failed.");
                    return false;
                }
            }
            catch (Exception e)
            {
                    _Logger.Error("Demo Mode: Unable to make demo DUP for '" + updateDup.Name + "'");
                    _Logger.Error(e.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the demo stream into memory in 10 KB blocks and then writes it over the package
        /// file in one call. Disposing the BinaryReader also closes the stream that was passed in.
        /// </summary>
        private static void CopyDemoDupToUpdateDupContents(Stream demoDupBitStream, TorritixUpdatePackageInfo updateDup)
        {
            const int bufferLength = 10 * 1024;
            if (demoDupBitStream == null)
            {
                _Logger.Error("Demo Mode: Cannot continue with null file stream.");
                return;
            }

            _Logger.Debug("Demo Mode: Copying Demo Dup to Contents of production Dup");

            using (var binaryReader = new BinaryReader(demoDupBitStream))
            using (var memoryStream = new MemoryStream())
            {
                byte[] block = new byte[bufferLength];
                int bytesRead;
                do
                {
                    bytesRead = binaryReader.Read(block, 0, bufferLength);
                    if (0 < bytesRead)
                    {
                        memoryStream.Write(block, 0, bytesRead); ;
                    }
                } while (bytesRead == bufferLength);

                _Logger.Debug("Demo Mode: Copied to Demo Dup Stream");
                File.WriteAllBytes(updateDup.File, memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Does nothing unless cancellation was requested. When it was, it logs the cancellation,
        /// runs the optional cleanup first and then throws OperationCanceledException through the
        /// token.
        /// </summary>
        public static void AbortIfCanceled(string applicationName, CancellationToken cancellationToken, Action CleanUp = null)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                _Logger.ActivityNormal(applicationName, "Operation Canceled by user.", null);
                if (CleanUp != null)
                {
                    CleanUp();
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Converts a hash algorithm name to the matching HashType. Any name other than the five
        /// listed falls back to MD5.
        /// </summary>
        public static HashType MapHash(HashAlgorithmName hashAlgorithmName)
        {
            switch (hashAlgorithmName)
            {
                case HashAlgorithmName.MD5:
                    return HashType.MD5;
                case HashAlgorithmName.SHA1:
                    return HashType.SHA1;
                case HashAlgorithmName.SHA256:
                    return HashType.SHA256;
                case HashAlgorithmName.SHA384:
                    return HashType.SHA384;
                case HashAlgorithmName.SHA512:
                    return HashType.SHA512;
                default:
                    // MD5 failsafe
                    return HashType.MD5;
            }
        }

        /// <summary>
        /// The major version of a package executable at or above which Is3XDup treats the package
        /// as the 3.x framework.
        /// </summary>
        private const int DUP_FRAMEWORK_VERSION = 3;
    }
}
