using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Execution;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.InterruptOperations;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Protection;
using Torritix.Obviria.ServiceShell;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Notifications;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Storage;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Torritix.Obviria.UserActivityMonitor;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using Torritix.Obviria.WindowsManagement;
using Client = Torritix.Obviria.UserSettings.Configuration.Constants.Client;
using Environment = System.Environment;
using Exception = System.Exception;
using ILog = Torritix.Obviria.Logger.ILog;
using Process = System.Diagnostics.Process;
using Settings = Torritix.Obviria.UserSettings.Configuration.Settings;
using Test = Torritix.Obviria.UserSettings.Configuration.MiscSettings.Test;
using Torritix.Obviria.Update.Operations.Domain;

namespace Torritix.Obviria.Update.Operations
{
	#region UpdateOperation
	internal abstract partial class UpdateOperation : Operation
	{
		private List<ExtensibleUpdateComponentApplyResult> Install(IEnumerable<TorritixUpdatePackageInfo> packages, CancellationToken cancellationToken, bool isCustomCatalogUsed, bool isNMinusOneIndexCatalogUsed, bool isBitLockerSuspensionRequested = false, bool ignoreUpdateIfFailed = true)
		{
			var results = new List<ExtensibleUpdateComponentApplyResult>();
			bool isAutoUpdateUserActivityDetected = false;
			UserActivity userActivity = new UserActivity();
			ExtensibleApplyResultCode userActivityStatus = (ExtensibleApplyResultCode)(-1);

			//List of all the BitLockered drives and corresponding Key Protector IDs- to be used to resume BitLockered drives if any package update fails for any reason
			List<EncryptableVolume> bitLockeredVolumes = new List<EncryptableVolume>();

			string secureDirName = Path.GetRandomFileName();            

			bool isOsVolumeChecked = false;

			foreach (TorritixUpdatePackageInfo current in packages)
			{
				SecureFilePath = string.Empty;

				UpdateStage(_CurrentPackage++, _TotalPackage, current.Name, 0, false, current.ReleaseId);

				cyclesTakenInCurrentInstallAttempt = 0;
				currentInstallAttemptNumber = IgnoreList.GetSessionsCompleted(current.ReleaseId) + 1;

				if (!PackageInfoComparer.IsInsideFolder(DefaultDownloadPath, Path.GetFullPath(current.File)))
				{
					_Logger.Info("Since the download location is customized, validating the legitimacy of the payload before execution");                    

					try
					{                        
						//copy package to secure folder
						SecureFilePath = Path.Combine(DefaultDownloadPath, secureDirName, Path.GetFileName(current.File));
						string secureFileDir = Path.GetDirectoryName(SecureFilePath);
						if (!Directory.Exists(secureFileDir))
							Directory.CreateDirectory(secureFileDir);
						File.Copy(current.File, SecureFilePath, true);

						//verify secured package
						_Logger.Info("Verifying package check sum: " + SecureFilePath);
						try
						{
							if (current.HashValue == null || !VerificationProvider.VerifyHash(SecureFilePath, current.HashValue, current.HashAlgorithm))
							{
								_Logger.Warn(string.Concat("Package '", current.Name, "' has invalid check sum [", current.HashAlgorithm.ToString(), "][", current.HashValue, "]"));
								_Logger.ActivityNormal(ApplicationName, string.Concat("Package '", current.Name, "' has invalid check sum."), null, "Install");
								results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.BIOS_AUTHFAILURE_FILE, current));
								continue;
							}
						}
						catch (Exception e)
						{
							_Logger.Error("Error verifying Package '" + current.Name + "'");
							_Logger.Error(e.Message, e);
							results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.FILENOTFOUND_ERROR, current));
							continue;
						}
						_Logger.Info("Verifying package signature: " + SecureFilePath);
						if (!VerificationProvider.IsTorritixSigned(SecureFilePath))
						{
							string message = string.Format("Package '{0}' [{1}] is not signed.", current.Name, current.DownloadUri);
							_Logger.Warn(message);
							_Logger.ActivityNormal(ApplicationName, message, null, "Install");
							results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.BIOS_AIC_FAILURE, current));
							continue;
						}
					}
					catch (Exception ex)
					{
						_Logger.Error("Installation failed. Could not secure the payload", ex);
						results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.FILENOTFOUND_ERROR, current));
						continue;
					}
				}

				var extndParams = ((UpdatesApplyRequest)OperationRequest).ExtendedParameters;
				bool isFromScheduler = ((bool?)ExtendedParameters.GetValidExtendedParameter("IS_SCHEDULED_ACTION", extndParams) == true);
				bool isUserForced = ((bool?)ExtendedParameters.GetValidExtendedParameter("FORCEUPDATE", extndParams) == true);
				bool isHonorUserActivity = ((bool?)ExtendedParameters.GetValidExtendedParameter("HONOR_USER_ACTIVITY", extndParams) == true);

				if (isAutoUpdateUserActivityDetected)
				{
					results.Add(new ExtensibleUpdateComponentApplyResult(userActivityStatus, current));
					continue;
				}
				else if (Client.IsDCUCLIClientProcessRunning())//For DCU 
				{
					if (userActivity.IsUserActivityInProgress(ref userActivityStatus, isUserForced))
					{
						_Logger.Info(string.Format("{0}, operation will continue after the user activity is over", userActivityStatus));
						results.Add(new ExtensibleUpdateComponentApplyResult(userActivityStatus, current));
						continue;
					}
				}
				else if (isFromScheduler  && userActivity.IsUserActivityInProgress(ref userActivityStatus, false))
				{
					isAutoUpdateUserActivityDetected = true;
					_Logger.Info(string.Format("{0}, AutoUpdate will continue after the user activity is over.", userActivityStatus));
					results.Add(new ExtensibleUpdateComponentApplyResult(userActivityStatus, current));
					continue;
				}
				else if (isHonorUserActivity && userActivity.IsUserActivityInProgress(ref userActivityStatus, false))
				{
					_Logger.Info(string.Format("{0}, Application = [{1}] Installation is paused for the package {2}", userActivityStatus, ApplicationName, current.ReleaseId));
					results.Add(new ExtensibleUpdateComponentApplyResult(userActivityStatus, current));
					continue;
				}

				if (cancellationToken.IsCancellationRequested)
				{
					string message = string.Concat("Operation canceled by user. Package '", current.Name, "' will not be installed");
					_Logger.ActivityNormal(ApplicationName, message, null, "Install");
					_Logger.Info(message);
					results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.CANCEL, current));
					continue;
				}

				if (Updates.RequiresPowerAdapter(current) == true && LocalSystem.IsPowerAdapterConnected() == false)
				{
					string message = string.Concat("Package '", current.Name, "' requires an attached power adapter, skipping installation");
					_Logger.ActivityNormal(ApplicationName, message, null, "Install");
					_Logger.Info(message);
					results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.POWERADAPTER_ERROR, current));
					continue;
				}

				//Check the condition if the update is a bios type, check if bitlocker protection is not ON, or if OS drive is encrypted by Bitlocker and isBitLockerSuspensionRequested is true- If both are false, then attempt to install update, else return apply result related to Bitlocker
				if (Updates.IsBIOSUpdate(current) == true)
				{
					try
					{
						if (LocalSystem.IsBitLockerOperationInProgress())
						{
							string message = string.Concat("Package '", current.Name, "' may lock user out of operating system while BitLocker operation is in progress, please wait for activity to complete and re-apply update(s) again");
							_Logger.ActivityNormal(ApplicationName, message, null, "Install");
							_Logger.Info(message);
							results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.BITLOCKER, current));
							continue;
						}
						else if (LocalSystem.IsBitLockerEnabledOnAnyOSVolume(ref isOsVolumeChecked))
						{
							if (isBitLockerSuspensionRequested == true)
							{
								IList<EncryptableVolume> bitlockeredVolumes;
								if (LocalSystem.SuspendBitLockerOnOSVolume(out bitlockeredVolumes))
								{
									ServiceCfg.UpdateScheduler.SuspendBitLockerBeforeReboot = true;                                        

									string message = "Bitlocker protection suspended, will get re-enabled after reboot";
									_Logger.ActivityNormal(ApplicationName, message, null, "Install");
									_Logger.Info(message);

									bitLockeredVolumes = (List<EncryptableVolume>)bitlockeredVolumes;
									current.IsBitLockerSuspended = true;

								}
								else
								{
									string message = string.Concat("Unable to suspend BitLocker protection, Package '", current.Name, "' may lock user out of operating system while BitLocker protection is ON, please retry applying update(s) again to continue installation");
									_Logger.ActivityNormal(ApplicationName, message, null, "Install");
									_Logger.Info(message);
									results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.BITLOCKER, current));
									continue;
								}
							}
							else
							{
								string message = string.Concat("Package '", current.Name, "' may lock user out of operating system while BitLocker is in use, please select 'Suspend BitLocker' option and re-apply updates to continue installation");
								_Logger.ActivityNormal(ApplicationName, message, null, "Install");
								_Logger.Info(message);
								results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.BITLOCKER, current));
								continue;
							}
						}
					}
					catch (Exception ex)
					{
						_Logger.Error(ex.ToString(), ex);
						results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.FILENOTFOUND_ERROR, current));
						continue;
					}
				}

				if (ServiceCfg.DemoMode.IsEnabled || Test.TestMode.Value)
				{
					if (Updates.MakeDemoPackage(current) == false)
					{
						_Logger.Warn("Install, Failed '" + current.Name + "' [" + (string.IsNullOrWhiteSpace(SecureFilePath) ? current.File : SecureFilePath) + "], error making demo DUP");
						_Logger.ActivityNormal(ApplicationName, "Failed to install '" + current.Name + "', error making demo DUP", null, "Install");
						results.Add(new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.FAILURE, current));
						Updates.TryDeleteFile(current.File);
						continue;
					}
				}

				_Logger.Info(string.Format("Using Custom Catalog '{0}'", isCustomCatalogUsed));
				_Logger.Info(string.Format("Using N Minus One Index Catalog '{0}'", isNMinusOneIndexCatalogUsed));

				//send the update details to platinum
				bool consent = ApplicationInfo.TelemetryConsent ?? Settings.General.UserConsent.Value;
				string telemetryHoldingPath = Torritix.Obviria.UserSettings.Configuration.Settings.General.TelemetryHoldingDirectory;
				_Logger.Info(string.Format("Torritix Improvement Program Participation: {0}", consent));
                    
				// Fetch proxy to be used to send requests to platinum backend server.
				var webProxy = ProxySelector.GetAutoSelectedWebProxy(new Uri(PlatinumEventing.ServerUrl), null);

				using (var platinumTelemetry = new PlatinumEventing(ApplicationName, ApplicationVersion, telemetryHoldingPath, webProxy, consent, 60))
				{ 
					string executionArguments = string.Empty;

					//Fetch the System ID
					string systemId = InventoryDomain.GetSystemId();

					string isCustomCatalogUsedInPlatinumFormat = (isCustomCatalogUsed ? "Yes" : "No");
					string isNMinusOneIndexCatalogUsedFormat = (isNMinusOneIndexCatalogUsed ? "Yes" : "No");

					//Fetch a few fields along with the update details
					platinumTelemetry.SendUpdateStartedEvent(TELEMETRY_INFORMATION_UNAVAILABLE, current.ComponentType.Name, current.ReleaseId, TELEMETRY_INFORMATION_UNAVAILABLE, isCustomCatalogUsedInPlatinumFormat, systemId, isNMinusOneIndexCatalogUsedFormat);

					_Logger.Info(string.Concat("Installing '", current.Name, "' [", (string.IsNullOrWhiteSpace(SecureFilePath) ? current.File : SecureFilePath), "]"));
					_Logger.ActivityNormal(ApplicationName, string.Concat("Installing '", current.Name, "' [", current.ReleaseId, "]"), null, "Install");

					ExtensibleUpdateComponentApplyResult applyResult;
					int exitcode = 0;                    

					if (current.ComponentType == ComponentType.Bios || current.ComponentType == ComponentType.Firmware)
					{
						applyResult = ExecuteBiosFirmwareDup(current, out exitcode, 1, out executionArguments, false);
						var resultUnit = new ApplyResultCodeUnit(applyResult.Code);
						if (!resultUnit.IsPackageInstalled)
						{
							if (current.ComponentType == ComponentType.Firmware && exitcode == 7)
							{
								applyResult = ExecuteBiosFirmwareDup(current, out exitcode, 2, out executionArguments, true);
							}
							else
							{
								applyResult = ExecuteBiosFirmwareDup(current, out exitcode, 2, out executionArguments, false);
							}
							resultUnit = new ApplyResultCodeUnit(applyResult.Code);
						}
						if (!resultUnit.IsPackageInstalled)
						{
							if (current.ComponentType == ComponentType.Firmware && exitcode == 7)
							{
								applyResult = ExecuteBiosFirmwareDup(current, out exitcode, 3, out executionArguments, true);
							}
							else
							{
								applyResult = ExecuteBiosFirmwareDup(current, out exitcode, 3, out executionArguments, false);
							}

							resultUnit = new ApplyResultCodeUnit(applyResult.Code);
						}

						//Resume the bitlockered drive- this is to handle a scenario when the 'suspend BITLOCKER' check is done, but the update fails so the drive remains 'Suspended' and thus vulnerable
						if (isBitLockerSuspensionRequested == true && (current.ComponentType == ComponentType.Bios && !resultUnit.IsPackageInstalled && bitLockeredVolumes.Any()))
						{
							ServiceCfg.UpdateScheduler.SuspendBitLockerBeforeReboot = false;
							if (LocalSystem.ReEnableBitLockerOnOSVolume(bitLockeredVolumes))
							{
								_Logger.Info("Bitlocker protection is successfully resumed!");
							}
							else
							{
								_Logger.Info("Failed to resume Bitlocker protection for OS volume/s!");
							}
						}
					}
					else if (Updates.Is3XDup(current))
					{
						applyResult = Execute3XDup(current, out exitcode, out executionArguments, 1);
						var resultUnit = new ApplyResultCodeUnit(applyResult.Code);
						if (!resultUnit.IsPackageInstalled)
						{
							if (IsDupArgumentError(current, exitcode))
							{
								applyResult = ExecuteLegacyDup(current, out exitcode, 3, out executionArguments);
							}
						}
					}
					else
					{
						applyResult = ExecuteLegacyDup(current, out exitcode, 1, out executionArguments);
						var resultUnit = new ApplyResultCodeUnit(applyResult.Code);
						if (!resultUnit.IsPackageInstalled)
						{
							if (IsDupArgumentError(current, exitcode))
							{
								applyResult = ExecuteLegacyDup(current, out exitcode, 2, out executionArguments);
								resultUnit = new ApplyResultCodeUnit(applyResult.Code);
							}
						}
						if (!resultUnit.IsPackageInstalled)
						{
							if (IsDupArgumentError(current, exitcode))
							{
								applyResult = ExecuteLegacyDup(current, out exitcode, 3, out executionArguments);
								resultUnit = new ApplyResultCodeUnit(applyResult.Code);
							}
						}
					}
                    
					results.Add(applyResult);

					// Check for _REQUIRES_REBOOT status and set service state for pending reboot and reboot time.
					if (applyResult.Code == ExtensibleApplyResultCode.SUCCESS_REQUIRES_REBOOT)
					{
						_Monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.RequiredRebootPending;
						ServiceCfg.RequiredRebootPending = BootTime.GetUtcBootTime(false);
					}

					var unit = new ApplyResultCodeUnit(applyResult.Code);
					if (unit.IsPackageInstalled == true)
					{
						_Logger.Debug(string.Concat("Execution Arguments: ", executionArguments));
						_Logger.Debug(string.Concat("System ID: ", systemId));

						platinumTelemetry.SendUpdateCompletedEvent(TELEMETRY_INFORMATION_UNAVAILABLE, current.ComponentType.Name, current.ReleaseId, TELEMETRY_INFORMATION_UNAVAILABLE, exitcode.ToString(), isCustomCatalogUsedInPlatinumFormat, systemId.ToString(), isNMinusOneIndexCatalogUsedFormat, executionArguments.ToString(), cyclesTakenInCurrentInstallAttempt.ToString(), currentInstallAttemptNumber.ToString(), TELEMETRY_INFORMATION_UNAVAILABLE);
						PlatformUpdateEventsProvider.Update_UpdateEventsWmiClass(current.ReleaseId, (int)Enum.Parse(typeof(EventComponentType), current.ComponentType.Name), Convert.ToInt32(EventType.SUCCESS), exitcode);
						if (current.ComponentType == ComponentType.Bios)
						{
							BiosUpdatedInfo biosInfo = new BiosUpdatedInfo(ApplicationName, ApplicationVersion, current.VendorVersion, current.ReleaseId, exitcode, executionArguments, systemId.ToString(), cyclesTakenInCurrentInstallAttempt.ToString(), currentInstallAttemptNumber.ToString());
							ServiceCfg.Eventing.BiosUpdatedInfo = biosInfo.ToJsonString();
						}

						if (current.ComponentType == ComponentType.Bios)
						{
							_Logger.Info(string.Concat("Ignored, Remember Installed Updates: '", current.ReleaseId.ToString(), "' for '", current.Name, "' skipping for component type BIOS"));
						}
						else
						{
							_Logger.Info(string.Concat("Remember Installed Updates: '", current.ReleaseId.ToString(), "' for '", current.Name, "'"));
							IgnoreList.RememberInstalledUpdate(current.ReleaseId, true, DateTime.Now, exitcode);
						}

						Updates.TryDeleteFile(current.File);
					}
					else
					{
						// Evaluate the propriety of marking the update as failed to avoid system downtime
						if (ignoreUpdateIfFailed)
						{
							if (Updates.IsBIOSUpdate(current) == false
							|| (Updates.IsBIOSUpdate(current) == true && BIOSReturnCodeIgnoreList.Contains(exitcode) == true)) // ignore list has specific, well-known, non-transient error return codes
							{
								_Logger.Info(string.Concat("Remember Failed Updates: '", current.ReleaseId.ToString(), "' for '", current.Name, "'"));
								IgnoreList.RememberInstalledUpdate(current.ReleaseId, false, DateTime.Now, exitcode);
							}
						}

						platinumTelemetry.SendUpdateFailedEvent(TELEMETRY_INFORMATION_UNAVAILABLE, current.ComponentType.Name, current.ReleaseId, TELEMETRY_INFORMATION_UNAVAILABLE, exitcode.ToString(), isCustomCatalogUsedInPlatinumFormat, systemId.ToString(), isNMinusOneIndexCatalogUsedFormat, TELEMETRY_INFORMATION_UNAVAILABLE);
						PlatformUpdateEventsProvider.Update_UpdateEventsWmiClass(current.ReleaseId, (int)Enum.Parse(typeof(EventComponentType), current.ComponentType.Name), Convert.ToInt32(EventType.FAULURE), exitcode);
					}
				}
			}
			return results;
		}

		private ExtensibleUpdateComponentApplyResult Execute3XDup(TorritixUpdatePackageInfo package, out int exitcode, out string executionArguments, int attempt)
		{
			cyclesTakenInCurrentInstallAttempt = attempt;

			ServiceStateMonitor _monitor = StateMonitorFactory.GetInstance();
			if (_monitor.CurrentServiceState == ServiceStateMonitor.ServiceStates.UpdateInProgress)
				_monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.UpdateBitsInProgress;

			string logPath = "\"" + Updates.DefaultLogPath(package) + "\"";
			string arguments = "/s /f /l=" + logPath;
			executionArguments = arguments.Remove(arguments.IndexOf('='));
			_Logger.Info("Execute3XDup, arguments: " + arguments);

			PersistExecutionInfoForSelfUpdate(package, executionArguments);
			var execOp = ExecutionFactory.CreateExecution(string.IsNullOrWhiteSpace(SecureFilePath) ? package.File : SecureFilePath, arguments, true, true);
			try
			{
				SetRegistryIfAudioDriver(package);

				if (package.SharedModules?.Contains(UpdateDomainConstants.TORRITIX_CORE_MODULE_ID) == true)
				{
					_Logger.Info("Monitoring the self update process...");
					execOp.ExecutionStarted += ExecOp_ExecutionStarted;
				}

				execOp.Start();
				exitcode = execOp.ExitCode;
				LogExecutionStatus(ApplicationName, package, execOp.ExitCode);
			}
			finally
			{
				execOp.ExecutionStarted -= ExecOp_ExecutionStarted;
				ClearRegistryAudioDriver(package);
			}
			return GetUpdateComponentApplyResult(package, execOp.ExitCode);
		}

		private void ExecOp_ExecutionStarted(object sender, ExecutionEventArgs e)
		{
			ServiceCfg.UpdateScheduler.SelfUpdatePID = e?.ExecutionProcess?.Id ?? 0;
		}

		private void PersistExecutionInfoForSelfUpdate(TorritixUpdatePackageInfo package, string executionArguments)
		{
			if (!ServiceStateMonitor.IsSelfUpdate(StateMonitorFactory.GetInstance().CurrentServiceState))
				return;

			_Logger.Debug("Storing self update execution info");
			var exeArgs = new List<SelfUpdateInfo>();
			var exeArg = new SelfUpdateInfo(package.ReleaseId, executionArguments, cyclesTakenInCurrentInstallAttempt.ToString(), currentInstallAttemptNumber.ToString());
			exeArgs.Add(exeArg);
			SelfUpdateDataOperations.Update(exeArgs);
		}

		private ExtensibleUpdateComponentApplyResult ExecuteLegacyDup(TorritixUpdatePackageInfo package, out int exitcode, int attempt, out string executionArguments)
		{
			string arguments = "/s ";
			string logPath = "\"" + Updates.DefaultLogPath(package) + "\"";

			cyclesTakenInCurrentInstallAttempt = attempt;

			executionArguments = arguments;

			if (attempt == 1)
			{
				arguments += "/f ";
				if (package.Category == Category.Application)
				{
					arguments += "/i ";
				}
			}
			if (attempt == 1 || attempt == 2)
			{
				arguments += "/l=" + logPath;
				executionArguments = arguments.Remove(arguments.IndexOf('='));
			}

			_Logger.Info(string.Format("ExecuteLegacyDup (attempt = {0}), arguments: {1}", attempt, arguments));

			PersistExecutionInfoForSelfUpdate(package, executionArguments);
			var execOp = ExecutionFactory.CreateExecution(string.IsNullOrWhiteSpace(SecureFilePath) ? package.File : SecureFilePath, arguments, true, true);
			var stateMonitorFactory = StateMonitorFactory.GetInstance();
			try
			{
				SetRegistryIfAudioDriver(package);

				if (package.SharedModules?.Contains(UpdateDomainConstants.TORRITIX_CORE_MODULE_ID) == true)
				{
					_Logger.Info("Monitoring the self update process...");
					execOp.ExecutionStarted += ExecOp_ExecutionStarted;
				}

				execOp.Start();
				exitcode = execOp.ExitCode;
				LogExecutionStatus(ApplicationName, package, execOp.ExitCode);
			}
			finally
			{
				execOp.ExecutionStarted -= ExecOp_ExecutionStarted;
				ClearRegistryAudioDriver(package);
			}
			return GetUpdateComponentApplyResult(package, execOp.ExitCode);
		}

		private void SetRegistryIfAudioDriver(TorritixUpdatePackageInfo dup)
		{
			if (!dup.IsAudioPackage())
			{
				return;
			}
			_Logger.Info("Audio Installation has started, pausing the conference call query to avoid conflict");
			ServiceCfg.UpdateScheduler.IsAudioInstallationRunning = true;
		}

		private void ClearRegistryAudioDriver(TorritixUpdatePackageInfo dup)
		{
			ServiceCfg.UpdateScheduler.IsAudioInstallationRunning = false;
			if (dup.IsAudioPackage() == true)
			{
				_Logger.Info("Audio installation is completed, resuming the conference call query");
			}
		}

		private ExtensibleUpdateComponentApplyResult ExecuteBiosFirmwareDup(TorritixUpdatePackageInfo package, out int exitcode, int attempt, out string executionArguments, bool firmwareUpdateRequirePassword = false)
		{
			string arguments = "/s ";
			executionArguments = arguments;
			string logPath = "\"" + Updates.DefaultLogPath(package) + "\"";
			bool isBiosComponent = false;

			cyclesTakenInCurrentInstallAttempt = attempt;

			if (attempt == 1)
			{
				arguments += "/l=" + logPath;
				executionArguments = arguments.Remove(arguments.IndexOf('=')); // Exclude the logPath as it is user dependent
			}
			else if (attempt == 3)
			{
				arguments += "/f ";
				executionArguments = arguments;
			}

			string biosPassword = null;
			if (package.ComponentType == ComponentType.Bios
				|| (package.ComponentType == ComponentType.Firmware && firmwareUpdateRequirePassword == true)) // Add the password for BIOS update or Firmware which requires password to be set
			{
				isBiosComponent = package.ComponentType == ComponentType.Bios;

				var extndParams = ((UpdatesApplyRequest)OperationRequest).ExtendedParameters;

				string passwordBlob = ExtendedParameters.GetValidExtendedParameter("BIOS_PASSWORD_BLOB", extndParams) as string;
				string encryptionKey = ExtendedParameters.GetValidExtendedParameter("BIOS_PASSWORD_ENCRYPTION_KEY", extndParams) as string;
				var protectedBIOSPassword = ExtendedParameters.GetValidExtendedParameter("SYSTEM_BIOSPASSWORD", extndParams) as string;
				if (protectedBIOSPassword != null)
				{
					_Logger.Debug("Attempting to use the system BIOS password passed as an extended parameter");
					biosPassword = SecureStringUtil.ConvertSecureStringToString(ProtectionUtil.Unprotect(protectedBIOSPassword));
				}
				else if (passwordBlob != null && encryptionKey != null)
				{
					_Logger.Debug("Attempting to use the value passed as an extended parameter");
					biosPassword = BlobHelper.ConvertBlob(passwordBlob, encryptionKey);
				}
				else
				{
					_Logger.Debug("Attempting to use the registry value");
					biosPassword = SecureStringUtil.ConvertSecureStringToString(ProtectionUtil.Unprotect(Settings.General.BIOSCredential));
				}

                BiosPasswordStatus biosPasswordSetStatus = Updates.GetBiosPasswordSetStatusFromComponentType(ComponentType.Bios);
                if (CapsuleFirmwareUpdate.IsBypassAdminPassword(out BypassPassword bypassAdminType) == true ||
                    biosPasswordSetStatus.Equals(BiosPasswordStatus.NO_PASSWORD))
                {
                    biosPassword = null;
                    _Logger.Info("Excluding /p from installation parameters");
                }

                _Logger.Info($"BIOSPassword Status: {biosPasswordSetStatus}, BypassAdminPassword: {bypassAdminType}");
                
			}

			if (!string.IsNullOrEmpty(biosPassword))
			{
				_Logger.Info(string.Format("ExecuteBiosFirmwareDup (attempt = {0}), arguments: {1} /p=********", attempt, arguments));
				arguments += " /p=\"" + biosPassword + "\"";
				executionArguments += " /p";
			}
			else
			{
				_Logger.Info(string.Format("ExecuteBiosFirmwareDup (attempt = {0}), arguments: {1}", attempt, arguments));
			}

			var execOp = ExecutionFactory.CreateExecution(string.IsNullOrWhiteSpace(SecureFilePath) ? package.File : SecureFilePath, arguments, true, true, null, false, isBiosComponent);


			biosPassword = null;
			arguments = null; // Mask password from process info - Update operation module

			execOp.Start();
			exitcode = execOp.ExitCode;
			if (ServiceCfg.DemoMode.IsEnabled)
			{
				_Logger.Debug(string.Format("Demo Mode: Forcing exit code to 'RequiresReboot' for package of type '{0}'", package.Category));
				exitcode = 2;
			}
			LogExecutionStatus(ApplicationName, package, exitcode);
			return GetUpdateComponentApplyResult(package, exitcode);
		}
	}
	#endregion
}
