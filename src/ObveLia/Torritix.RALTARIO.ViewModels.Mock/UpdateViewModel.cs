/*
 * Answers the update and driver-restore operations of UpdateViewModelBase with fixed values,
 * values from app settings and a bundled XML file. Each operation calls the caller's callbacks
 * directly on the calling thread. The IsError setting, cached in _isError, sends operations to
 * their error callback instead. The base class's in-progress flags make an operation only log a
 * line when it is already running. The Post* hooks continue a flow by starting the next base-class
 * step on a separate task. Restore therefore moves from update check to scan to post-scan, and
 * from cab download to validation to extraction to applying drivers to finish.
 */
using static Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    sealed public class UpdateViewModel : UpdateViewModelBase
    {
        /// <summary>
        /// Shared by every operation, but only UpdateInventoryCollector and
        /// DownloadDriverLibraryRetry refresh it from IsError. The other operations use whatever
        /// value was read last, which is false before either of those has run.
        /// </summary>
        bool _isError;
        /// <summary>
        /// These three fields are overwritten by each InstallInfDrivers call and then invoked
        /// during that same call.
        /// </summary>
        InstallInfDriversComplete _restoreCompleteCallback;
        InfDriverInstallComplete _restoreDriverInstallCompleteCallback;
        InfDriverStateChange _restoreDriverStateChangeCallback;

        /// <summary>
        /// Both "required" flags start true. The BitLocker and power-adapter states come from app
        /// settings: Convert.ToBoolean turns a missing key (null) into false, and any text other
        /// than True or False throws a FormatException from the constructor.
        /// </summary>
        public UpdateViewModel()
        {
            IsInventoryCollectorUpdateCheckRequired = true;
            IsScanSystemRequired = true;
            IsBitLockerOperationInProgress = Convert.ToBoolean(ConfigurationManager.AppSettings["IsBitLockerOperationInProgress"]);
            IsBitLockerEnabled = Convert.ToBoolean(ConfigurationManager.AppSettings["IsBitLockerEnabled"]);
            IsSystemPowerAdapterConnected = Convert.ToBoolean(ConfigurationManager.AppSettings["IsSystemPowerAdapterConnected"]);
        }

        /// <summary>
        /// A plain auto-property that the constructor fills from the IsBitLockerEnabled setting.
        /// </summary>
        protected override bool IsBitLockerEnabled { get; set; }

        /// <summary>
        /// Re-reads IsError on every call. Unless an inventory collector update is already running,
        /// it reports an update that is both available and completed, or sends a generic exception
        /// to errorCallback when IsError is true.
        /// </summary>
        protected override void UpdateInventoryCollector(InventoryCollectorUpdateComplete completeCallback, FatalError errorCallback = null)
        {
            try
            {
                _isError = Convert.ToBoolean(ConfigurationManager.AppSettings["IsError"]);
                InternalUpdateResults internalUpdateResults = new()
                {
                    IsUpdateAvailable = true,
                    IsUpdateCompleted = true,
                };

                if (!_isLiveUpdateInProgress)
                {
                    if (!_isError)
                    {
                        _logger.Info("Complete callback is triggered");
                        completeCallback(internalUpdateResults);
                    }
                    else
                    {
                        _logger.Info("Error callback is triggered");
                        // errorCallback defaults to null; a call made without one then throws a
                        // NullReferenceException here, which the catch below logs.
                        errorCallback(new System.Exception("Unexpected Error"));
                    }
                }
                else
                {
                    _logger.Info("Inventory Collector update process already running.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Uses the cached _isError without re-reading it. It reports one fixed progress value and
        /// then an empty ScanResults, or the error. While a scan is already in progress it only
        /// logs.
        /// </summary>
        protected override void ScanSystem(ScanSystemComplete completeCallback, ScanSystemProgress? progressCallback = null, FatalError? errorCallback = null)
        {
            try
            {

                ScanProgress progress = new(100, 50, "", "");
                ScanResults result = new(new ScanArguments("", "", System.Text.Encoding.Unicode), 0, false, "");

                if (!_isScanSystemInProgress)
                {
                    if (!_isError)
                    {
                        _logger.Info("Progress callback is triggered");
                        // progressCallback is optional and is called only when supplied;
                        // errorCallback on the other branch is invoked without a null check.
                        progressCallback?.Invoke(progress);
                        _logger.Info("Complete callback is triggered");
                        completeCallback(result);
                    }
                    else
                    {
                        _logger.Info("Error callback is triggered");
                        errorCallback(new System.Exception("Unexpected Error"));
                    }
                }
                else
                {
                    _logger.Info("Scan process already running.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Builds one ComponentInfo for each SoftwareComponent under the ComponentInfo root of
        /// Resources\MockFiles\Mock_UpdateViewModel.xml in the app base directory. The file is
        /// parsed before the in-progress check, so a missing or malformed file is logged by the
        /// catch even while determine-updates is running, and no callback fires.
        /// </summary>
        protected override void DetermineUpdates(DetermineUpdatesComplete completeCallback, FatalError errorCallback)
        {
            try
            {
                XDocument manifestXml = XDocument.Load(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\MockFiles\Mock_UpdateViewModel.xml"));

                List<ComponentInfo> components = new();

                // Every attribute and child element read here must exist: a missing one makes
                // .Value throw NullReferenceException, and a non-numeric size makes ToInt64 throw
                // FormatException, which drops the whole list. The (CDataString) casts go through
                // the string conversion, which sets only Value, so every Language stays "en".
                components = (from xml in manifestXml.Element("ComponentInfo").Elements("SoftwareComponent")
                              select new ComponentInfo(new SoftwareComponent()
                              {
                                  Size = System.Convert.ToInt64(xml.Attribute("size").Value),
                                  TorritixVersion = xml.Attribute("torritixVersion").Value,
                                  Md5HashValue = xml.Attribute("hashMD5").Value,
                                  PackageType = xml.Attribute("packageType").Value,
                                  FilePath = xml.Attribute("path").Value,
                                  ReleaseDate = xml.Attribute("releaseDate").Value,
                                  ReleaseID = xml.Attribute("releaseID").Value,
                                  SchemaVersion = xml.Attribute("schemaVersion").Value,
                                  VendorVersion = xml.Attribute("vendorVersion").Value,
                                  Name = new DisplayString()
                                  {
                                      Display = (CDataString)xml.Element("Name").Value
                                  },
                                  Description = new DisplayString()
                                  {
                                      Display = (CDataString)xml.Element("Description").Value,
                                  },
                                  ComponentType = new ComponentValue()
                                  {
                                      Display = (CDataString)xml.Element("ComponentType").Value,
                                      Value = ""
                                  },
                                  Category = new ComponentValue()
                                  {
                                      Display = (CDataString)xml.Element("Category").Value,
                                  },
                                  LUCategory = new ComponentValue()
                                  {
                                      Display = (CDataString)xml.Element("LUCategory").Value,
                                  },
                                  ImportantInfo = new ComponentImportantInfo()
                                  {
                                      Url = xml.Element("ImportantInfo").Value
                                  },
                                  Criticality = new ComponentValue()
                                  {
                                      Display = (CDataString)xml.Element("Criticality").Value,
                                  }
                              })
                              {
                                  // Every component is marked inapplicable to this system, with no
                                  // reboot, no dock update, an empty ISV report list and null
                                  // certifications.
                                  SystemApplicability = FilterApplicableModes.Inapplicable,
                                  RequiresRebootToContinue = false,
                                  IsDockUpdate = false,
                                  ISVDataReports = new List<ISVDataReport>(),
                                  ISVCertifications = null
                              }).ToList();
                if (!_isDetermineUpdatesInProgress)
                {
                    if (!_isError)
                    {
                        _logger.Info("Complete callback is triggered");
                        // Passes the complete parsed list, with true and an empty string as the
                        // remaining arguments.
                        completeCallback(components, true, "");
                    }
                    else
                    {
                        _logger.Info("Error callback is triggered");
                        errorCallback(new System.Exception("Unexpected Error"));
                    }
                }
                else
                {
                    _logger.Info("Determine updates already running.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }


        /// <summary>
        /// This hook and the next two are empty, so nothing further starts after these base steps.
        /// </summary>
        protected override void PostMainScanSystem_Complete()
        {

        }

        protected override void PostMainCheckICUpdate_Complete()
        {

        }

        protected override void PostCheckForUpdatesStart()
        {

        }

        /// <summary>
        /// An invalid system ends the check with FinishStatus.UpdateOSNotFound. StartNew runs the
        /// finish step on a separate task that is not awaited, so this hook returns at once and any
        /// exception from that step stays on the task instead of reaching the caller.
        /// </summary>
        protected override void PostMainDetrmineUpdates_Complete_InvalidSystem()
        {
            Task.Factory.StartNew(() =>
            {
                CheckForUpdatesFinish(FinishStatus.UpdateOSNotFound);
            });
        }

        /// <summary>
        /// A valid system ends the check with FinishStatus.Success, started the same non-awaited
        /// way.
        /// </summary>
        protected override void PostMainDetermineUpdates_Complete()
        {
            Task.Factory.StartNew(() =>
            {
                CheckForUpdatesFinish(FinishStatus.Success);
            });
        }

        /// <summary>
        /// Advanced driver restore starts with the inventory collector check; its completion hook
        /// below then moves on to the scan.
        /// </summary>
        protected override void PostDoAdvancedDriverRestore()
        {
            Task.Factory.StartNew(() =>
            {
                RestoreCheckICUpdate();
            });
        }

        /// <summary>
        /// Same next step as PostRestoreCheckICUpdate: both start RestoreScanSystem.
        /// </summary>
        protected override void PostRestoreCheckICUpdate_Complete()
        {
            Task.Factory.StartNew(() =>
            {
                RestoreScanSystem();
            });
        }

        /// <summary>
        /// A retry starts the cab download again, passing true.
        /// </summary>
        protected override void PostDoRetryRestoreDownload()
        {
            Task.Factory.StartNew(() =>
            {
                RestoreDownloadDriverCab(true);
            });
        }

        /// <summary>
        /// After the restore scan, RestorePostScan runs with true, the same as in
        /// PostRestoreScanSystem.
        /// </summary>
        protected override void PostRestoreScanSystem_Complete()
        {
            Task.Factory.StartNew(() =>
            {
                RestorePostScan(true);
            });
        }

        /// <summary>
        /// Uses the cached _isError and has no in-progress check. The result comes from the
        /// DetermineSystemDriverLibraryResult setting through a case-sensitive Enum.Parse and is
        /// paired with a new, empty DriverPackage. A missing or unknown name throws inside the try
        /// and is only logged, so no callback runs.
        /// </summary>
        protected override void DetermineSystemDriverLibrary(DetermineSystemDriverLibraryComplete completeCallback, FatalError errorCallback)
        {
            try
            {
                if (!_isError)
                {
                    _logger.Info("Progress callback is triggered");
                    DriverPackage driverlibraryPkg = new();

                    string driverLibraryResult = ConfigurationManager.AppSettings["DetermineSystemDriverLibraryResult"];
                    DetermineSystemDriverLibraryResult result = (DetermineSystemDriverLibraryResult)Enum.Parse(typeof(DetermineSystemDriverLibraryResult), driverLibraryResult);

                    completeCallback(result, driverlibraryPkg);
                }
                else
                {
                    _logger.Info("Error callback is triggered");
                    errorCallback(new System.Exception("Unexpected Error"));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        protected override void DownloadDriverLibraryRetry(DriverLibraryDownloadComplete completeCallback, DriverLibraryDownloadProgress progressCallback, FatalError errorCallback)
        {
            try
            {
                // Unlike DownloadDriverLibrary, this retry path re-reads IsError first, so
                // changing the setting takes effect here.
                _isError = Convert.ToBoolean(ConfigurationManager.AppSettings["IsError"]);
                if (!_isError)
                {

                    // The progress arguments are constant, so every call reports the same single
                    // progress step before completion.
                    DownloadProgress progress = new DownloadProgress(1, 1, 120, 240);
                    progressCallback(progress);

                    // The DownloadStatusValue setting is upper-cased before the case-sensitive
                    // parse, so it matches only enum members whose names are all upper case. A
                    // missing key makes ToUpper throw NullReferenceException, which the catch
                    // logs.
                    DownloadStatus downloadStatus = new((DownloadStatusValue)Enum.Parse(typeof(DownloadStatusValue), ConfigurationManager.AppSettings["DownloadStatusValue"].ToUpper().ToString()), "", 0);

                    completeCallback(downloadStatus, "");
                }
                else
                {
                    _logger.Info("Error callback is triggered");
                    errorCallback(new System.Exception("Unexpected Error"));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Same flow as DownloadDriverLibraryRetry, except IsError is not re-read, so the cached
        /// _isError decides the branch. The result does not depend on driverLibPkg or
        /// isLocalOrSharePath.
        /// </summary>
        protected override void DownloadDriverLibrary(DriverPackage driverLibPkg, DriverLibraryDownloadComplete completeCallback, DriverLibraryDownloadProgress progressCallback, FatalError errorCallback, bool isLocalOrSharePath = false)
        {
            try
            {
                if (!_isError)
                {
                    DriverPackage driverlibraryPkg = new();

                    DownloadProgress progress = new DownloadProgress(1, 1, 120, 240);
                    progressCallback(progress);

                    DownloadStatus downloadStatus = new((DownloadStatusValue)Enum.Parse(typeof(DownloadStatusValue), ConfigurationManager.AppSettings["DownloadStatusValue"].ToUpper().ToString()), "", 0);

                    completeCallback(downloadStatus, "");
                }
                else
                {
                    _logger.Info("Error callback is triggered");
                    errorCallback(new System.Exception("Unexpected Error"));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Reports the VerifyDriverLibraryResult setting together with the configured
        /// AdvancedDriverRestore cab path and does not use the path argument. There is no try
        /// block, so a missing or unknown setting throws straight to the caller.
        /// </summary>
        protected override void VerifyDriverLibrary(string path, ValidateDriverLibraryComplete completeCallback, FatalError errorCallback)
        {
            string driverLibraryResult = ConfigurationManager.AppSettings["VerifyDriverLibraryResult"];
            VerifyDriverLibraryResult result = (VerifyDriverLibraryResult)Enum.Parse(typeof(VerifyDriverLibraryResult), driverLibraryResult);

            completeCallback(result, (string)Asimov.UserSettings.Configuration.Settings.AdvancedDriverRestore.CabPath);
        }

        /// <summary>
        /// Whatever path holds, completes with three fixed entries (BIOS, Audio and Chipset, with
        /// release IDs 1, 12 and 123) and the current time.
        /// </summary>
        protected override void DriverLibraryExtract(string path, DriverLibraryExtractComplete completeCallback, FatalError errorCallback)
        {
            List<ReleaseDriverInfo> releaseDriverInfos = new();

            ReleaseDriverInfo releaseDriverInfo1 = new()
            {
                ReleaseID = "1",
                Category = "BIOS",
                TorritixVersion = "1.0",
                DeviceDescription = "optiplex"

            };

            ReleaseDriverInfo releaseDriverInfo2 = new()
            {
                ReleaseID = "12",
                Category = "Audio",
                TorritixVersion = "1.0",
                DeviceDescription = "optiplex"
            };

            ReleaseDriverInfo releaseDriverInfo3 = new()
            {
                ReleaseID = "123",
                Category = "Chipset",
                TorritixVersion = "1.0",
                DeviceDescription = "optiplex"
            };

            releaseDriverInfos.Add(releaseDriverInfo1);
            releaseDriverInfos.Add(releaseDriverInfo2);
            releaseDriverInfos.Add(releaseDriverInfo3);

            completeCallback(releaseDriverInfos, DateTime.Now);
        }

        /// <summary>
        /// Stores the callbacks, reports Initializing and then InstallingDrivers, and walks the
        /// drivers in list order. Each driver gets two state changes and then its completion
        /// callback, and the overall callback fires last with finishedDrivers. For three drivers
        /// that makes six state calls, three completion calls and one final call.
        /// </summary>
        protected override void InstallInfDrivers(InstallInfDriversComplete completeCallback, FatalError errorCallback, InstallInfDriversProgress progressCallback, InfDriverInstallComplete driverCompleteCallback, InfDriverStateChange driverStateChangeCallback, List<ReleaseDriverInfo> drivers)
        {
            _restoreCompleteCallback = completeCallback;
            _restoreDriverInstallCompleteCallback = driverCompleteCallback;
            _restoreDriverStateChangeCallback = driverStateChangeCallback;

            List<DriverInformation> finishedDrivers = new();
            progressCallback(InfDriversInstallProgress.Initializing);
            progressCallback(InfDriversInstallProgress.InstallingDrivers);

            foreach (ReleaseDriverInfo release in drivers)
            {
                DriverInformation di = new()
                {
                    ReleaseID = release.ReleaseID,
                    Name = release.Category,
                    Category = release.Category
                };

                // Pass 0 sets Installing and pass 1 sets the final state. The same
                // DriverInformation object goes to the state callback both times, so a consumer
                // that keeps the reference sees its State change.
                for (int i = 0; i < 2; i++)
                {
                    if (i == 0)
                    {
                        di.State = DriverUpdateState.Installing;
                    }
                    else
                    {
                        // The setting is re-read for each driver: true marks the driver Skipped,
                        // while false, a missing key or empty text marks it Completed.
                        if (Convert.ToBoolean(ConfigurationManager.AppSettings["IsRestoreRestartRequired"]))
                        {
                            di.State = DriverUpdateState.Skipped;
                        }
                        else
                        {
                            di.State = DriverUpdateState.Completed;
                        }
                    }
                    _restoreDriverStateChangeCallback(di);
                }
                _restoreDriverInstallCompleteCallback(di);

            }
            _restoreCompleteCallback(finishedDrivers);
        }

        /// <summary>
        /// Starts the restore scan, the same step as PostRestoreCheckICUpdate_Complete.
        /// </summary>
        protected override void PostRestoreCheckICUpdate()
        {
            Task.Factory.StartNew(() =>
            {
                RestoreScanSystem();
            });
        }

        /// <summary>
        /// Runs RestorePostScan with true, the same step as PostRestoreScanSystem_Complete.
        /// </summary>
        protected override void PostRestoreScanSystem()
        {
            Task.Factory.StartNew(() =>
            {
                RestorePostScan(true);
            });
        }

        /// <summary>
        /// Failed user actions end the restore with FinishStatus.UserFailToCompleteUpdate.
        /// </summary>
        protected override void PostActionFailures()
        {
            Task.Factory.StartNew(() =>
            {
                RestoreFinished(FinishStatus.UserFailToCompleteUpdate);
            });
        }

        /// <summary>
        /// Ends the restore with FinishStatus.UpdateOSNotFound.
        /// </summary>
        protected override void PostOsNotFound()
        {
            Task.Factory.StartNew(() =>
            {
                RestoreFinished(FinishStatus.UpdateOSNotFound);
            });
        }

        /// <summary>
        /// The downloaded cab's local path goes on to validation; the validation hook below then
        /// passes the path to extraction.
        /// </summary>
        protected override void PostRestoreDownloadDriverCabComplete(string localFilePath)
        {
            Task.Factory.StartNew(() =>
            {
                RestoreValidateCab(localFilePath);
            });
        }

        protected override void PostRestoreValidateCabComplete(string path)
        {
            Task.Factory.StartNew(() =>
            {
                RestoreExtractDriverCab(path);
            });
        }

        /// <summary>
        /// The extracted drivers are applied, and PostRestoreApplyDriversComplete then ends the
        /// restore with Success.
        /// </summary>
        protected override void PostRestoreExtractDriverCabComplete(List<ReleaseDriverInfo> drivers)
        {
            Task.Factory.StartNew(() =>
            {
                RestoreApplyDrivers(drivers);
            });
        }

        protected override void PostRestoreApplyDriversComplete()
        {
            Task.Factory.StartNew(() =>
            {
                RestoreFinished(FinishStatus.Success);
            });
        }
    }
}
