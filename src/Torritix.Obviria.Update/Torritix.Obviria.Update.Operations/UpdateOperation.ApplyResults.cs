using Torritix.Obviria.ServiceShell.Configuration;
using System;
using System.IO;
using System.Diagnostics;
using Torritix.Obviria.Logger;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security.Cryptography;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Update.Operations.Domain;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// UpdateOperation class is abstract base class for operations proposing to update components like 
    /// BIOS, driver, application, etc. 
    /// </summary>
    internal abstract partial class UpdateOperation : Operation
    {
        #region Static Methods and Fields
        private const string TELEMETRY_INFORMATION_UNAVAILABLE = "N/A";
        /// <summary>
        /// Represents the exit code for successful event
        /// </summary>
        private const string TELEMETRY_EVENT_INSTALLSUCCESSCODE = "0";
        /// <summary>
        /// Total Package Update
        /// </summary>
        private Int32 _TotalPackage;
        private const string THUNDERBOLT_COMPONENT_ID = "103992";
        private const string THUNDERBOLT_NAME = "Thunderbolt";
        private const string THUNDERBOLT_DRIVER = "Driver";

        #endregion

        #region Protected Properties

        /// <summary>
        /// StagesToPerform property is abstract property to derived classes represent the Weightage of Stages.
        /// </summary>
        protected abstract StageWeight[] StagesToPerform { get; }

        /// <summary>
        /// This field represents the Tracking of cycles taking place in currentFC 
        /// </summary>
        public Int32 cyclesTakenInCurrentInstallAttempt = 0;
        /// <summary>
        /// This fields represents the number of install attempts taking place for currentFC
        /// </summary>
        public Int32 currentInstallAttemptNumber = 0;

        /// <summary>
        /// Get or set the current index of the StagesToPerform
        /// </summary>
        private Int32 _CurrentStageIndex = 0;
        /// <summary>
        /// Represents the completed stages weight
        /// </summary>
        private Int32 _CompletedStageWeights = 0;

        #endregion Protected Properties

        #region Private Properties
        // reboot triggered if triggered time less than REBOOT_INTEVAL
        private const Int32 IMMEDIATE_REBOOT_INTERVAL = 30;
        // plugin initialization time out in milliseconds
        private const Int32 PLUGIN_INITIALIZATION_TIMEOUT = 60000;


        private const String EXE_EXTENSION = ".exe";
        // execution time out in milliseconds
        private const Int32 EXECUTION_TIMEOUT = 120000;
        private const Int32 SELF_UPDATE_NOTIFICATION_DELAY = 300;
        private const String TORRITIX_COM = "torritix.com";

        // bytes for one MB
        private const Double _1MB = 1048576;
        // bytes for one KB
        private const Double _1KB = 1024;

        /// <summary>Gets or sets the secure file path.</summary>
        /// <value>The secure file path.</value>
        internal static String SecureFilePath { get; set; }

        #endregion Private Properties

        private Boolean IsDupArgumentError(TorritixUpdatePackageInfo package, Int32 exitCode)
        {
            if (package.Is3XDup())
            {
                if (exitCode == 10 || exitCode == 11)
                {
                    return true;
                }
            }

            var logText = ReadLogFile(package);

            if (String.IsNullOrEmpty(logText))
            {
                return false;
            }

            _Logger.ActivityDiagnostic(ApplicationName, logText,
                new LogPropertyDictionary
                {
                    { "Type", LogActivityType.Install },
                    { "Process", DUP_TYPE },
                    { "ReleaseID", package.ReleaseId },
                    { "Name", package.Name },
                    { "VendorVersion", package.VendorVersion },
                    { "Criticality", package.Criticality },
                    { "Date", package.ReleaseDate },
                    { "UpdateType", package.ComponentType },
                    { "Category", package.Category.Name },
                    { "Reboot", RebootRequiredEnum.No },
                    { "ExitCode", exitCode },
                    { "Status", InstallStatusEnum.Failed }
                });

            //if you find any of the following in the log file it means
            //the DUP terminated with DUP parameter errors so try another switch combination
            if (Regex.Match(logText, "error converting following parameter", RegexOptions.IgnoreCase | RegexOptions.Compiled).Success)
                return true;
            if (Regex.Match(logText, "invalid option", RegexOptions.IgnoreCase | RegexOptions.Compiled).Success)
                return true;
            if (Regex.Match(logText, "invalid param", RegexOptions.IgnoreCase | RegexOptions.Compiled).Success)
                return true;


            return false;
        }



        private ExtensibleApplyResultCode GetApplyResultCode(TorritixUpdatePackageInfo package, Int32 exitCode)
        {
            switch (exitCode)
            {
                case 0:
                    // install successful, thunderbolt needs reboot
                    if (package.ComponentType == ComponentType.Driver && (package.ComponentIdMatchingInventory == THUNDERBOLT_COMPONENT_ID || (package.Name.Contains(THUNDERBOLT_NAME) && package.Name.Contains(THUNDERBOLT_DRIVER))))
                    {
                        return ExtensibleApplyResultCode.SuccessReboot;
                    }
                    else
                    {
                        return ExtensibleApplyResultCode.Success;
                    }
                case 2:
                    // the system needs to be restarted to complete the installation.
                    return ExtensibleApplyResultCode.SuccessReboot;
                case 6:
                    // Install is rebooting:
                    return ExtensibleApplyResultCode.RebootPending;
                case 7:
                    if (package.ComponentType == ComponentType.Bios)
                    {
                        return ExtensibleApplyResultCode.BiosPasswordIncorrect;
                    }
                    else
                    {
                        return ExtensibleApplyResultCode.Failed;
                    }
                default:
                    // if exitCode = 9 and its 3X, system reboot needed
                    if (package.Is3XDup() && exitCode == 9)
                    {
                        return ExtensibleApplyResultCode.SuccessReboot;
                    }
                    break;
            }
            // installation failed
            return ExtensibleApplyResultCode.Failed;
        }

        private ExtensibleUpdateComponentApplyResult GetUpdateComponentApplyResult(TorritixUpdatePackageInfo package, Int32 exitCode)
        {
            return new ExtensibleUpdateComponentApplyResult(GetApplyResultCode(package, exitCode), package);
        }

        private void LogExecutionStatus(String applicationName, TorritixUpdatePackageInfo package, Int32 exitCode)
        {
            InstallStatusEnum status;
            RebootRequiredEnum rebootRequired;
            ExtensibleApplyResultCode code = this.GetApplyResultCode(package, exitCode);
            switch (code)
            {
                case ExtensibleApplyResultCode.Success:
                    _Logger.Info("Install successful: '" + package.Name + "' [" + package.ReleaseId + "]");
                    rebootRequired = RebootRequiredEnum.No;
                    status = InstallStatusEnum.Success;
                    break;
                case ExtensibleApplyResultCode.SuccessReboot:
                    _Logger.Info("Install requires reboot: '" + package.Name + "' [" + package.ReleaseId + "]");
                    rebootRequired = RebootRequiredEnum.Yes;
                    status = InstallStatusEnum.Success;
                    break;
                case ExtensibleApplyResultCode.RebootPending:
                    _Logger.Info("Install is rebooting: '" + package.Name + "' [" + package.ReleaseId + "]");
                    rebootRequired = RebootRequiredEnum.Yes;
                    status = InstallStatusEnum.Success;
                    break;
                case ExtensibleApplyResultCode.BiosPasswordIncorrect:
                    _Logger.Warn(String.Format("BIOS Install failed '{0}' [{1}] (exit code = {2})", package.Name, package.ReleaseId, exitCode));
                    rebootRequired = RebootRequiredEnum.No;
                    status = InstallStatusEnum.Failed;
                    break;
                default:
                    _Logger.Warn(String.Format("Install failed: '{0}' [{1}] (exit code = {2})", package.Name, package.ReleaseId, exitCode));
                    rebootRequired = RebootRequiredEnum.No;
                    status = InstallStatusEnum.Failed;
                    break;
            }

            var logDict = new LogPropertyDictionary
            {
                { "Type",  LogActivityType.Install},
                { "Process",  DUP_TYPE},
                { "ReleaseID", package.ReleaseId },
                { "Name", package.Name },
                { "VendorVersion", package.VendorVersion },
                { "Criticality", package.Criticality },
                { "Date", package.ReleaseDate },
                { "UpdateType", package.ComponentType },
                { "Category", package.Category.Name },
                { "Reboot", rebootRequired},
                { "ExitCode", exitCode},
                { "Status", status }
            };

            _Logger.ActivityNormal(applicationName, String.Format("Install Update: {0} ({1})", package.ReleaseId, package.ComponentType), logDict);

        }

        private String ReadLogFile(TorritixUpdatePackageInfo package)
        {
            var result = String.Empty;
            var path = package.DefaultLogPath();

            if (!String.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                // Allow for several retry attempts in case log writer has file locked momentarily
                for (var attempt = 1; attempt <= 5; attempt++)
                {
                    _Logger.Info(String.Format(System.Globalization.CultureInfo.CurrentCulture, "Reading log file attempt:{0} [{1}]", attempt, path));
                    try
                    {
                        if (attempt > 1)
                        {
                            Thread.Sleep(new Random().Next(500, 1000));  // Wait half second up to a second.
                        }

                        result = File.ReadAllText(path);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Error reading log file [" + path + "]");
                        _Logger.Debug(ex.StackTrace ?? "");
                        continue;
                    }
                    break;  // End retry loop.
                }
            }
            else
            {
                _Logger.Error("Invalid log file path [" + path + "]");
            }
            return result;
        }
    }
}
