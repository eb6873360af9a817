/*
 * Decides whether a package a client asks for still matches the package found in the scanned
 * catalog, for use as an IEqualityComparer. Equals folds each side's metadata into one combined
 * hash and compares the two. The requested download URI may differ from the scanned one only by
 * having its host swapped for a configured base location. A mismatch records the release in the
 * shared removedSWBs list and returns false. On a match it also checks that the file path stays
 * inside the service download folder, and deletes a file already there whose hash does not verify.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
namespace Torritix.Obviria.Update.Operations
{
    public class PackageInfoComparer : IEqualityComparer<TorritixUpdatePackageInfo>
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PackageInfoComparer));
        /// <summary>
        /// Shared by every instance and every call; each metadata mismatch appends the requested
        /// ReleaseId with MetaDataChange, and nothing in this class clears it.
        /// </summary>
        public static List<RequestedSWB> removedSWBs = new List<RequestedSWB>();
        /// <summary>
		/// comparer method to compare scanned and requested SWBs
		/// </summary>
		/// <param name="scannedUpdate">SWB object identified in catalog (scanned by client).</param>
		/// <param name="requestedUpdate">SWB object requested by client for download/install.</param>
		/// <returns>Returns true if package is identified(in catalog) for download and install otherwise returns false.</returns>
		public bool Equals(TorritixUpdatePackageInfo scannedUpdate, TorritixUpdatePackageInfo requestedUpdate)
        {
            // Either side being null counts as no match, so no member access is tried on null.
            if (scannedUpdate == null || requestedUpdate == null)
            {
                return false;
            }
            // The configured online base locations are the only hosts that a requested URI may use
            // in place of the scanned URI's host.
            var baseLocations = GlobalCfg.OnlineBaseLocations;
            List<string> possibleList = new List<string>();
            string requestedUpdateLocalFile = String.Empty;
            int scanHashCode;
            int reqHashCode;
            string modifiedDownloadUri = string.Empty;
            // When the two File strings differ, the requested side is hashed with its File
            // resolved to a full path under the service download folder, so the hashes agree only
            // if the scanned File already holds that same path.
            var fileEqual = scannedUpdate.File.Equals(requestedUpdate.File);
            if (!fileEqual)
            {
                requestedUpdateLocalFile = Path.GetFullPath(Path.Combine(Settings.General.ServiceUniqueDownloadPath(out var wasRelative),
                                requestedUpdate.File));
            }
            var localFile = fileEqual ? requestedUpdate.File : requestedUpdateLocalFile;
            // Null shared module and certification lists become empty arrays so CombineHashCode
            // always gets a collection; a null list and an empty list therefore hash alike.
            var scanSharedModules = scannedUpdate.SharedModules != null ? scannedUpdate.SharedModules.ToArray() : new string[0];
            var scanHashCodeSM = TorritixUpdatePackageInfo.CombineHashCode(scanSharedModules);
            var scanCertifications = scannedUpdate.Certifications != null ? scannedUpdate.Certifications.ToArray() : new ISVCertification[0];
            var scanHashCodeCert = TorritixUpdatePackageInfo.CombineHashCode(scanCertifications);
            var requestSharedModules = requestedUpdate.SharedModules != null ? requestedUpdate.SharedModules.ToArray() : new string[0];
            var requestHashCodeSM = TorritixUpdatePackageInfo.CombineHashCode(requestSharedModules);
            var requestCertifications = requestedUpdate.Certifications != null ? requestedUpdate.Certifications.ToArray() : new ISVCertification[0];
            var requestHashCodeCert = TorritixUpdatePackageInfo.CombineHashCode(requestCertifications);
            // Three cases follow: identical URIs (ignoring case) are hashed as they are, differing
            // URIs must match a host-swapped variant, and when either URI is null both sides are
            // hashed with their own URI values.
            if (scannedUpdate.DownloadUri != null && requestedUpdate.DownloadUri != null)
            {
                if (scannedUpdate.DownloadUri.ToString().Equals(requestedUpdate.DownloadUri.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    scanHashCode = TorritixUpdatePackageInfo.CombineHashCode(
                                scannedUpdate.Identifier.ToString(),
                                scannedUpdate.ReleaseId,
                                scannedUpdate.Name,
                                scannedUpdate.VendorVersion,
                                scannedUpdate.TorritixVersion,
                                scannedUpdate.ReleaseDate,
                                scannedUpdate.Criticality,
                                scannedUpdate.ComponentType,
                                scannedUpdate.Category,
                                scannedUpdate.DownloadUri,
                                scannedUpdate.File,
                                scannedUpdate.FileSize,
                                scannedUpdate.HashValue,
                                scannedUpdate.HashAlgorithm,
                                scannedUpdate.Description,
                                scanHashCodeSM,
                                scanHashCodeCert,
                                scannedUpdate.ImportantInfoUrl,
                                scannedUpdate.PluginId.ToString());

                    reqHashCode = TorritixUpdatePackageInfo.CombineHashCode(
                                requestedUpdate.Identifier.ToString(),
                                requestedUpdate.ReleaseId,
                                requestedUpdate.Name,
                                requestedUpdate.VendorVersion,
                                requestedUpdate.TorritixVersion,
                                requestedUpdate.ReleaseDate,
                                requestedUpdate.Criticality,
                                requestedUpdate.ComponentType,
                                requestedUpdate.Category,
                                requestedUpdate.DownloadUri,
                                localFile,
                                requestedUpdate.FileSize,
                                requestedUpdate.HashValue,
                                requestedUpdate.HashAlgorithm,
                                requestedUpdate.Description,
                                requestHashCodeSM,
                                requestHashCodeCert,
                                requestedUpdate.ImportantInfoUrl,
                                requestedUpdate.PluginId.ToString());
                }

                else
                {
                    // Builds one candidate per configured base location by replacing the scanned
                    // URI's authority text with that location; for example, authority hostA with
                    // locations hostB and hostC gives the scanned URI rewritten once with hostB
                    // and once with hostC.
                    foreach (string location in baseLocations)
                    { 
                        // A scanned URI without an authority, such as a local path, yields no
                        // candidates, so the check below then rejects the request.
                        if(String.IsNullOrWhiteSpace(scannedUpdate.DownloadUri.Authority.ToString()))
                        {
                            _Logger.Info("Domain name of Scanned URI is empty or it's a Localpath.");
                            _Logger.Info($"Scanned URI [{scannedUpdate.DownloadUri.ToString()}] & Requested URI [{requestedUpdate.DownloadUri.ToString()}] ");
                            continue;
                        }
                        possibleList.Add(scannedUpdate.DownloadUri.ToString().Replace(scannedUpdate.DownloadUri.Authority.ToString(), location));
						
                    }
                    // The requested URI must equal one of the candidates, ignoring case; otherwise
                    // the request is refused without being added to removedSWBs.
                    if (!possibleList.Any(str => str.Equals(requestedUpdate.DownloadUri.ToString(), StringComparison.OrdinalIgnoreCase)))
                    {
                        _Logger.Info("Invalid Uri provided by client");
                        return false;
                    }

                    modifiedDownloadUri = possibleList.Where(stringToCheck => stringToCheck.Equals(requestedUpdate.DownloadUri.ToString())).FirstOrDefault();
                    // Both hashes take the same matched URI in place of their own, so a host swap
                    // alone cannot cause a mismatch and only the remaining fields decide.
                    scanHashCode = TorritixUpdatePackageInfo.CombineHashCode(
                                scannedUpdate.Identifier.ToString(),
                                scannedUpdate.ReleaseId,
                                scannedUpdate.Name,
                                scannedUpdate.VendorVersion,
                                scannedUpdate.TorritixVersion,
                                scannedUpdate.ReleaseDate,
                                scannedUpdate.Criticality,
                                scannedUpdate.ComponentType,
                                scannedUpdate.Category,
                                modifiedDownloadUri,
                                scannedUpdate.File,
                                scannedUpdate.FileSize,
                                scannedUpdate.HashValue,
                                scannedUpdate.HashAlgorithm,
                                scannedUpdate.Description,
                                scanHashCodeSM,
                                scanHashCodeCert,
                                scannedUpdate.ImportantInfoUrl,
                                scannedUpdate.PluginId.ToString());

                    reqHashCode = TorritixUpdatePackageInfo.CombineHashCode(
                                requestedUpdate.Identifier.ToString(),
                                requestedUpdate.ReleaseId,
                                requestedUpdate.Name,
                                requestedUpdate.VendorVersion,
                                requestedUpdate.TorritixVersion,
                                requestedUpdate.ReleaseDate,
                                requestedUpdate.Criticality,
                                requestedUpdate.ComponentType,
                                requestedUpdate.Category,
                                modifiedDownloadUri,
                                localFile,
                                requestedUpdate.FileSize,
                                requestedUpdate.HashValue,
                                requestedUpdate.HashAlgorithm,
                                requestedUpdate.Description,
                                requestHashCodeSM,
                                requestHashCodeCert,
                                requestedUpdate.ImportantInfoUrl,
                                requestedUpdate.PluginId.ToString());
                }
            }
            else
            {
                // Reached when either URI is null; each side hashes its own URI value, so a null
                // on one side and a value on the other will usually give different hashes.
                scanHashCode = TorritixUpdatePackageInfo.CombineHashCode(
                            scannedUpdate.Identifier.ToString(),
                            scannedUpdate.ReleaseId,
                            scannedUpdate.Name,
                            scannedUpdate.VendorVersion,
                            scannedUpdate.TorritixVersion,
                            scannedUpdate.ReleaseDate,
                            scannedUpdate.Criticality,
                            scannedUpdate.ComponentType,
                            scannedUpdate.Category,
                            scannedUpdate.DownloadUri,
                            scannedUpdate.File,
                            scannedUpdate.FileSize,
                            scannedUpdate.HashValue,
                            scannedUpdate.HashAlgorithm,
                            scannedUpdate.Description,
                            scanHashCodeSM,
                            scanHashCodeCert,
                            scannedUpdate.ImportantInfoUrl,
                            scannedUpdate.PluginId.ToString());

                reqHashCode = TorritixUpdatePackageInfo.CombineHashCode(
                            requestedUpdate.Identifier.ToString(),
                            requestedUpdate.ReleaseId,
                            requestedUpdate.Name,
                            requestedUpdate.VendorVersion,
                            requestedUpdate.TorritixVersion,
                            requestedUpdate.ReleaseDate,
                            requestedUpdate.Criticality,
                            requestedUpdate.ComponentType,
                            requestedUpdate.Category,
                            requestedUpdate.DownloadUri,
                            localFile,
                            requestedUpdate.FileSize,
                            requestedUpdate.HashValue,
                            requestedUpdate.HashAlgorithm,
                            requestedUpdate.Description,
                            requestHashCodeSM,
                            requestHashCodeCert,
                            requestedUpdate.ImportantInfoUrl,
                            requestedUpdate.PluginId.ToString());
            }

            // Any difference in the hashed metadata marks the request as changed and excludes it.
            if (!scanHashCode.Equals(reqHashCode))
            {
                removedSWBs.Add(new RequestedSWB(requestedUpdate.ReleaseId, ExtendedNotApplicableReturnCode.MetaDataChange));
                return false;
            }

            // The path is rebuilt from the raw requested File even when the File strings were
            // equal, so the containment check below is applied in every matching case.
            string downloadFolder = Settings.General.ServiceUniqueDownloadPath(out var wasRelativePathForCheck);
            string localFilePath = Path.GetFullPath(Path.Combine(downloadFolder, requestedUpdate.File));

            // Rejects File values, such as ones climbing out through parent directory segments or
            // absolute paths, that GetFullPath resolves outside the download folder.
            if (!IsInsideFolder(downloadFolder, localFilePath))
            {
                _Logger.Info($"Requested file [{requestedUpdate.File}] is outside the download folder.");
                return false;
            }

            // A missing file counts as verified, since there is nothing to check; only an existing
            // file whose hash fails, or whose check throws, is treated as invalid.
            bool isExistingFileVerified = false;
			try
			{
				//verify the file if it exists
				if (File.Exists(localFilePath) &&
					!VerificationProvider.VerifyHash(localFilePath, scannedUpdate.HashValue, scannedUpdate.HashAlgorithm))
				{
					isExistingFileVerified = false;
				}
				else
					isExistingFileVerified = true;
			}
			catch (Exception) //this is the catch block to catch all exceptions which occur during verification
			{
				isExistingFileVerified = false;
			}

			//delete the existing file if we did not verify it and found it invalid
			if (isExistingFileVerified == false)
			{
				// Deletion failures are only logged; neither verification nor deletion changes the
				// true result below.
				try
				{
					if (File.Exists(localFilePath))
					{
						_Logger.Debug(string.Format("{0} package is invalid and will be deleted",
							requestedUpdate.File));
						File.Delete(localFilePath);
					}
				}
				catch (Exception ex)
				{
					_Logger.Debug("Unable to delete file at " + localFilePath + ".", ex);
				}
			}
            // Reaching here means the metadata matched and the path stayed inside the download
            // folder; the file check above only decides whether an existing copy is removed.
            return true;
        }

		/// <summary>
		/// Only ReleaseId feeds the hash, so hashed collections group candidates by release and
		/// leave the detailed comparison to Equals.
		/// </summary>
		public int GetHashCode(TorritixUpdatePackageInfo packageInfo)
        {
            return packageInfo.ReleaseId.GetHashCode();
        }

        /// <summary>
        /// Appends a separator to both paths before the prefix test so that sibling folders sharing
        /// a prefix do not pass. For example, base C:\Dl becomes C:\Dl\; then C:\Dl2\x\ fails,
        /// while C:\Dl\x\ and C:\Dl\ itself pass. An empty or null base means the current
        /// directory, and case is ignored.
        /// </summary>
        internal static bool IsInsideFolder(string baseFolder, string fullPath)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            return (fullPath + Path.DirectorySeparatorChar).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
