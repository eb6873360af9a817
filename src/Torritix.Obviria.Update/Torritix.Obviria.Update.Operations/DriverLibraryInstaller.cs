/*
 * Installs the driver packages found under a package folder, first by running an embedded DPInst
 * executable several times and then, on Windows 10 or later, by running pnputil. Validate must
 * succeed before InstallAll is called. It loads the single Manifest.xml under the package path and
 * picks the drivers that match this machine's model, filling Drivers and the root folder used for
 * reinstall. InstallAll either walks Drivers in SortOrder or builds one entry for the whole system
 * driver folder, and hands each entry to InstallDrivers. InstallDrivers calls
 * PerformDriverInstallation repeatedly and splits each DPInst exit code into bytes that count
 * failed, copied and installed packages and flag failure or restart. The outcome is logged, passed
 * to the progress callback and, outside reinstall, added to InstallResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.XmlModels.ADR;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.FrameworkCore;
using System.Threading;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Verification;
using Torritix.Obviria.ServiceShell.Configuration;
using System.Reflection;

namespace Torritix.Obviria.Update.Operations
{
    internal sealed class DriverLibraryInstaller
    {

        /// <summary>
        /// Snapshot handed to the progress callback after one driver entry finishes. Index is the
        /// zero-based position in the sorted Drivers, or Drivers.Count for a reinstall. DPInstLog
        /// holds every DPInst iteration log, followed by the pnputil output when there is any.
        /// </summary>
        public sealed class InstallProgress
        {
            public InstallProgress(ReleaseDriverInfo driver, int index, int total, DriverInstallResult installResult, string log)
            {
                Driver = driver;
                Index = index;
                Total = total;
                InstallResult = installResult;
                DPInstLog = log;
            }

            public ReleaseDriverInfo Driver { get; private set; }
            public int Index { get; private set; }
            public int Total { get; private set; }
            public DriverInstallResult InstallResult { get; private set; }
            public string DPInstLog { get; private set; }
        }

        private readonly string _PackagePath;
        private readonly WmiQuery _Wmiquery;
        /// <summary>
        /// Assigned only by Validate. TimeStamp reads it, and InstallAll logs TimeStamp, so
        /// InstallAll must not run before Validate has loaded a manifest.
        /// </summary>
        private DriverLibraryManifest _DriverLibraryManifest;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DriverLibraryInstaller));
        /// <summary>
        /// Filled by RetrieveOSMajorVersion and left at 0 when the version cannot be parsed; the
        /// pnputil step runs only when this is 10 or more.
        /// </summary>
        private int _osMajorVersion;
        /// <summary>
        /// Static, so one successful lookup is shared by all instances; while it stays null or
        /// empty, every read of PnpUtilPath looks again.
        /// </summary>
        private static string _pnpUtilPath = null;

        private const string DRIVER_PACKAGE_MANIFEST_FILE_NAME = "Manifest.xml";
        private const string PNP_UTIL_EXE = "pnputil.exe";

        /// <summary>
        /// Returns pnputil.exe in the system directory when that file exists, otherwise whatever is
        /// cached, which is null until a lookup succeeds.
        /// </summary>
        private string PnpUtilPath
        {
            get
            {
                if (string.IsNullOrEmpty(_pnpUtilPath))
                {
                    string command_path = Path.Combine(Environment.SystemDirectory, PNP_UTIL_EXE);

                    if (File.Exists(command_path))
                    {
                        _pnpUtilPath = command_path;
                    }
                }

                return _pnpUtilPath;
            }
        }

        public List<ReleaseDriverInfo> Drivers { get; private set; }
        public List<DriverInstallResult> InstallResults { get; }
        public DateTime TimeStamp { get { return this._DriverLibraryManifest.Timestamp; } }
        /// <summary>
        /// True as soon as any collected result asks for a reboot; reinstall runs are never added
        /// to InstallResults, so they cannot set this.
        /// </summary>
        public bool IsRebootRequired { get { if (InstallResults != null) { foreach (var installresult in InstallResults) { if (installresult.IsRebootRequired) { return true; } } } return false; } }

        private readonly string _winDir = String.Empty;
        /// <summary>
        /// DPInst writes its log to this fixed path in the Windows folder; the backup path holds
        /// the earlier log while the install runs, and each iteration's log is appended to it.
        /// </summary>
        private readonly string _dpinstLogPath = String.Empty;
        private readonly string _dpinstLogBackupPath = String.Empty;
        /// <summary>
        /// Output of GetDriverReleases in Validate; it is the folder the reinstall path runs DPInst
        /// against.
        /// </summary>
        private string _currentSysRootDriverPath = String.Empty;

        public DriverLibraryInstaller(string packagePath, WmiQuery wmiQuery)
        {
            this._PackagePath = packagePath;
            this._Wmiquery = wmiQuery;
            this.InstallResults = new List<DriverInstallResult>();
            _winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            _dpinstLogPath = Path.Combine(_winDir, "DPINST.LOG");
            _dpinstLogBackupPath = Path.Combine(_winDir, "DPINST.Backup.LOG");
        }

        /// <summary>
        /// Returns false with a message when the manifest cannot be read or no driver fits this
        /// model. Any exception, for example from Single() when WMI does not return exactly one
        /// ComputerSystem, is logged and returns false with an empty errorMessage.
        /// </summary>
        public bool Validate(out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (!ReadDriverLibraryManifest(_PackagePath, out _DriverLibraryManifest))
                {
                    errorMessage = "Cannot read driver library manifest file.";
                    return false;
                }

                string systemModel = ComputerSystem.GetInstances().Cast<ComputerSystem>().Single().Model;
                this.Drivers = DriverLibraryManifestExtension.GetDriverReleases(_DriverLibraryManifest, _PackagePath, this._Wmiquery, systemModel, out _currentSysRootDriverPath);
                if ((this.Drivers == null) || (this.Drivers.Count <= 0))
                {
                    errorMessage = "The driver package is not for this system.";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex);
                return false;
            }
        }

        /// <summary>
        /// Without reinstall, each driver is installed in SortOrder and its result is stored. With
        /// reinstall, one DPInst pass covers the whole system driver folder, the OS version is not
        /// read, pnputil is not run and nothing is added to InstallResults.
        /// </summary>
        public void InstallAll(Action<InstallProgress> progress, bool reinstall = false)
        {
            if (!reinstall)
            {
                //For each driver in the package, progress to get the install state. While installing, track any failures or exit codes.
                RetrieveOSMajorVersion();
                // The sorted list replaces Drivers, so the IndexOf used for progress reports
                // positions in this order; OrderBy is stable, so entries with equal SortOrder keep
                // their manifest order.
                this.Drivers = this.Drivers.OrderBy(p => p.SortOrder).ToList();
                foreach (ReleaseDriverInfo driverInfo in this.Drivers)
                {
                    InstallDrivers(progress, driverInfo);
                }
            }
            else
            {
                // This entry is not in Drivers, which is why the reinstall progress report uses
                // Drivers.Count as its index.
                ReleaseDriverInfo allDriversToReInstall = new ReleaseDriverInfo() { DeviceDescription = "All Drivers for system", DriverFilePath = this._currentSysRootDriverPath };
                InstallDrivers(progress, allDriversToReInstall, reinstall);
            }

            _Logger.Debug("ADR Result:");
            _Logger.Debug(string.Format("library create date [{0}]", this.TimeStamp));
            // InstallResults is never cleared, so a second InstallAll call logs the earlier
            // results as well.
            foreach (DriverInstallResult result in this.InstallResults)
            {
                _Logger.Debug(string.Format(" IsCompleted [{0}] IsInstalled [{1}] IsRebootRequired [{2}] [{3}] ", result.IsCompleted, result.IsInstalled, result.IsRebootRequired, result.DeviceName));
            }
            _Logger.Debug("End of ADR Result.");
        }

        private void RetrieveOSMajorVersion()
        {
            try
            {
                var operatingSystemVersion = OperatingSystemInfo.GetOSVersion();
                _Logger.Info("OS Version is: " + operatingSystemVersion);
                Version parsedOSVersion = VersionEx.Parse(operatingSystemVersion);
                _osMajorVersion = parsedOSVersion.Major;
                _Logger.Info(string.Format("OS Major Version is: {0}", _osMajorVersion));
            }
            catch (Exception exception)
            {
                _Logger.Error("Failed to retrieve operating system version. Reason: " + exception.Message, exception);
                _osMajorVersion = 0;
            }
        }

        /// <summary>
        /// Handles one driver entry from start to finish: it sets the DPInst log aside, runs the
        /// DPInst loop (plus the optional pre-install pass and pnputil), derives a result, reports
        /// it and restores the log. Any exception is logged at Info and swallowed, so that entry
        /// gets no result or progress report and InstallAll moves on to the next one.
        /// </summary>
        private void InstallDrivers(Action<InstallProgress> progress, ReleaseDriverInfo driverInfo, bool reInstall = false)
        {
            try
            {
                //Local Variable Declaration
                Boolean systemRestart = false;
                int idx = 1;
                int copiedDrvrPkgs = 0;
                int failedDvrPkgs = 0;
                int installedDrvrPkgs = 0;
                int iterativeDriverInstallFails = 0;
                // Starts at -1 so the loop's exit test can match on the first run: a DPInst run
                // that cannot start also yields -1 and zero installed, which ends the loop after
                // one iteration.
                int generatedExitCode = -1;
                string pnpUtilLog = null;
                StringBuilder innerLogInfo = new StringBuilder();

                bool exitLoop = false;
                int sameExitCodes = 2;
                DriverInstallResult installResult = new DriverInstallResult();
                int maxCount = Directory.GetFiles(driverInfo.DriverFilePath, "*.inf", SearchOption.AllDirectories).Length;
                // Upper bound on DPInst runs is the number of .inf files under the folder plus
                // two; for example, three .inf files allow up to five runs. GetFiles throws when
                // the folder is missing, which lands in the catch below.
                int maxItrCount = maxCount + sameExitCodes;

                string outerLogInfo = string.Empty;

                //Prep for drv lib run
                if (File.Exists(_dpinstLogPath))
                {
                    // An old backup is deleted first because File.Move throws when the target
                    // exists; moving the current log aside lets every DPInst run start with a
                    // fresh DPINST.LOG.
                    if (File.Exists(_dpinstLogBackupPath))
                    {
                        File.Delete(_dpinstLogBackupPath);
                        Sleep(1024, 2048, "Delete old DPINST.Backup.LOG file");
                    }
                    File.Move(_dpinstLogPath, _dpinstLogBackupPath);
                }

                if (!reInstall)
                {
                    //Iterate until the same exit code is returned twice in a row
                    while (exitLoop == false && idx <= maxItrCount)
                    {
                        // Each call advances idx by one and sets exitLoop once DPInst repeats its
                        // previous exit code without installing anything.
                        PerformDriverInstallation(driverInfo, reInstall, out failedDvrPkgs, out copiedDrvrPkgs, ref installedDrvrPkgs, ref iterativeDriverInstallFails, ref generatedExitCode, ref systemRestart, ref innerLogInfo, ref idx, ref exitLoop);
                    }

                    if (driverInfo.InstallAll)
                    {
                        _Logger.Debug("Pre-installing drivers for " + driverInfo.ReleaseID);
                        // An extra DPInst run using the install-all configuration; idx keeps
                        // counting, so its log section gets the next iteration number.
                        PerformDriverInstallation(driverInfo, reInstall, out failedDvrPkgs, out copiedDrvrPkgs, ref installedDrvrPkgs, ref iterativeDriverInstallFails, ref generatedExitCode, ref systemRestart, ref innerLogInfo, ref idx, ref exitLoop, preInstallAllDrivers: true);
                    }

                    //Install drivers using pnputil only for Windows 10 OS or later
                    if (_osMajorVersion >= 10)
                    {
                        _Logger.Info("Installing drivers for " + driverInfo.ReleaseID + " using pnputil.exe");

                        // idx is left unchanged here because isARMSystem is left at false.
                        InstallDriverWithPnputil(driverInfo, out pnpUtilLog, ref idx);
                    }
                }
                else
                {
                    // idx starts at 1 and each call adds one, so the reinstall path runs DPInst
                    // exactly twice and ignores exitLoop.
                    do
                    {
                        PerformDriverInstallation(driverInfo, reInstall, out failedDvrPkgs, out copiedDrvrPkgs, ref installedDrvrPkgs, ref iterativeDriverInstallFails, ref generatedExitCode, ref systemRestart, ref innerLogInfo, ref idx, ref exitLoop);
                    }
                    while (idx <= sameExitCodes);
                }

                //Generate result codes
                bool isDriverReBootRequired = (installedDrvrPkgs > 0);
                // Checked in priority order: restart, then failure, then InstallAll, then plain
                // success. The failure count reflects only the last DPInst run because
                // PerformDriverInstallation resets it each call. The reboot flag in the result
                // comes from the installed count summed over all runs. The value returned by
                // GenerateExitCodeAsInt is discarded, and only the restart and InstallAll branches
                // pass true as the last constructor argument.
                if (systemRestart)
                {
                    GenerateExitCodeAsInt(FailedOrRestart.SystemRestartRequired1, failedDvrPkgs, copiedDrvrPkgs, installedDrvrPkgs);
                    installResult = new DriverInstallResult(driverInfo.DeviceDescription, true, isDriverReBootRequired, true);
                }
                else if (iterativeDriverInstallFails > 0)
                {
                    GenerateExitCodeAsInt(FailedOrRestart.DriverPkgFailedToInstall, failedDvrPkgs, copiedDrvrPkgs, installedDrvrPkgs);
                    installResult = new DriverInstallResult(driverInfo.DeviceDescription, true, isDriverReBootRequired, false);
                }
                else if (driverInfo.InstallAll)
                {
                    GenerateExitCodeAsInt(FailedOrRestart.DriverPkgSucceeded, failedDvrPkgs, copiedDrvrPkgs, installedDrvrPkgs);
                    installResult = new DriverInstallResult(driverInfo.DeviceDescription, true, isDriverReBootRequired, true);
                }
                else
                {
                    GenerateExitCodeAsInt(FailedOrRestart.DriverPkgSucceeded, failedDvrPkgs, copiedDrvrPkgs, installedDrvrPkgs);
                    installResult = new DriverInstallResult(driverInfo.DeviceDescription, true, isDriverReBootRequired, false);
                }
                _Logger.Debug("Driver Installation Result...");
                // Failed and copied counts come from the last DPInst run only, while installed is
                // the total over all runs.
                _Logger.Debug("Failed packages " + failedDvrPkgs.ToString());
                _Logger.Debug("Copied packages " + copiedDrvrPkgs.ToString());
                _Logger.Debug("Installed packages " + installedDrvrPkgs.ToString());
                _Logger.Debug("Driver Installation Log:");
                _Logger.Debug(innerLogInfo.ToString() ?? "");
                if (!string.IsNullOrEmpty(pnpUtilLog))
                {
                    // The pnputil output is appended to the same builder, after every DPInst
                    // iteration log.
                    outerLogInfo = innerLogInfo.Append(pnpUtilLog).ToString();
                }
                else
                {
                    outerLogInfo = innerLogInfo.ToString();
                }

                if (!reInstall)
                {
                    if (progress != null)
                    {
                        progress(new InstallProgress(driverInfo, this.Drivers.IndexOf(driverInfo), this.Drivers.Count, installResult, outerLogInfo));
                    }
                }
                else if (progress != null)
                {
                    progress(new InstallProgress(driverInfo, this.Drivers.Count, this.Drivers.Count, installResult, outerLogInfo));
                }

                // Only normal installs are recorded, so a reinstall cannot change
                // IsRebootRequired.
                if (!reInstall)
                {
                    this.InstallResults.Add(installResult);
                }
                if (File.Exists(_dpinstLogBackupPath))
                {
                    // The backup now holds the log from before this run plus every iteration's log
                    // appended by InstallSingleDriver, and it is moved back to DPINST.LOG.
                    File.Move(_dpinstLogBackupPath, _dpinstLogPath);
                }
            }
            catch (Exception ex)
            {
                _Logger.Info(String.Format("### Exception of type {0} was thrown ###\r\n{1}", ex.GetType().FullName, ex));
            }
        }

        /// <summary>
        /// Runs pnputil with /add-driver *.inf /subdirs /install in the driver folder, hidden, and
        /// blocks on the result. Output is returned only when the run reports Completed; the exit
        /// code is only logged and never affects the result. If pnputil is not found, it logs and
        /// returns with a null log.
        /// </summary>
        private void InstallDriverWithPnputil(ReleaseDriverInfo driverInfo, out string pnpUtilLog, ref int incrementCounter, bool isARMSystem = false)
        {
            pnpUtilLog = null;

            try
            {
                _Logger.Info("PnP : Installing driver " + driverInfo.DeviceDescription + " at " + driverInfo.DriverFilePath);

                string commandPath = string.Empty;
                try
                {
                    commandPath = PnpUtilPath;
                }
                catch (Exception)
                {
                    _Logger.Error("Unable to find pnputil.exe.");
                }

                if (string.IsNullOrEmpty(commandPath))
                {
                    _Logger.Info("Failed to retrieve pnputil.exe for install, skipping driver install for " + driverInfo.DeviceDescription + "...");
                    return;

                }
                string commandArguments = "/add-driver *.inf /subdirs /install";

                _Logger.Info("Running pnputil at [" + commandPath + "], with arguments [" + commandArguments + "] and working directory as [" + driverInfo.DriverFilePath + "]");

                IExecutionOperation executionOperation = ExecutionFactory.CreateExecution(
                    commandPath,
                    commandArguments,
                    hideWindow: true,
                    captureOutput: true,
                    workingDirectory: driverInfo.DriverFilePath);

                var executionStatus = executionOperation.StartAsync().Result;
                if (executionStatus == ExecutionStatus.Completed)
                {
                    _Logger.Info(string.Format("{0} execution exit code: {1}", PNP_UTIL_EXE, executionOperation.ExitCode));
                    _Logger.Info("pnputil.exe execution output: ");
                    pnpUtilLog = executionOperation.StandardExecutionOutput;
                    _Logger.Info(pnpUtilLog);
                    _Logger.Info("pnputil.exe execution error output: ");
                    _Logger.Info(executionOperation.ErrorExecutionOutput);
                }

                if (isARMSystem == true)
                {
                    // Only a true isARMSystem moves the caller's counter; the one call in this
                    // class leaves it false.
                    incrementCounter += 1;
                }
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// One DPInst run: copies the executable and its config into the driver folder and runs it
        /// with /q, waiting for it to finish. installExitCode stays -1 if preparation or launch
        /// throws or the run does not reach Completed.
        /// </summary>
        private void InstallSingleDriver(ReleaseDriverInfo driverInfo, ref StringBuilder logData, int attempt, out int installExitCode, bool preInstallAllDrvrs = false)
        {
            installExitCode = -1;
            try
            {
                string commandPath = PrepareDpInst(driverInfo.DriverFilePath, preInstallAllDrvrs);
                _Logger.Debug("Running Dpinst [" + commandPath + "]...");

                IExecutionOperation executionOperation = ExecutionFactory.CreateExecution(
                    commandPath,
                    "/q",
                    hideWindow: false,
                    captureOutput: true,
                    workingDirectory: null);

                var executionStatus = executionOperation.StartAsync().Result;
                if (executionStatus == ExecutionStatus.Completed)
                {
                    installExitCode = executionOperation.ExitCode;
                    try
                    {
                        // This run's log is added to logData between iteration and exit-code
                        // markers and appended to the backup file, then DPINST.LOG is deleted. The
                        // loop waits, in 1 to 2 second steps, until the file is gone so the next
                        // run cannot read stale content.
                        if (File.Exists(_dpinstLogPath))
                        {
                            using (var dpinstLogReader = new StreamReader(_dpinstLogPath))
                            {
                                var dpinstLog = dpinstLogReader.ReadToEnd();
                                logData.AppendLine(string.Format("############### Iteration: {0} ###############", attempt.ToString()));
                                logData.AppendLine();
                                logData.AppendLine(dpinstLog);
                                logData.AppendLine();
                                logData.AppendLine(string.Format("############### ExitCode: {0} ###############", executionOperation.ExitCode.ToString()));
                                logData.ToString();
                            }
                            using (Stream input = File.OpenRead(_dpinstLogPath))
                            {
                                using (Stream output = new FileStream(_dpinstLogBackupPath, FileMode.Append, FileAccess.Write, FileShare.None))
                                {
                                    input.CopyTo(output);
                                }
                            }
                            File.Delete(_dpinstLogPath);
                            while (File.Exists(_dpinstLogPath))
                            {
                                Sleep(1024, 2048, "Purge DPINST.LOG file");
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        _Logger.Error(exception.ToString(), exception);
                    }
                    _Logger.Debug(string.Format(" Driver Install Results for iteration {0}: Exit Code: {1}", attempt.ToString(), executionOperation.ExitCode));
                }
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Chooses the demo build when demo mode is on, otherwise the x64 or x86 build by OS
        /// bitness, each with its own expected SHA-256. It writes dpinst.exe into dst, checks the
        /// digest and places the matching DPInst.xml next to it. Returns the executable path, or
        /// null on any failure.
        /// </summary>
        private string PrepareDpInst(string dst, bool preInstallDrivers)
        {
            try
            {
                string dpinstResourceName;
                string dpinstHashValue;
                if (ServiceCfg.DemoMode.IsEnabled)
                {
                    dpinstResourceName = this.GetType().Namespace + ".DPInst.Demo.dpinst.exe";
                    dpinstHashValue = "6710DB0CFB37C74AFA770CEA611D2E709DA04CBEB89803940E5F509E222583EB";
                }
                else if (Environment.Is64BitOperatingSystem)
                {
                    dpinstResourceName = this.GetType().Namespace + ".DPInst.x64.dpinst.exe";
                    dpinstHashValue = "34E6E19FC6B56B333735E021C8AE0052DCB1184BB0250320FAF8C4F4FCC0622F";
                }
                else
                {
                    dpinstResourceName = this.GetType().Namespace + ".DPInst.x86.dpinst.exe";
                    dpinstHashValue = "D7B08A788308ADE0D2CAA3E7FA6EA84C54D76FA8383887D3B7530CD59709679B";
                }

                var dpinstDST = Path.Combine(dst, "dpinst.exe");

                if (!WriteEmbeddedResourceToFileSystem(dpinstResourceName, dpinstDST))
                {
                    _Logger.Error("Unable to copy DPInst.exe into working directory");
                    return null;
                }
                // The hash is checked after writing; on a mismatch the method returns null and the
                // written file stays in dst.
                if (!VerificationProvider.VerifyHash(dpinstDST, dpinstHashValue, HashType.SHA256))
                {
                    _Logger.Error("Unable to verify the DPinst.exe.");
                    return null;
                }

                var dpinstXmlDST = "DPInst.xml";
                string dpinstXmlResourceName = string.Empty;
                // The pre-install pass selects a separate embedded configuration; both are written
                // under the same DPInst.xml file name.
                if (preInstallDrivers)
                {
                    dpinstXmlResourceName = this.GetType().Namespace + ".DPInst.InstallAllConfig.DPInst.xml";
                }
                else
                {
                    dpinstXmlResourceName = this.GetType().Namespace + ".DPInst.DPInst.xml";
                }

                var dpinstxmlToWrite = Path.Combine(dst, dpinstXmlDST);
                if (!WriteEmbeddedResourceToFileSystem(dpinstXmlResourceName, dpinstxmlToWrite))
                {
                    _Logger.Error("Unable to copy the DPinst.xml into working directory");
                    return null;
                }

                return dpinstDST;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
                return null;
            }
        }

        /// <summary>
        /// Searches the package recursively and succeeds only when exactly one Manifest.xml exists;
        /// zero or several matches return false, and a load exception is logged and returns false.
        /// </summary>
        private static bool ReadDriverLibraryManifest(string packagePath, out DriverLibraryManifest driverLibraryManifest)
        {
            driverLibraryManifest = null;
            try
            {
                string[] filenames = Directory.GetFiles(packagePath, DRIVER_PACKAGE_MANIFEST_FILE_NAME, SearchOption.AllDirectories);
                if (filenames.Length == 1)
                {
                    driverLibraryManifest = XmlSerialized.LoadFromFile<DriverLibraryManifest>(filenames[0]);
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
                return false;
            }
        }

        /// <summary>
        /// Reads the resource in 10 KB chunks into memory, then writes the whole file, replacing
        /// any existing file. An unknown resource name makes GetManifestResourceStream return null,
        /// so BinaryReader throws and the method returns false.
        /// </summary>
        private static bool WriteEmbeddedResourceToFileSystem(string resourceName, string destPath)
        {
            try
            {
                System.Reflection.Assembly assembly = Assembly.GetExecutingAssembly();

                int bufferSize = 10240;
                var buffer = new byte[bufferSize];

                using (BinaryReader reader = new BinaryReader(assembly.GetManifestResourceStream(resourceName)))
                {
                    using (var output = new MemoryStream())
                    {
                        int read = 0;
                        while ((read = reader.Read(buffer, 0, bufferSize)) > 0)
                        {
                            output.Write(buffer, 0, read);
                        }
                        File.WriteAllBytes(destPath, output.ToArray());
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
                return false;
            }
        }

        //Convert integer value to byte array
        private byte[] IntToByteArray(int exitCode)
        {
            // Splits the code low byte first: byte i is bits 8i to 8i+7. With four bytes,
            // 0x01020304 gives 04, 03, 02, 01.
            byte[] returnBytes = new byte[DPInstReturnCodes.DataSize];
            for (int i = 0; i < DPInstReturnCodes.DataSize; i++)
            {
                returnBytes[i] = Convert.ToByte(((exitCode >> 8 * i) & 0xFF));
            }

            return returnBytes;
        }

        //Create exit code as integer value
        private Int32 GenerateExitCodeAsInt(FailedOrRestart state, int failedPkgs, int copiedPkgs, int installedPkgs)
        {
            // Counts are cast to a byte, so 300 installed packages become 44.
            // SystemRestartRequired2 and any other state leave the flag byte 0. BitConverter uses
            // the machine byte order, which matches IntToByteArray on little-endian hardware.
            byte[] exitCodebytes = new byte[DPInstReturnCodes.DataSize];
            //Set exit status for each of the byte
            exitCodebytes[DPInstReturnCodes.DriverPkgInstalled] = (byte)installedPkgs;
            exitCodebytes[DPInstReturnCodes.DriverPkgsCopied] = (byte)copiedPkgs;
            exitCodebytes[DPInstReturnCodes.DriverPkgFailed] = (byte)failedPkgs;

            switch (state)
            {
                case FailedOrRestart.SystemRestartRequired1:
                    {
                        exitCodebytes[DPInstReturnCodes.DriverPkgFailedInstallOrRestart] = (byte)FailedOrRestart.SystemRestartRequired1;
                    }
                    break;
                case FailedOrRestart.DriverPkgFailedToInstall:
                    {
                        exitCodebytes[DPInstReturnCodes.DriverPkgFailedInstallOrRestart] = (byte)FailedOrRestart.DriverPkgFailedToInstall;
                    }
                    break;
                case FailedOrRestart.DriverPkgSucceeded:
                    {
                        exitCodebytes[DPInstReturnCodes.DriverPkgFailedInstallOrRestart] = (byte)FailedOrRestart.DriverPkgSucceeded;
                    }
                    break;
            }
            return System.BitConverter.ToInt32(exitCodebytes, 0);
        }

        /// <summary>
        /// Blocks the thread for a random time from min up to but not including max milliseconds;
        /// msgDebug is not written anywhere.
        /// </summary>
        private void Sleep(int min, int max, string msgDebug)
        {
            Random rnd = new Random();
            int milliseconds = rnd.Next(min, max);
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// Runs DPInst once and folds its exit code into the caller's counters. Failure and copied
        /// counts and the failure flag are reset on every call, installed packages accumulate, and
        /// the restart flag is only ever set, never cleared.
        /// </summary>
        private void PerformDriverInstallation(ReleaseDriverInfo releaseDriverInfo, bool reInstallDrivers, out int failedDvrPkgs,
            out int copiedDrvrPkgs, ref int installedDrvrPkgs, ref int iterativeDriverInstallFails, ref int previousExitCode,
            ref bool isDrvrRebootRequired, ref StringBuilder previousLogInfo, ref int incrementedItrCount, ref bool isExitLoop, bool preInstallAllDrivers = false)
        {
            //Local Variable Initialization
            iterativeDriverInstallFails = 0;
            failedDvrPkgs = 0;
            copiedDrvrPkgs = 0;
            //Process install
            _Logger.Debug("Installing driver " + releaseDriverInfo.DeviceDescription + " at " + releaseDriverInfo.DriverFilePath);
            int exitCode;
            InstallSingleDriver(releaseDriverInfo, ref previousLogInfo, incrementedItrCount, out exitCode, preInstallAllDrivers);
            _Logger.Debug(string.Format("Install complete for iteration {0} with exit code {1}", incrementedItrCount, exitCode.ToString()));
            // A run that did not produce an exit code (-1) is replaced by a synthetic code with
            // all counts at 0 and the failed-to-install flag, so it counts as a failed install.
            byte[] retVal = IntToByteArray(exitCode == -1 ? GenerateExitCodeAsInt(FailedOrRestart.DriverPkgFailedToInstall, 0, 0, 0) : exitCode);
            FailedOrRestart driverRestartState = (FailedOrRestart)retVal[DPInstReturnCodes.DriverPkgFailedInstallOrRestart];

            if (driverRestartState == FailedOrRestart.DriverPkgFailedToInstall)
            {
                iterativeDriverInstallFails = 1;
            }

            // Both restart states set the reboot flag, although GenerateExitCodeAsInt only ever
            // writes the first one.
            if (driverRestartState == FailedOrRestart.SystemRestartRequired1 || driverRestartState == FailedOrRestart.SystemRestartRequired2)
            {
                isDrvrRebootRequired = true;
            }

            if (retVal[DPInstReturnCodes.DriverPkgFailed] > 0)
            {
                failedDvrPkgs = retVal[DPInstReturnCodes.DriverPkgFailed];
            }

            if (retVal[DPInstReturnCodes.DriverPkgsCopied] > 0)
            {
                copiedDrvrPkgs = retVal[DPInstReturnCodes.DriverPkgsCopied];
            }

            if (retVal[DPInstReturnCodes.DriverPkgInstalled] > 0)
            {
                installedDrvrPkgs = installedDrvrPkgs + retVal[DPInstReturnCodes.DriverPkgInstalled];
            }
            if (reInstallDrivers == false)
            {
                //Identify same exit codes
                if (previousExitCode == exitCode && retVal[DPInstReturnCodes.DriverPkgInstalled] == 0)
                {
                    isExitLoop = true;
                }
                // Reinstall skips this block, so previousExitCode and isExitLoop stay as they
                // were.
                previousExitCode = exitCode;
            }
            incrementedItrCount = incrementedItrCount + 1;
            // A fixed one-second pause between DPInst runs.
            Thread.Sleep(1000);
        }
    }
}
