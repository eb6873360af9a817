/*
 * Hosts the module container as a Windows service. On start it syncs the shell's config file from
 * the Service\Config copy and opens a WCF host around a single ModuleManager. When configured, it
 * also scans every DLL in the Service folder inside a temporary AppDomain and registers the
 * recognized providers in order. Modules that fail to register are retried on a background task
 * with longer load limits, and in that case the host opens only after the retries finish. Stop,
 * shutdown and preshutdown all unregister every module through the same ModuleManager while the
 * shared service state monitor moves through its stopping and stopped states.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Core.Configuration;
using Torritix.Obviria.ServiceShell.Core.Triggers;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Torritix.Obviria.ServiceShell
{
    internal class Main : ServiceBase
    {
        #region Fields

        #region Constants

        private const int STOPPING_PAUSE_DELAY = 2000; // in milliseconds

        /// <summary>
        /// Load limits in seconds passed to ModuleManager.Register: 60 for the first pass at
        /// startup, then 90 and 120 for the two retry passes.
        /// </summary>
        private const int MAX_LOAD_TIME_60_SEC = 60;
        private const int MAX_LOAD_TIME_90_SEC = 90;
        private const int MAX_LOAD_TIME_120_SEC = 120;

        /// <summary>
        /// Win32 values: 0x100 is OR-ed into the accepted-controls mask so the service control
        /// manager sends preshutdown notices, and 15 is the control code those notices arrive with
        /// in OnCustomCommand.
        /// </summary>
        private const int SERVICE_ACCEPT_PRESHUTDOWN = 0x100;    // Receive PRESHUTDOWN
        private const int SERVICE_CONTROL_PRESHUTDOWN = 15;

        /// <summary>
        /// Name of the private ServiceBase instance field that holds the accepted-controls mask,
        /// read and written by reflection in RegisterPreShutdownEvent.
        /// </summary>
        private const string ACCEPTED_COMMANDS = "acceptedCommands";

        #endregion

        #region Statics

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Main));

        #endregion

        /// <summary>
        /// Set only once the host has been opened; stop and shutdown treat null as nothing to
        /// unregister and nothing to close.
        /// </summary>
        private ServiceHost _ServiceHost;

        private System.ComponentModel.IContainer components;

        // Service modules which were not able to register when the service starts
        private Dictionary<int, string> _UnregisteredModules = new Dictionary<int, string>();

        #endregion

        #region Constructors

        public Main()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Base folder for the config files compared at start: the configured install path when it
        /// is set, otherwise the folder of the running assembly.
        /// </summary>
        private static string ExecutablePath
        {
            get
            {
                var installPath = ServiceCfg.InstallPath;

                if (!string.IsNullOrEmpty(installPath))
                {
                    return installPath;
                }

                return ExecutingAssemblyPath;
            }
        }

        private static string ExecutingAssemblyPath
        {
            get
            {
                return Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// ServiceBase has no public switch for preshutdown, so the accepted-controls field is
        /// patched directly. Any failure, including the field being absent, is only logged, and the
        /// service then does not receive the notice.
        /// </summary>
        private void RegisterPreShutdownEvent()
        {
            try
            {
                var field = typeof(ServiceBase).GetField(ACCEPTED_COMMANDS, BindingFlags.NonPublic | BindingFlags.Instance);

                if (field == null)
                {
                    throw new Exception($"{ACCEPTED_COMMANDS} field not found");
                }

                var value = (int)field.GetValue(this);

                field.SetValue(this, value | SERVICE_ACCEPT_PRESHUTDOWN);
            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception while registering pre shutdown event: {ex}");
            }
        }

        /// <summary>
        /// Preshutdown notices arrive here because ServiceBase passes control codes it does not
        /// handle itself to this method. For that code, a pending BitLocker suspend request is
        /// handled first and then the normal shutdown path runs.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            try
            {
                _Logger.Info($"Received custom command {command}");

                // OS sends SERVICE_CONTROL_PRESHUTDOWN , when system reboot initiated so service should perform below actions.
                if (command == SERVICE_CONTROL_PRESHUTDOWN && ServiceCfg.UpdateScheduler.SuspendBitLockerBeforeReboot)
                {
                    // The flag is cleared before suspending, so a suspend that throws is not
                    // attempted again on the next preshutdown.
                    ServiceCfg.UpdateScheduler.SuspendBitLockerBeforeReboot = (false);

                    _Logger.Info($"Suspend BitLocker before reboot status: {LocalSystem.SuspendBitLockerIfEnabled()}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception while Suspending bitlocker: {ex}");
            }
            finally
            {
                // Runs even when the BitLocker step throws, so a preshutdown notice always leads
                // into OnShutdown.
                if (command == SERVICE_CONTROL_PRESHUTDOWN)
                    OnShutdown();
            }
        }

        /// <summary>
        /// Any exception escaping the main block is logged and rethrown, which fails the start.
        /// When retries are pending, the method returns before the host is open.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // The Service\Config copy is passed as the original, so when the two files differ, the
            // config beside the executable is overwritten with that copy. The result is only
            // logged, and start continues either way.
            var configOriginalFile = Path.Combine(Path.GetFullPath(ExecutablePath), "ServiceShell.exe.config");
            var isConfigFileUnchanged = CompareConfigFiles(configOriginalFile, Path.Combine(Path.GetFullPath(ExecutablePath), @"Service\Config\", Path.GetFileName(configOriginalFile)));
            _Logger.Debug($"Config file Unchanged: {isConfigFileUnchanged}");

            // A failed trigger renewal is logged as a warning and does not abort the start.
            if (ServiceTrigger.Open().Update(ServiceName))
            {
                _Logger.Info("ServiceShell trigger renewed");
            }
            else
            {
                _Logger.Warn("ServiceShell trigger renew failed");
            }

            try
            {
                // ModuleManager is passed as an instance, so the host serves that one object, the
                // same one later cast from SingletonInstance.
                var serviceHost = new ServiceHost(new ModuleManager());
                {
                    // Endpoint timeouts come from the ModuleContainer section of the service
                    // config.
                    var endpointInfo = BindingEndpointFactory.Create("ModuleContainer", null, binding =>
                    {
                        binding.OpenTimeout = (ServiceCfg.ModuleContainer.OpenTimeout);
                        binding.CloseTimeout = (ServiceCfg.ModuleContainer.CloseTimeout);
                        binding.ReceiveTimeout = (ServiceCfg.ModuleContainer.ReceiveTimeout);
                        binding.SendTimeout = (ServiceCfg.ModuleContainer.SendTimeout);
                    });

                    serviceHost.AddServiceEndpoint(typeof(IModuleContainer), endpointInfo.Binding, endpointInfo.EndpointAddress);
                }

                // Validate all service modules in ".\Service" folder
                if (ServiceCfg.RegisterAllModulesUponStartup)
                {
                    // The comparer never returns 0, so providers of the same kind can share an
                    // order value without Add throwing. Enumeration still yields the order values
                    // in ascending order.
                    var serviceModulesList = new SortedList<int, string>(Comparer<int>.Create((left, right) =>
                    {
                        // To avoid same key error in SortedList, always going to return -1 or 1 even all the parameters are same.
                        return (left < (right)) ? (-1) : 1;
                    }));
                    // The DLLs are scanned in a separate domain whose base is the executing
                    // assembly's folder, so they are loaded there and dropped when the domain is
                    // unloaded in finally. Configuration and logging are set up inside that domain
                    // before the scanner is created.
                    var domain = AppDomain.CreateDomain("ModuleValidation", null, ExecutingAssemblyPath, null, false);
                    domain.InitializeLifetimeService();
                    domain.UnhandledException +=
                            new UnhandledExceptionEventHandler(ModuleValidation_UnhandledException);
                    try
                    {
                        //To Configure ConfigClassic
                        domain.DoCallBack(new CrossAppDomainDelegate(ConfigureConfiguration.Default));

                        //To Configure LoggerClassic
                        domain.DoCallBack(new CrossAppDomainDelegate(ConfigureLogManager.Default));

                        var scannerType = typeof(ModuleScanner);
                        var scanner = (ModuleScanner)domain.CreateInstanceAndUnwrap(scannerType.Assembly.FullName, scannerType.FullName);
                        // This folder is derived from the assembly location, not from
                        // ExecutablePath.
                        var serviceFolder = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Service");

                        foreach (var fileName in Directory.EnumerateFiles(serviceFolder, "*.dll"))
                        {
                            int moduleOrder;

                            scanner.Scan(fileName);
                            // The order value decides the registration sequence: OS recovery (0),
                            // then driver install (1), then app install (2). None and
                            // UpdateProvider get -1 and are skipped. Any other type throws out of
                            // OnStart and fails the start.
                            switch (scanner.ProviderType)
                            {
                                case ModuleType.None:
                                case ModuleType.UpdateProvider:
                                    moduleOrder = -1;
                                    break;
                                case ModuleType.OSRecoveryProvider:
                                    moduleOrder = 0;
                                    break;
                                case ModuleType.DriverInstallProvider:
                                    moduleOrder = 1;
                                    break;
                                case ModuleType.AppInstallProvider:
                                    moduleOrder = 2;
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException("moduleType");
                            }

                            if (moduleOrder >= 0)
                            {
                                serviceModulesList.Add(moduleOrder, fileName);
                            }

                            // The same scanner instance is reused for every file, so its result is
                            // cleared before the next Scan.
                            scanner.Reset();
                        }
                    }
                    finally
                    {
                        domain.UnhandledException -=
                            new UnhandledExceptionEventHandler(ModuleValidation_UnhandledException);
                        AppDomain.Unload(domain);
                    }

                    // A start that follows a self-update stop is marked ServiceRestart instead of
                    // Starting. Either value is later moved to Idle once the host opens, if
                    // IsStarting reports it as a starting state.
                    var serviceStateMonitor = StateMonitorFactory.CreateServiceInstance();
                    if (serviceStateMonitor.CurrentServiceState == ServiceStateMonitor.ServiceStates.SelfUpdateStopped)
                    {
                        serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.ServiceRestart;
                    }
                    else
                    {
                        serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Starting;
                    }

                    try
                    {
                        foreach (var serviceModule in serviceModulesList)
                        {
                            // A null result means the module was not registered, and it is queued
                            // for the retry task under keys 0, 1, 2 and so on, in order of
                            // failure. If Register throws, the loop ends, and the remaining
                            // modules are neither registered nor queued.
                            var providerToken = ((ModuleManager)serviceHost.SingletonInstance).Register(serviceModule.Value, false, MAX_LOAD_TIME_60_SEC);

                            if (providerToken == null)
                            {
                                this._UnregisteredModules.Add(this._UnregisteredModules.Count, serviceModule.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Warn($"Error occured while registering modules on service start: {ex}");
                    }
                }

                // Need to retry for modules which were not able to register when the service starts
                if (_UnregisteredModules.Count > 0)
                {
                    _Logger.Info("Retrying the registration of unloaded modules...");

                    // The retries run on a background task so OnStart can return. The host is
                    // opened in finally, after both passes, whatever they return or throw.
                    Task.Run(() =>
                    {
                        try
                        {
                            #region Retry Modules 

                            // ToList takes a snapshot, so successful entries can be removed while
                            // looping. A module still failing after the 90-second pass gets one
                            // 120-second pass, and one that fails both stays in the queue.
                            foreach (var serviceModule in this._UnregisteredModules.ToList())
                            {
                                _Logger.Info($"Retrying the registration of {serviceModule.Value} module with maxLoadTime of {MAX_LOAD_TIME_90_SEC} sec");
                                var providerToken = ((ModuleManager)serviceHost.SingletonInstance).Register(serviceModule.Value, false, MAX_LOAD_TIME_90_SEC);

                                if (providerToken != null)
                                {
                                    _UnregisteredModules.Remove(serviceModule.Key);
                                }
                            }

                            foreach (var serviceModule in this._UnregisteredModules.ToList())
                            {
                                _Logger.Info($"Retrying the registration of {serviceModule.Value} module with maxLoadTime of {MAX_LOAD_TIME_120_SEC} sec");
                                var providerToken = ((ModuleManager)serviceHost.SingletonInstance).Register(serviceModule.Value, false, MAX_LOAD_TIME_120_SEC);

                                if (providerToken != null)
                                {
                                    _UnregisteredModules.Remove(serviceModule.Key);
                                }
                            }
                        }
                        #endregion
                        catch (Exception ex)
                        {
                            _Logger.Info($"Exception occured while loading unloaded modules: {ex}");
                        }

                        finally
                        {
                            // Opening, publishing the host and moving the state to Idle mirror the
                            // branch without retries below.
                            serviceHost.Open();

                            _ServiceHost = serviceHost;
                            _Logger.Info($"ServiceShell started with {CommonCfg.BindingMode}");

                            var serviceStateMonitor = StateMonitorFactory.GetInstance();
                            if (ServiceStateMonitor.IsStarting(serviceStateMonitor.CurrentServiceState))
                                serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Idle;
                        }
                    });
                }
                else
                {
                    // No retries are pending, so the host opens before OnStart returns.
                    serviceHost.Open();

                    _ServiceHost = serviceHost;
                    _Logger.Info($"ServiceShell started with {CommonCfg.BindingMode}");

                    var serviceStateMonitor = StateMonitorFactory.GetInstance();
                    if (ServiceStateMonitor.IsStarting(serviceStateMonitor.CurrentServiceState))
                        serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Idle;
                }

                //To check the Demo mode is enabled or not
                if (ServiceCfg.DemoMode.IsEnabled)
                    _Logger.Debug("Demo Mode is ON: ServiceShell started in demo mode");
            }
            catch (Exception ex)
            {
                _Logger.Error("OnStart Error", ex);

                throw;
            }
        }

        /// <summary>
        /// Moves the shared state to a stopping value, unregisters every module, then sets the
        /// matching stopped value. A self-update in progress keeps the SelfUpdate variants so
        /// clients can tell the two apart. The monitor is disposed and the host closed even when
        /// unregistering throws.
        /// </summary>
        protected override void OnStop()
        {
            LogManager.IsExceptionEnabled = false;

            try
            {
                var serviceStateMonitor = StateMonitorFactory.GetInstance();
                // Changing to new status to update the client that Realtime status of SelfUpdate process i.e Stopped or Stopping
                if (ServiceStateMonitor.IsSelfUpdate(serviceStateMonitor.CurrentServiceState))
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateStopping;
                else
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Stopping;

                ((ModuleManager)_ServiceHost?.SingletonInstance)?.UnregisterAll(ModuleUnregisterReason.Stop);

                // The choice made before unregistering decides the final value, because only the
                // state set just above is checked here.
                if (serviceStateMonitor.CurrentServiceState == ServiceStateMonitor.ServiceStates.SelfUpdateStopping)
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateStopped;
                else
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Stopped;
            }
            catch (Exception ex)
            {
                _Logger.Error("OnStop Error", ex);

                throw;
            }
            finally
            {
                StateMonitorFactory.Dispose();

                _ServiceHost?.Close();
                _Logger.Info("ServiceShell stopped");
            }
        }

        /// <summary>
        /// Follows the same sequence as OnStop, but uses ShuttingDown and ShutDown as the
        /// non-update states and Shutdown as the unregister reason. It is reached both from the
        /// system shutdown notice and from the preshutdown handler.
        /// </summary>
        protected override void OnShutdown()
        {
            LogManager.IsExceptionEnabled = false;

            try
            {
                var serviceStateMonitor = StateMonitorFactory.GetInstance();
                if (ServiceStateMonitor.IsSelfUpdate(serviceStateMonitor.CurrentServiceState))
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateStopping;
                else
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.ShuttingDown;

                ((ModuleManager)_ServiceHost?.SingletonInstance)?.UnregisterAll(ModuleUnregisterReason.Shutdown);

                //If updating status
                if (serviceStateMonitor.CurrentServiceState == ServiceStateMonitor.ServiceStates.SelfUpdateStopping)
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.SelfUpdateStopped;
                else
                    serviceStateMonitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.ShutDown;
            }
            catch (Exception ex)
            {
                _Logger.Error("OnShutdown Error", ex);

                throw;
            }
            finally
            {
                //Remove the defer restart registries when the System is rebooted.
                if (!string.IsNullOrEmpty(ServiceCfg.UpdateScheduler.MaximumDeferralRestartTime))
                {
                    // Deferral bookkeeping is cleared only when a maximum deferral time is
                    // recorded: the remaining count goes to 0 and both text values become empty.
                    _Logger.Info("Remove the defer restart related registries as System is rebooted.");
                    ServiceCfg.UpdateScheduler.RestartDeferralRemaining = (0);
                    ServiceCfg.UpdateScheduler.MaximumDeferralRestartTime = (string.Empty);
                    ServiceCfg.UpdateScheduler.RestartDeferralTimestamps = (string.Empty);
                }

                StateMonitorFactory.Dispose();

                _ServiceHost?.Close();
                _Logger.Info("ServiceShell shutdown");
            }
        }

        /// <summary>
        /// Session events are only logged; reasons other than logon, logoff, lock and unlock are
        /// ignored.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            try
            {
                switch (changeDescription.Reason)
                {
                    case SessionChangeReason.SessionLogon:
                        _Logger.Info("User logged on");
                        break;
                    case SessionChangeReason.SessionLogoff:
                        _Logger.Info("User logged off");
                        break;
                    case SessionChangeReason.SessionLock:
                        _Logger.Info("System locked");
                        break;
                    case SessionChangeReason.SessionUnlock:
                        _Logger.Info("System unlocked");
                        break;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("OnSessionChange Error", ex);

                throw;
            }
        }

        /// <summary>
        /// Attached to the validation domain only while scanning. Breaks into an attached debugger,
        /// then logs the exception with the domain's friendly name; payloads that are not Exception
        /// objects are not logged.
        /// </summary>
        void ModuleValidation_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            var exception = e.ExceptionObject as Exception;

            if (exception != null)
            {
                var name = ((sender as AppDomain)?.FriendlyName ?? string.Empty);

                _Logger.Error($"Unhandled exception in '{name}'", exception);
                _Logger.Error($"Exception: {exception}");
            }
        }

        /// <summary>
        /// Compare Config File
        /// </summary>
        public static bool CompareConfigFiles(string currentFile, string originalFile)
        {
            // Returns true when both files hold the same bytes. Otherwise it copies originalFile
            // over currentFile and returns false. Any exception, such as a missing file or a
            // failed copy, also returns false.
            try
            {
                // Identical path strings count as equal without opening either file.
                if (currentFile == originalFile)
                {
                    return true;
                }

                //Variables
                int currentBuffer;
                int originalBuffer;

                //Open files
                var currentFileStream = new FileStream(currentFile, FileMode.Open, FileAccess.Read);
                var originalFileStream = new FileStream(originalFile, FileMode.Open, FileAccess.Read);

                //File lengths are not the same
                if (currentFileStream.Length != originalFileStream.Length)
                {
                    // Both streams are closed before copying, because currentFile is still open
                    // and the overwrite needs it released.
                    currentFileStream.Close();
                    originalFileStream.Close();


                    _Logger.Debug($"Copying config file from {originalFile} to {currentFile}");
                    File.Copy(originalFile, currentFile, true);

                    //Return false to mean files are different
                    return false;
                }

                //Get file buffer
                do
                {
                    //Read a byte from each file.
                    currentBuffer = currentFileStream.ReadByte();
                    originalBuffer = originalFileStream.ReadByte();
                }
                while ((currentBuffer == originalBuffer) && (currentBuffer != -1));

                // The loop stops at the first differing byte or at end of file, where both reads
                // return -1 because the lengths match. For example, files that first differ at
                // byte 10, holding 0x41 and 0x42, stop there with a difference of -1, and the copy
                // follows.
                currentFileStream.Close();
                originalFileStream.Close();

                if (currentBuffer - originalBuffer != 0)
                {
                    _Logger.Debug($"Copying config file from {originalFile} to {currentFile}");

                    File.Copy(originalFile, currentFile, true);

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _Logger.Debug($"Config file validation failed: {ex}");

                return false;
            }

        }

        /// <summary>
        /// Releases designer components, then ServiceBase's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs from the constructor, so session-change and shutdown notices are enabled and the
        /// preshutdown flag is patched before the service starts running.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanHandleSessionChangeEvent = true;
            this.CanShutdown = true;
            this.RegisterPreShutdownEvent();
            this.ServiceName = "TorritixClientManagementService";
        }

        #endregion
    }
}
