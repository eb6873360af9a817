/*
 * Runs an advanced driver restore: it finds, fetches, checks, unpacks and installs a driver
 * package suited to this machine, reporting weighted progress stages on the way. Main prepares a
 * temp working folder, reads the optional extended parameters and takes a WMI snapshot of the
 * system. Pass1 then either resolves the package from a signed online catalog or takes a
 * configured or passed-in source, and Main checks the signature of whatever local package results.
 * Pass2 unpacks it, validates it against the snapshot, makes a restore point and installs all
 * drivers. CleanUpWorkingFolder is passed to every abort and runs again at the normal end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Torritix.Obviria.Logger;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Verification;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Verification;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.XmlModels.ADR;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Driver restore operation built on UpdateOperation. The package path, the WMI snapshot and
    /// the installer are kept in fields because Main, Pass1 and Pass2 hand them to one another in
    /// that order.
    /// </summary>
    internal class AdrOperation : UpdateOperation
    {
        #region Constants

        private const string DRIVER_PACKAGE_CATALOG_NAME = "DriverPackCatalog.xml";
        /// <summary>
        /// Default online catalog. It is always fetched through RemoteFile.OnlineUrl, and it is
        /// used only when no package source was passed in or configured.
        /// </summary>
        private const string DEFAULT_DRIVER_PACKAGE_CATALOG_LOCATION = "https://downloads.vendor.example/catalog/DriverPackCatalog.CAB";
        private const string URL_SCHEME = "https://";
        /// <summary>
        /// Name of the subfolder under FilePathUtility.TempPath that holds every download and
        /// extraction. CleanUpWorkingFolder empties it.
        /// </summary>
        private const string ADR_SUBFOLDER_NAME = "ADR_working";
        private const string CAB_EXTENSION = ".cab";
        private const string DUP_EXTENSION = ".exe";
        /// <summary>
        /// Packages with this extension are treated as DUP files in Pass2 and unpacked with
        /// ExtractDup instead of ExtractCab.
        /// </summary>
        private const string XML_EXTENSION = ".xml";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Passed to ScheduleARebootOrNotifyIfNeeded once installation ends.
        /// </summary>
        private readonly bool _RebootConsent;
        /// <summary>
        /// Package source. It starts as the constructor argument, can be replaced by the configured
        /// CabPath in Main, and is filled from the catalog in Pass1 when still null. Pass1 uses it
        /// being null as the sign to download and hash-check.
        /// </summary>
        private Uri _DriverCabSourceLocation;
        /// <summary>
        /// Null when the first constructor is used.
        /// </summary>
        private Dictionary<string, object> _ExtendedParameters;
        private string _WorkingDirectory;
        /// <summary>
        /// System details read once in Main. They pick the catalog entry and are handed to the
        /// installer.
        /// </summary>
        private WmiQuery _WmiQuery;
        /// <summary>
        /// Created only in Pass2. Main reads its reboot flag, time stamp and results afterwards, so
        /// it must not be used before Pass2 has run.
        /// </summary>
        private DriverLibraryInstaller _DriverLibraryInstaller;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AdrOperation));

        #endregion Fields

        #region Properties

        /// <summary>
        /// Stages in the order Main and the passes enter them. The weights are relative and sum to
        /// 17, so Download carries 4 of the 17 units.
        /// </summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                       {
                           new StageWeight(ProgressStage.Initializing, 1),         // Downloading Driver Pack Index
                           new StageWeight(ProgressStage.DiscoveringApplicability, 1), // Searching Driver Pack
                           new StageWeight(ProgressStage.Download, 4),             // Downloading Driver Pack
                           new StageWeight(ProgressStage.Verification, 3),         // Verifying Driver Pack
                           new StageWeight(ProgressStage.Extracting, 3),           // Extracting Driver Pack
                           new StageWeight(ProgressStage.PreApplyRestorePoint, 2), // Create Restore Point
                           new StageWeight(ProgressStage.Install, 3),              // Installing Drivers
                       };
            }
        }

        /// <summary>
        /// Filled only when a remote source is copied to a secure local folder.
        /// CleanUpWorkingFolder deletes this folder recursively if it exists.
        /// </summary>
        private string _SecureLocalDriversCabDirectory = string.Empty; 
        /// <summary>
        /// Local path of the acquired package. Main's signature check, Pass1's download and hash
        /// check, and Pass2's extraction all read it.
        /// </summary>
        private string _DriversCabLocalFilePath = string.Empty;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Plain request form. It has no extended parameters, so notification suppression and proxy
        /// fallback stay at their defaults.
        /// </summary>
        public AdrOperation(ApplicationInfo applicationInfo, bool rebootConsent, ProxyInfo proxyInfo = null, Uri cabFilePath = null, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _DriverCabSourceLocation = cabFilePath;
            _RebootConsent = rebootConsent;
            _Monitor.BusyCategory = Configuration.ServiceStateMonitor.OperationCategory.UpdateApplyOperation;
        }

        /// <summary>
        /// Builds a DriverRestoreRequest that carries the reboot consent and extended parameters.
        /// The parameters are also kept so Main can read SUPPRESS_NOTIFICATION and
        /// PROXY_FALLBACK_TO_DIRECT_CONNECTION.
        /// </summary>
        public AdrOperation(ApplicationInfo applicationInfo, bool rebootConsent, Dictionary<string, object> extendedParameters, ProxyInfo proxyInfo = null, Uri cabFilePath = null, [CallerMemberName] string invocationName = null)
            : base(new DriverRestoreRequest(applicationInfo, invocationName, rebootConsent, extendedParameters), proxyInfo)
        {
            _DriverCabSourceLocation = cabFilePath;
            _RebootConsent = rebootConsent;
            _ExtendedParameters = extendedParameters;
            _Monitor.BusyCategory = Configuration.ServiceStateMonitor.OperationCategory.UpdateApplyOperation;
        }

        #endregion Constructor

        /// <summary>
        /// Drives the whole restore. The order matters: the working folder must exist before any
        /// download, the WMI snapshot must exist before catalog matching and installing, and the
        /// package must be acquired and signature-checked before Pass2 unpacks it.
        /// </summary>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            #region Setup Working Directory
            if(!SetupWorkingDirectory())
            {
                // No cleanup delegate is passed here, because the working folder was not set up.
                AbortWithException(new Exception("Cannot start ADR"));
            }
            #endregion Setup Working Directory

            // skips showing tray notification
            bool suppressNotification = false;
            if (ExtendedParameters.CheckExtendedParamsExists(_ExtendedParameters))
            {
                LogExtendedParameters(_ExtendedParameters);
                object suppressNotify = ExtendedParameters.GetValidExtendedParameter("SUPPRESS_NOTIFICATION", _ExtendedParameters);
                // Missing means false. A value that is present is unboxed, so it has to be stored
                // as a bool.
                suppressNotification = suppressNotify == null ? false : (bool)suppressNotify;

                object fallbackToDirectConnection = ExtendedParameters.GetValidExtendedParameter("PROXY_FALLBACK_TO_DIRECT_CONNECTION", _ExtendedParameters);

                if (fallbackToDirectConnection != null)
                {
                    // Set on the RemoteFile type rather than on this instance, and it is not reset
                    // here afterwards.
                    RemoteFile._ProxyFallbackToDirectConnection = (bool)fallbackToDirectConnection;
                }
            }
            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

            #region Discover System

            EnterStage(ProgressStage.Initializing);

            try
            {
                // Snapshot used later by GetDriverPackageBySystem and by DriverLibraryInstaller.
                // Cancellation while reading it goes through the cancel path, and any other error
                // aborts with cleanup.
                _WmiQuery = WmiQuery.GetSystemDetailsWmi();
            }
            catch (OperationCanceledException)
            {
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
            }
            catch (Exception ex)
            {
                AbortWithException(new Exception("IC failed.", ex), CleanUpWorkingFolder);
            }

            ExitStage(ProgressStage.Initializing);
            #endregion Discover System

            #region Change CatalogSource
            // A configured path replaces the online catalog only when no source was passed in and
            // the settings say the source is not the default one. The settings values are unboxed
            // as bool and string.
            if (_DriverCabSourceLocation == null && !(bool)UserSettings.Configuration.Settings.AdvancedDriverRestore.IsCabSourceTorritix)
            {
                string path = (string)UserSettings.Configuration.Settings.AdvancedDriverRestore.CabPath;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // new Uri needs an absolute path or URL here. A relative string makes this
                    // constructor throw UriFormatException.
                    _DriverCabSourceLocation = new Uri(path);
                    _Logger.Info(String.Format("Using the configured driver pack: {0}", _DriverCabSourceLocation));
                }
            }
            #endregion Change CatalogSource

            #region Pass 1 (acquire)

            // A known source is validated first, and only .xml, .cab and .exe are allowed. A
            // remote valid source is copied to a secure folder and not downloaded by Pass1. A
            // local valid source goes to Pass1, which copies it into the working folder. With no
            // source, Pass1 resolves one from the catalog.
            if (_DriverCabSourceLocation != null)
            {
                string driverPackCabFilePath = null;
                bool isLocal = false;
                bool isFile = false;
                FilePathUtility.PathValidationResult result = FilePathUtility.ValidateFilePath(_DriverCabSourceLocation.ToString(), ref driverPackCabFilePath, ref isLocal, ref isFile, true, new string[] { XML_EXTENSION, CAB_EXTENSION, DUP_EXTENSION }, exc => { _Logger.Error(exc.Message); });

                if (result == FilePathUtility.PathValidationResult.DoesNotExist)
                {
                    AbortWithException(new Exception("Driver file does not exist."), CleanUpWorkingFolder);
                }
                else if (result != FilePathUtility.PathValidationResult.Valid)
                {
                    AbortWithException(new Exception("Driver file is not a valid path."), CleanUpWorkingFolder);
                }
                else if (!isLocal)
                {
                    // Returns the local copy's path and sets the secure folder used by cleanup. An
                    // empty result means the copy failed.
                    _DriversCabLocalFilePath = RemoteFile.CopyCatalogToSecureDirectory(driverPackCabFilePath, out _SecureLocalDriversCabDirectory, false);

                    if (string.IsNullOrEmpty(_DriversCabLocalFilePath))
                    {
                        string logMst = "Failed to copy Package [" + _DriversCabLocalFilePath + "] to local secure directory.";
                        _Logger.Warn(logMst);
                        _Logger.ActivityNormal(ApplicationName, logMst);

                        AbortWithException(new Exception("Failed to secure CAB/DUP file."), CleanUpWorkingFolder);
                    }
                }
                else
                {
                    Pass1(cancellationToken);
                }
            }
            else
            {
                Pass1(cancellationToken);
            }

            // if the file is either DUP or Driver CAB file, signing verification should be performed
            if (!string.IsNullOrWhiteSpace(_DriversCabLocalFilePath) && !VerificationWrapper.SafeIsTorritixSigned(_DriversCabLocalFilePath))
            {
                string logMessage = "Package [" + _DriversCabLocalFilePath + "] is not signed.";
                _Logger.Warn(logMessage);
                _Logger.ActivityNormal(ApplicationName, logMessage);

                AbortWithException(new Exception("CAB/DUP file is not signed."), CleanUpWorkingFolder);
            }

            #endregion Pass 1 (acquire)

			#region Pass 2 (install)
            // Pass2 creates _DriverLibraryInstaller, which the reboot check and the result below
            // depend on.
            Pass2(cancellationToken);

            // Cleanup runs before the reboot is scheduled, so no temp files are left if the
            // machine restarts.
            CleanUpWorkingFolder();

            ScheduleARebootOrNotifyIfNeeded(_RebootConsent, _DriverLibraryInstaller.IsRebootRequired, suppressNotification, false, false); // Reschedule Reboot

            _Logger.ActivityNormal(ApplicationName, "Advanced Driver Restore installation complete.");
			#endregion Pass 2 (install)

            ReportOperationComplete();
            // The result is built from the installer state left by Pass2's two install runs.
            return new DriverRestoreApplyResult(_DriverLibraryInstaller.TimeStamp, _DriverLibraryInstaller.InstallResults, _DriverLibraryInstaller.IsRebootRequired);
        }

        /// <summary>
        /// Gets the package into the working folder. With no source, it downloads the signed
        /// catalog, picks this system's entry and builds the package URL from it. It then downloads
        /// the package and checks its hash, and the hash check applies only to catalog packages. A
        /// source that is already known is copied as is, and its authenticity rests on Main's
        /// signature check.
        /// </summary>
        private void Pass1(CancellationToken cancellationToken)
        {
            DriverPackage driverPackage = null;
            bool downloadCab = false;

            // Did the user give us a cab file?
            if (_DriverCabSourceLocation == null)
            {
                // No, get it from Torritix.
                downloadCab = true;

                #region Get Catalog

                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                EnterStage(ProgressStage.DiscoveringApplicability);

                _Logger.ActivityNormal(ApplicationName, "Locating system driver library...");

                DriverLibraryCatalogManifest driverLibraryCatalog;
                if (!GetDriverLibraryCatalogFromTorritixServer(cancellationToken, out driverLibraryCatalog))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                    }
                    else
                    {
                        AbortWithException(new Exception("Failed to get applicable driver package."), CleanUpWorkingFolder);
                    }
                }

                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                // Matches the catalog against the WMI snapshot. Null means the catalog lists no
                // package for this system.
                driverPackage = driverLibraryCatalog.GetDriverPackageBySystem(_WmiQuery);

                if (driverPackage == null)
                {
                    AbortWithException(new SystemNotSupportedException("Advanced Driver Restore: System not supported."), CleanUpWorkingFolder);
                }

                var driverPackBase = new Uri(URL_SCHEME + driverLibraryCatalog.BaseLocation);
                _DriverCabSourceLocation = new Uri(driverPackBase, driverPackage.Path);

                _Logger.Debug(string.Format("Driver cab found at [{0}]", _DriverCabSourceLocation));

                ExitStage(ProgressStage.DiscoveringApplicability);
                #endregion Get Catalog
            }

            // Label for the activity log: the catalog release ID, or the source's URL path when
            // the package did not come from the catalog.
            var releaseID = driverPackage != null ? driverPackage.ReleaseID : _DriverCabSourceLocation.AbsolutePath;

            #region Download Torritix DriverPackage
            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
            EnterStage(ProgressStage.Download, _DriverCabSourceLocation.LocalPath, false);
            // Keeps only the source's file name. For example, a source ending in /x/y.cab becomes
            // y.cab inside the working folder, so Pass2 can choose the extractor by its extension.
            _DriversCabLocalFilePath = Path.Combine(_WorkingDirectory, Path.GetFileName(_DriverCabSourceLocation.LocalPath));

            // Catalog fields are "N/A", null or 0 when the source was given directly. Status is
            // added once the download outcome is known.
            LogPropertyDictionary driverLogDetails = new LogPropertyDictionary()
            {
                {"Type" , "Download"},
                {"ReleaseID" , driverPackage != null ? driverPackage.ReleaseID : "N/A"},
                {"DriverCabFileName" , driverPackage != null ? driverPackage.DriverCabFileName : null},
                {"Version" , driverPackage != null ? driverPackage.TorritixVersion : "N/A"},
                {"Date" , driverPackage != null ? driverPackage.ReleaseDate : "N/A"},
                {"Size" , driverPackage != null ? driverPackage.Size : 0}
            };

            if (
                    !DownloadFile(ApplicationIdentifier, _DriverCabSourceLocation, _DriversCabLocalFilePath, ProxyInfo, cancellationToken, true, (op) =>
                    {
                        // Progress is reported only after bytes have arrived, so no zero-byte
                        // update is sent at the start.
                        if (op.BytesTransferred > 0)
                            UpdateStage(op.BytesTransferred, op.TotalBytesToTransfer);
                    }, false)
                )
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    driverLogDetails["Status"] = "Canceled";
                    _Logger.ActivityNormal(ApplicationName, "Download Driver Library : " + releaseID, driverLogDetails);

                    AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                }
                else
                {
                    driverLogDetails["Status"] = "Unsuccessful";
                    _Logger.ActivityNormal(ApplicationName, "Download Driver Library : " + releaseID, driverLogDetails);

                    AbortWithException(new Exception("Cannot download drivers."), CleanUpWorkingFolder);
                }
            }
            driverLogDetails["Status"] = "Successful";
            _Logger.ActivityNormal(ApplicationName, "Download Driver Library : " + releaseID, driverLogDetails);
            ExitStage(ProgressStage.Download);

            #endregion Download Torritix DriverPackage

            #region Verify Package
            if (downloadCab)
            {
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                EnterStage(ProgressStage.Verification, _DriversCabLocalFilePath);

                HashType driverPkgHashType;
                string driverPkgHash;
                // Picks the strongest parseable hash from the catalog entry, or the MD5 value when
                // it lists no usable one.
                GetDriverPkgHashInfo(driverPackage, out driverPkgHashType, out driverPkgHash);

                //MD5 type shouldn't be used with FIPS mode enabled.
                if (!CatalogDomain.IsMd5Supported() && driverPkgHashType == HashType.Md5)
                {
                    AbortWithException(new Exception("Unverified driver package."), CleanUpWorkingFolder);
                }

                // An empty hash, for example when the entry has neither an MD5 value nor a
                // parseable listed hash, aborts instead of passing a blank value to VerifyHash.
                if (string.IsNullOrWhiteSpace(driverPkgHash))
                {
                    AbortWithException(new Exception("Unverified driver package, invalid hash value found."), CleanUpWorkingFolder);
                }

                #region Verify Hash
                if (!VerificationProvider.VerifyHash(_DriversCabLocalFilePath, driverPkgHash, driverPkgHashType))
                {
                    AbortWithException(new Exception("Unverified driver package."), CleanUpWorkingFolder);
                }
                #endregion Verify Hash

                ExitStage(ProgressStage.Verification);
            }

            #endregion Verify Package
        }

        /// <summary>
        /// Defaults to MD5 and the entry's Md5HashValue. If the entry lists hashes, they are sorted
        /// by algorithm name, descending, and the first name that parses as a HashType member wins.
        /// With "SHA256" and "MD5", SHA256 is tried first. Names with no matching member, including
        /// names that differ only in case, are skipped. A null package gives MD5 with a null hash.
        /// </summary>
        private void GetDriverPkgHashInfo(DriverPackage driverPackage, out HashType driverPkgHashType, out string driverPkgHash)
        {
            driverPkgHashType = HashType.Md5;
            driverPkgHash = driverPackage != null ? driverPackage.Md5HashValue : null;

            if (driverPackage != null)
            {
                if (driverPackage.Cryptography != null && driverPackage.Cryptography.Hashes != null && driverPackage.Cryptography.Hashes.Count > 0)
                {
                    foreach (DriverPackageHash eachHash in driverPackage.Cryptography.Hashes.OrderByDescending(item => item.Algorithm))
                    {
                        HashType @enum;
                        // Enum.TryParse without ignoreCase, so the name must match the member's
                        // spelling exactly.
                        if (Enum.TryParse(eachHash.Algorithm, out @enum))
                        {
                            driverPkgHashType = @enum;
                            driverPkgHash = eachHash.Hash;

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the local package into installed drivers. It unpacks into working\drivers,
        /// validates the result with the WMI snapshot, makes a restore point, then runs the
        /// installer twice. Every progress callback checks for cancellation, so a cancel can take
        /// effect in the middle of extracting or installing.
        /// </summary>
        private void Pass2(CancellationToken cancellationToken)
        {
            #region Create Driver Folder

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
            EnterStage(ProgressStage.Extracting, _DriversCabLocalFilePath);
            // The folder may already exist, for example from an earlier run that was not cleaned
            // up. It is reused, not emptied.
            string driversDirectory = Path.Combine(_WorkingDirectory, "drivers");

            if (!Directory.Exists(driversDirectory))
            {
                _Logger.Debug("Creating directory [" + driversDirectory + "]");
                Directory.CreateDirectory(driversDirectory);
            }
            
            #endregion Create Driver Folder

            #region Extract Drivers

            // The extension decides the extractor and is compared without regard to case. A
            // package with any other extension, such as .xml, skips extraction and goes straight
            // to validation of the drivers folder.
            string driverPkgExtension = Path.GetExtension(_DriversCabLocalFilePath);
            bool driverPkgCab = driverPkgExtension.Equals(CAB_EXTENSION, StringComparison.OrdinalIgnoreCase);
            bool driverPkgDup = driverPkgExtension.Equals(DUP_EXTENSION, StringComparison.OrdinalIgnoreCase);

            if (driverPkgCab)
            {
                bool cabExtract = ExtractCab(_DriversCabLocalFilePath, driversDirectory, progress =>
                {
                    AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                    UpdateStage(progress);
                });

                if (!cabExtract)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                    }
                    else
                    {
                        AbortWithException(new Exception("Cannot extract drivers from CAB file."), CleanUpWorkingFolder);
                    }
                }
            }
            else if (driverPkgDup)
            {
                // A DUP file is unpacked only when its file properties pass this check. Otherwise
                // dupExtract is false and the not-canceled path aborts.
                bool is7zsfxCab = AdrFile.ValidateAdrDupExtendedFileProperties(_DriversCabLocalFilePath);

                bool dupExtract = is7zsfxCab && ExtractDup(_DriversCabLocalFilePath, driversDirectory, progress =>
                {
                    AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                    UpdateStage(progress);
                });

                if (!dupExtract)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                    }
                    else
                    {
                        AbortWithException(new Exception("Cannot extract drivers from DUP file."), CleanUpWorkingFolder);
                    }
                }
            }
            ExitStage(ProgressStage.Extracting);

            #endregion Extract Drivers

            #region Validate DriverPack

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
            // Needs the unpacked folder and the snapshot. Validate reports a reason string that is
            // passed into InvalidDriverPackageException.
            _DriverLibraryInstaller = new DriverLibraryInstaller(driversDirectory, _WmiQuery);

            string errorMessage;
            if (!_DriverLibraryInstaller.Validate(out errorMessage))
            {
                AbortWithException(new InvalidDriverPackageException(errorMessage), CleanUpWorkingFolder);
            }

            #endregion Validate DriverPack

            #region Create Restore Point

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

            EnterStage(ProgressStage.PreApplyRestorePoint);
            // A failed restore point is only logged. Installation goes ahead without it.
            if (!CreateSystemRestore())
            {
                _Logger.Debug("Cannot create system restore.");
            }
            ExitStage(ProgressStage.PreApplyRestorePoint);

            #endregion Create Restore Point

            #region Install Drivers

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
            EnterStage(ProgressStage.Install);

            // First run: one call per driver. Index is zero-based, so it is shown as Index + 1,
            // meaning driver 0 of 5 appears as 1 of 5. Each driver is logged with its catalog
            // details and its DPInst log text.
            _DriverLibraryInstaller.InstallAll(progress =>
            {
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                UpdateStage(progress.Index + 1, progress.Total, progress.Driver.DeviceDescription);

                LogPropertyDictionary logDetails = new LogPropertyDictionary()
                                                   {
                                                       {"Type" , "Install"},
                                                       {"Process" , "DPInst"},
                                                       {"ReleaseID" , progress.Driver.ReleaseID},
                                                       {"Name" , progress.Driver.DeviceDescription},
                                                       {"Version" , progress.Driver.VendorVersion},
                                                       {"UpdateType" , progress.Driver.ReleaseType},
                                                       {"Category" , progress.Driver.Category},
                                                       {"Reboot" , progress.InstallResult.IsRebootRequired},
                                                       {"Success" , progress.InstallResult.IsCompleted}
                                                   };
                _Logger.ActivityNormal(
                                       ApplicationName,
                                       "Advanced Driver Restore Install: " + progress.Driver.ReleaseID + " (" + progress.Driver.ReleaseType + ")",
                                       logDetails
                                       );

                LogPropertyDictionary dpInstLogDetails = new LogPropertyDictionary()
                                                         {
                                                             { "Type" , "Log"},
                                                             { "Data" ,progress.DPInstLog}
                                                         };
                _Logger.ActivityNormal(ApplicationName, "Install Log Information: " + progress.Driver.ReleaseID + " (" + progress.Driver.ReleaseType + ")", dpInstLogDetails);

            });

            Thread.Sleep(1000); // Force a Sleep in-between the two DB operations.

            // This pass will report success/failure properly, yet will not call out as specific driver packages.
            _DriverLibraryInstaller.InstallAll(progress =>
            {
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                UpdateStage(progress.Index, progress.Total, progress.Driver.DeviceDescription, true);

                LogPropertyDictionary logDetails = new LogPropertyDictionary()
                                                   {
                                                       {"Type" , "Install"},
                                                       {"Process" , "DPInst"},
                                                       {"Reboot" , progress.InstallResult.IsRebootRequired},
                                                       {"Success" , progress.InstallResult.IsCompleted}
                                                   };
                _Logger.ActivityNormal(
                                       ApplicationName,
                                       "Advanced Driver Restore, refresh all drivers)",
                                       logDetails
                                       );

                LogPropertyDictionary dpInstLogDetails = new LogPropertyDictionary()
                                                         {
                                                             { "Type" , "Log"},
                                                             { "Data" ,progress.DPInstLog}
                                                         };
                _Logger.ActivityNormal(ApplicationName, "Install Log Information:)", dpInstLogDetails);

            }, true);

            // Runs after both install runs and before the Install stage is closed.
            ArchiveInventoryXmlFile();
            ExitStage(ProgressStage.Install);

            #endregion Install Drivers
        }

        /// <summary>
        /// Creates or reuses TempPath\ADR_working and makes it the process's current directory.
        /// That is process-wide state and stays after this operation. Any exception is logged and
        /// reported as false, which Main turns into an abort.
        /// </summary>
        private bool SetupWorkingDirectory()
        {
            try
            {
                _WorkingDirectory = Path.Combine(FilePathUtility.TempPath, ADR_SUBFOLDER_NAME);

                if (!Directory.Exists(_WorkingDirectory))
                {
                    _Logger.Debug("Creating directory [" + _WorkingDirectory + "]");
                    Directory.CreateDirectory(_WorkingDirectory);
                }

                Directory.SetCurrentDirectory(_WorkingDirectory);
                _Logger.Debug("Working directory [" + Directory.GetCurrentDirectory() + "]");

                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Gets the catalog in fixed steps: download the CAB, check its signature before touching
        /// its contents, extract it into the working folder, require DriverPackCatalog.xml, then
        /// deserialize it. Each failed step returns false with a null catalog. A
        /// RemoteDownloadException is logged and rethrown to the caller, and any other exception
        /// becomes false.
        /// </summary>
        private bool GetDriverLibraryCatalogFromTorritixServer(CancellationToken cancellationToken, out DriverLibraryCatalogManifest driverLibraryCatalog)
        {
            driverLibraryCatalog = null;

            try
            {
                #region Fields

                string driverPackCatalogCabPath = Path.Combine(_WorkingDirectory, "catalog.cab");
                string driverPackCatalogXmlPath = Path.Combine(_WorkingDirectory, DRIVER_PACKAGE_CATALOG_NAME);

                #endregion Fields

                #region Get Catalog CAB

                // Saved under a fixed name in the working folder, so cleanup removes it with the
                // other files.
                if (!DownloadFile(ApplicationName, new Uri(RemoteFile.OnlineUrl(DEFAULT_DRIVER_PACKAGE_CATALOG_LOCATION)), driverPackCatalogCabPath, ProxyInfo, cancellationToken, false))
                {
                    _Logger.Error("Cannot download catalog.");
                    return false;
                }
                #endregion Get Catalog CAB

                #region Verify Catalog Signature

                if (!VerificationWrapper.SafeIsTorritixSigned(driverPackCatalogCabPath))
                {
                    _Logger.Error("The catalog file is not signed.");
                    return false;
                }

                #endregion Verify Catalog Signature

                #region Extract Catalog

                // A successful extraction is not enough on its own. The expected XML must also
                // exist, or the catalog counts as failed.
                if (!(ExtractCab(driverPackCatalogCabPath, _WorkingDirectory) && File.Exists(driverPackCatalogXmlPath)))
                {
                    _Logger.Error("Cannot extract the catalog.");
                    return false;
                }

                #endregion Extract Catalog

                #region Deserialize DriverPack Catalog

                try
                {
                    driverLibraryCatalog = XmlSerialized.LoadFromFile<DriverLibraryCatalogManifest>(driverPackCatalogXmlPath);
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.ToString(), ex);
                    return false;
                }

                #endregion Deserialize Driver Library Catalog

                return true;
            }
            catch (RemoteDownloadException ex)
            {
                _Logger.Error(ex.ToString(), ex);
                throw;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Removes the secure copy folder if one was made. It then deletes each file and subfolder
        /// of the working folder one at a time, logging failures so that one locked item does not
        /// stop the rest. The working folder itself is left in place. This runs on every abort path
        /// and at the normal end of Main.
        /// </summary>
        private void CleanUpWorkingFolder()
        {
            if (Directory.Exists(_SecureLocalDriversCabDirectory))
            {
                Directory.Delete(_SecureLocalDriversCabDirectory, true);
            }
            _Logger.Debug("Cleaning up [" + _WorkingDirectory + "]...");

            var workingDirectory = new DirectoryInfo(_WorkingDirectory);

            foreach (var fileInfo in workingDirectory.GetFiles())
            {
                try
                {
                    _Logger.Debug("deleting [" + fileInfo.FullName + "]");
                    fileInfo.Delete();
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex);
                }
            }

            foreach (var driver in workingDirectory.GetDirectories())
            {
                try
                {
                    _Logger.Debug(String.Format("deleting [{0}]", driver));
                    driver.Delete(true);
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Logs only the keys of the extended parameters, not their values.
        /// </summary>
        public static void LogExtendedParameters(Dictionary<string, object> extendedParameters)
        {
            foreach (KeyValuePair<string, object> kvp in ExtendedParameters.EnumerateExtendedParameters(extendedParameters))
            {
                _Logger.Debug("Extended parameter [" + kvp.Key + "]");
            }
        }
    }
}
