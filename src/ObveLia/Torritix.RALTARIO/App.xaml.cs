using Torritix.GUI.Core.Controls;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Clarity;
    using Torritix.App.Core.Configuration;
    using Torritix.App.Core.ServiceAccessor;
    using Torritix.App.Core.Utilities;
    using Torritix.Obviria.Configuration;
    using Torritix.Obviria.Configuration.Provider;
    using Torritix.Obviria.Configuration.RemoteStorage;
    using Torritix.Obviria.Configuration.Storage;
    using Torritix.Obviria.FrameworkCore;
    using Torritix.Obviria.FrameworkCore.ApplicationModel;
    using Torritix.Obviria.FrameworkCore.RequestHandler;
    using Torritix.Obviria.FrameworkCore.Serialization;
    using Torritix.Obviria.FrameworkCore.Utility;
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.Logger.Appender;
    using Torritix.Obviria.Logger.Filter;
    using Torritix.Obviria.Logger.Layout;
    using Torritix.Obviria.ServiceShell.Configuration;
    using Torritix.Obviria.ServiceShell.Core;
    using Torritix.Obviria.ServiceShell.Core.Configuration;
    using Torritix.Obviria.Update;
    using Torritix.Obviria.UpdateClient;
    using Torritix.Obviria.UserSettings.Configuration;
    using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;
    using Torritix.Clarity.Controls;
#if WINRT // the Windows toasts (Toast/ToastPathHandlerFactory.cs) need WinRT (Microsoft.Windows.SDK.Contracts)
    using Torritix.RALTARIO.Toast;
#endif
    using Torritix.RALTARIO.ViewModels;
    using Torritix.RALTARIO.ViewModels.Concrete;
    using Torritix.GUI.Core;
    using Torritix.GUI.Core.Events;
    using Torritix.GUI.Core.Extensions;
    using Torritix.GUI.Core.Interop;
    using Torritix.GUI.Core.TrayElements;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed class App : Application
    {
        private static readonly Func<LoggingEvent, string> CLIENT_PATTERN = loggingEvent => string.Format(
        "[{0:yyyy-MM-dd HH:mm:ss}] ", loggingEvent.Timestamp) + // Date
        string.Format("{{{0}->{1}}} ", StringEx.SanitizeString(loggingEvent.LoggerName), loggingEvent.Level) + // Module->Level
        StringEx.ObfuscateUserName(StringEx.SanitizeString(loggingEvent.Message), StateMonitorFactory.GetInstance()?.UserNames) + // Message
        StringEx.InsertNewlineIfStringNotNullOrEmpty(loggingEvent.ExceptionObject?.ToString()) +   // Insert newline for exception message if present
        StringEx.SanitizeString(loggingEvent.ExceptionObject?.ToString()); // Exception

        private enum ExitCode
        {
            Normal,             // 0
            RebootRequired,     // 1
            AlreadyRunning,     // 2
            InvalidSystem       // 3
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(App));
        public static ApplicationInfo ApplicationInfo => ClientApplicationInfo.GetDCUAppInfo();
        public static bool TestMode = false;
        private readonly SingleInstance _SingleInstance;
        private UriHandler _toastHandler;
        private bool _contentLoaded;
        private const string SINGLEDOWNLOADAVAILABLE = @"localReadyToDownloadSingle";
        private const string MULTIPLEDOWNLOADAVAILABLE = @"localReadyToDownloadMultiple";
        private const string SINGLEINSTALLAVAILABLE = @"localReadyToInstallSingle";
        private const string SINGLEINSTALLAVAILABLEAFTERDEFERUPDATES = @"localReadyToInstallSingleAfterDeferUpdates";
        private const string MULTIPLEINSTALLAVAILABLE = @"localReadyToInstallMultiple";
        private const string MULTIPLEINSTALLAVAILABLEAFTERDEFERUPDATES = @"localReadyToInstallMultipleAfterDeferUpdates";
        private const string DOWNLOADPOPUPBUTTONTEXT = @"localDownloadNow";
        private const string INSTALLPOPUPBUTTONTEXT = @"localInstallNow";
        private const string DEFERINSTALLPOPUPBUTTONTEXT = @"localDeferInstallNow";
        private const string INSTALLPOPUPBUTTONTEXTNOW = @"localInfoTypeInstallNow";
        private const string SYSTEMUPDATESAPPLIEDTEXT = @"localSystemUpdatesApplied";
        private const string OKBUTTONTEXT = @"localOKButton";
        private const string SYSTEMREBOOTMESSAGE = @"localSystemRebootMessage";
        private const string SYSTEMRESTARTMESSAGE = @"localSystemRestartMessage";
        private const string SYSTEMDEFERRALSREMAININGMESSAGE = @"localDeferralsRemainingMessage";
        private const string SYSTEMDEFERREDNOTIFICATIONMESSAGE = @"localDeferredNotificationMessage";
        private const string SYSTEMREBOOTTEXT = @"localInfoReboot";
        private const string SYSTEMRESTARTBUTTONTEXT = @"localRestartNotification";
        private const string REMINDMELATERBUTTONTEXT = @"localRemindMeLaterNotification";
        private const string SYSTEMRESTARTNOWBUTTONTEXT = @"localRestartNowNotification";
        private const string CLOSEBUTTONTEXT = @"localClose";
        private const string BALLOONICON = @"/ObveLia;component/Resources/Images/drivers_and_downloads_32.png";
        private const string BIOSREBOOTREQUIRED = @"localBiosRebootRequired";

        /// <summary>
        /// Gets a value indicating whether the service is 
        /// running.
        /// </summary>
        private bool ServiceIsRunning => ServiceHelper.GetServiceRunningStatus("TorritixClientManagementService");

        public static bool IsAdmin => IsCurrentProcessHavingAdminRights();

        public static bool IsRunningUnattended { get; set; }

        public static bool IsRunningOutOfBoxExperience { get; private set; }

        /// <summary>
        /// Gets the name of the language used for GUI.
        /// </summary>
        public string LanguageName { get; private set; }

        /// <summary>
        /// Gets the view model locator.
        /// </summary>
        public ViewModelLocator ViewModelLocator { get; private set; }

        /// <summary>
        /// Gets the current instance.
        /// </summary>
        public new static App Current => Application.Current as App;

        public bool CanShowMainWindow { get; set; } = false;
        public bool Universal { get; private set; }
        public bool IsNotification { get; private set; }

        public SysTrayIcon SystemTrayIcon { get; set; } = null;

        /// <summary>
        /// Gets the current application info for DCU.
        /// This is defined differently for standard and store versions.
        /// </summary>
        /// <value>
        /// The application information.
        /// </value>
        public static ApplicationInfo AppInfo => ClientApplicationInfo.GetDCUAppInfo();

        #region Command Line Processing

        /// <summary>
        /// Gets a value indicating whether there are updates available to download.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [new updates to download]; otherwise, <c>false</c>.
        /// </value>
        public bool NewUpdatesToDownload { get; private set; }

        /// <summary>
        /// Gets a value indicating whether there are updates ready to apply.
        /// </summary>
        /// <value>
        /// <c>true</c> if [new updates ready to apply]; otherwise, <c>false</c>.
        /// </value>
        public bool NewUpdatesReadyToApply { get; private set; }

        /// <summary>
        /// Gets a value indicating whether there are updates ready to apply only after the deferral period
        /// </summary>
        /// <value>
        /// <c>true</c> if [new updates ready to apply after the deferral period]; otherwise, <c>false</c>.
        /// </value>
        public bool NewUpdatesReadyToApplyDeferredNotification { get; private set; }

        /// <summary>
        /// Gets the system reboot scheduled status.
        /// </summary>
        public bool SystemRebootScheduled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is first scan after OOBE.
        /// </summary>
        public bool FirstScanAfterOOBE { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a metered Connection is to be used.
        /// </summary>
        /// <value>
        /// <c>true</c> if a metered Connection is to be used; otherwise, <c>false</c>.
        /// </value>
        public bool MeteredConnection { get; private set; }

        /// <summary>
        /// Gets a value indicating whether updates were applied.
        /// </summary>
        public bool UpdatesApplied { get; private set; }

        /// <summary>
        /// Gets a value indicating whether updates were applied and a reboot is required.
        /// </summary>
        public bool UpdatesAppliedRequiresReboot { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the deferral system reboot is scheduled.
        /// </summary>
        public bool SystemRestartDeferralScheduled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether BIOS updates were applied and a reboot is required.
        /// </summary>
        public bool BiosUpdatesRequiresReboot { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the custom notification is scheduled.
        /// </summary>
        public bool CustomNotificationScheduled { get; private set; }
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="App" /> class.
        /// </summary>
        public App()
        {
            this.InitializeComponent();

            try
            {
                Current.Universal = ApplicationRuntime.IsContainerized;

                // Ensure we setup debug logging as early as possible
                ConfigureDebugLog();

                // Add the event handler for handling UI thread exceptions to the event.
                AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

                // Do not process normal application creation activities if running headless client.
                _SingleInstance = new SingleInstance();

                if (_SingleInstance.IsFirstInstance)
                {
                    if (!InitFirstInstance())
                    {
                        return;
                    }
                }
                else
                {
                    _Logger.Debug("Started a headless client");
                }

                // Ensure that the localized values for application title, message box OK and Cancel text are available.
                // This is needed when there is a object disposed exception=
                ResourceLookUps.SetupLocalization(Resources, Current);
                Torritix_MessageBox.DefaultTitle = FindResource("localApplicationTitle") as string;
                Torritix_MessageBox.DefaultIcon = FindResource("productIcon") as System.Windows.Media.ImageSource;
                Torritix_MessageBox.OkText = FindResource(OKBUTTONTEXT) as string;
                Torritix_MessageBox.CancelText = FindResource("localCancelButton") as string;
                Torritix_MessageBox.YesText = FindResource("localYesButton") as string;
                Torritix_MessageBox.NoText = FindResource("localNoButton") as string;
            }
            catch (ServiceNotInstalledException)
            {
                Trace.WriteLine("Service is unavailable. ServiceName: TorritixClientManagementService");
                string title = LoadResource<string>("localApplicationTitle");
                string mainmessage = LoadResource<string>("localServiceNotFound");
                string mymessage1 = mainmessage.Substring(0, mainmessage.LastIndexOf(' '));
                string mymessage2 = mainmessage.Substring(mainmessage.LastIndexOf(' ') + 1);
                ShutDownSplash();
                Torritix_MessageBoxWithLink.ShowMessageWithLink(title, mymessage1, mymessage2, "https://updater.example/non_du/ClientService/commandupdate/installer.exe", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Current.Shutdown((int)ExitCode.InvalidSystem);
                return;
            }
            catch (ServiceDisabledException)
            {
                Trace.WriteLine("Service is disabled. ServiceName: TorritixClientManagementService");
                string warning = LoadResource<string>("localServiceDisabledWarning");

                Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                ShutDownSplash();
                Torritix_MessageBox.Show(LoadResource<string>("localApplicationTitle"), warning, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, true);
                Current.Shutdown((int)ExitCode.InvalidSystem);
                return;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex);
                ShutDownSplash();
                Current.Shutdown((int)ExitCode.InvalidSystem);
                return;
            }
        }
        #endregion

        private bool InitFirstInstance()
        {
            // Add event to validate that each additional instance is trying to open compatible document.
            _SingleInstance.ValidateArguments += this.SingleInstance_ValidateArguments;

            // Add event to take action when a secondary instance notifies that Startup activation is required.
            _SingleInstance.ProcessArguments += this.SingleInstance_ProcessArguments;

            string appPath = Process.GetCurrentProcess().MainModule.FileName;
            _Logger.Debug("Application path = " + appPath);

            string[] args = SingleInstance.GetCommandLineArgs();

            //First Run validate here
            var eventArgs = new SingleInstanceEventArgs(true, args);
            _SingleInstance.OnValidateArguments(eventArgs);
            if (eventArgs.Cancel)
            {
                _Logger.Debug("Argument validation requested shutdown");
                Current.Shutdown();
                return false;
            }

            // Display the splash when the service is not yet running
            //  and we do not have any command line arguments.
            if (!this.ServiceIsRunning && args.Length == 0)
            {
                this.DisplaySplash();
            }

            // Finish setting up the localization information.
            ResourceLookUps.SetupLocalization(Resources, Current, true);

            // First, give the client configuration to the Asimov configuration system.
            this.SetupServiceConfiguration();

            // Now we can log from the client.
            ConfigureMainLog();
            _Logger.Info(string.Format("Initialized to use {0}", CommonCfg.BindingMode));

            // Create State monitor instance and attach event handlers for state changes and progress
            ServiceStateMonitor monitor = StateMonitorFactory.CreateClientInstance();
            monitor.StateChangedEvent += this.Monitor_StateChangedEvent;
            monitor.ProgressChangedEvent += this.Monitor_ProgressChangedEvent;
            monitor.HeartbeatEvent += (s, e) =>
            {
                _Logger.Debug(string.Format("HB #{0}", e.HeartbeatCount));
            };

            // Store a reference to the view model locator
            ViewModelLocator = (ViewModelLocator)this.Resources["ViewModelLocator"];

            // Protocol Handler
            _toastHandler = new UriHandler();
#if WINRT
            _toastHandler.AddBinding("toasthandler", new ToastPathHandlerFactory());
#endif

            return true;
        }

        /// <summary>
        /// Configures the debug log appender to use the simple layout.
        /// </summary>
        private static void ConfigureDebugLog()
        {
            var assembly = typeof(App).Assembly;

            LogManager.Configure(assembly, new[]
                {
                    new DebugAppender()
                    {
                        // Remove the common log portions from the message.
                        Layout = new SimpleLayout(),

                        // Make sure we only write debug entries to the debug stream
                        FilterList = { 
                            new LevelMatchFilter() 
                            { 
                                LogLevelToMatch = LogLevel.Debug 
                            }
                        },
                    },
                });
        }

        /// <summary>
        /// Configures the logs.
        /// </summary>
        private static void ConfigureMainLog()
        {
            var assembly = typeof(App).Assembly;
            LogManager.Configure(assembly, new[]
            {
                new FileAppender()
                {
                    File = Settings.General.ClientLogPathName,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Layout = new PatternLayout(CLIENT_PATTERN)
                    {
                        IgnoresException = false,
                    },
                    // Ensure we log Debug through Fatal
                    FilterList = { 
                        new LevelRangeFilter() 
                        { 
                            LogLevelMax = LogLevel.Fatal, LogLevelMin = LogLevel.Debug 
                        } 
                    },
                },
            });
        }

        /// <summary>
        /// Sets up the service configuration.
        /// </summary>
        private void SetupServiceConfiguration()
        {
            string storageCfgPath = "Global.cfg";
            string storageDcuCfgPath = "Client.cfg";

            if (ApplicationRuntime.IsContainerized)
            {
#if WINRT
                storageCfgPath = Path.Combine(global::Windows.Storage.ApplicationData.Current.LocalFolder.Path, storageCfgPath);
                storageDcuCfgPath = Path.Combine(global::Windows.Storage.ApplicationData.Current.LocalFolder.Path, storageDcuCfgPath);
#endif
            }

            ConfigManager.Configure(typeof(CommonCfg), new FirstReadLastWriteSelector(
                new XmlFileStorage(storageCfgPath)));

            ConfigManager.Configure(typeof(ClientCfg), new FirstReadLastWriteSelector(
                new XmlFileStorage(storageDcuCfgPath)));

            // Configure the service so all client and model updates are composible.
            ServiceInitialization.InitService();

            //Based on the status of the ADMX policy installation flag on the system is set to ADMX supported or not 
            //If ADMX is supported, ADMX attributes have write-cache provider for admx settings. 
            //Otherwise ADMX attributes are treated as the other standard attributes using write-through cache provider.
            if (AdmxHelper.IsADMXConfigured)
            {
                var attributeProvider = new Dictionary<Type, ConfigProvider>
                {
                    {
                        typeof (ADMXSupportedAttribute),
                        new WriteThroughCacheProvider(new RemoteRegistryStorage(DCUCfg.ADMX_REGISTRY_STORAGE_CFG_LOCATION))
                    },
                };
                ConfigManager.Configure(typeof(DCUCfg), new WriteThroughCacheProvider(new RemoteRegistryStorage(DCUCfg.REGISTRY_STORAGE_CFG_LOCATION)), true, attributeProvider);
            }
            else
            {
                ConfigManager.Configure(typeof(DCUCfg), new WriteThroughCacheProvider(new RemoteRegistryStorage(DCUCfg.REGISTRY_STORAGE_CFG_LOCATION)));
            }

            SettingsConfiguration.ConfigureSettingsWriteThroughCacheProvider();
            Settings.RetireOldCatalogsPathSetting();
        }
        #region StateEventHandlers
        /// <summary>
        /// Called when [state changed event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ServiceStateChangedEventArgs"/> instance containing the event data.</param>
        private void Monitor_StateChangedEvent(object sender, ServiceStateChangedEventArgs e)
        {
            _Logger.Debug(string.Format("[{0}] Service state changed from {1} to {2} at {3}", e.Sequence, e.PriorState, e.NewState, e.TransitionTime));
            _Logger.Debug(string.Format("ScheduledAction = {0}", e.ScheduledAction));

            // Need to determine what to do when the state goes to service is stopped.
            if (e.NewState == ServiceStateMonitor.ServiceStates.Ready)
            {
                _Logger.Info(string.Format("The service Update module version is {0}", StateMonitorFactory.GetInstance().ServiceVersion));
            }
            else if (ServiceStateMonitor.IsBusyState(e.NewState))
            {
                var monitor = sender as ServiceStateMonitor;
                _Logger.Info(string.Format(
                    "[{0}] [{1}] The service started {2}, category = {3}, expected duration = {4}",
                    e.Sequence,
                    e.TransitionTime,
                    monitor.BusyStateInfo,
                    monitor.BusyCategory,
                    monitor.RemainingDuration));

                _Logger.Info("The operation owner is " + monitor.GetBusyProperty("Owner"));
            }
            else if (ServiceStateMonitor.IsStopping(e.NewState) || ServiceStateMonitor.IsStopped(e.NewState))
            {
                LogManager.IsExceptionEnabled = false;
                _Logger.Info("The service is stopping so closing the application");
                StateMonitorFactory.Dispose();
                this.ShutDownSplash();
                Current.Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Handles the ProgressChangedEvent event of the Monitor control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="OperationProgressChangedEventArgs"/> instance containing the event data.</param>
        private void Monitor_ProgressChangedEvent(object sender, OperationProgressChangedEventArgs e)
        {
            if (e.Canceled)
            {
                _Logger.Info("The operation was canceled");
                return;
            }

            if (e.Faulted && !e.CancelRequested)
            {
                _Logger.Error("The operation had a fault");
                return;
            }

            if (e.Completed)
            {
                _Logger.Info("The operation has completed");
                return;
            }

            string progressDescription = e.CancelRequested ? "Cancel requested for operation" : "Operation progress";

            _Logger.Info(string.Format(
                "{0}: Item {1} number {2} of {3}: Bytes downloaded {4} of {5}: Stage {6} is {7} percent completed: Overall completion {8} percent",
                progressDescription,
                e.ProgressItemName,
                e.CurrentItem,
                e.TotalItems,
                e.BytesDownloaded,
                e.TotalBytesToDownload,
                e.Stage,
                e.StageCompletion * 100,
                e.Completion * 100));
        }
        #endregion

        #region Application StartUp,Shutdown Methods and Exception handlers

        /// <summary>
        /// OnStartup the specified e.
        /// </summary>
        /// <param name="e">The <see cref="StartupEventArgs"/> instance containing the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                Torritix.GUI.Core.Extensions.AppHandler.IsExecuteNotification = ArgumentHelper.IsValidExecuteNotificationArgs(e.Args);
                StartupResult result = _SingleInstance.Startup(e.Args);
                if (result == StartupResult.HelpLoaded)
                {
                    if (!InitFirstInstance())
                    {
                        return;
                    }

                    result = StartupResult.Succeeded;
                }

                // Call AppHandler for custom event.
                Torritix.GUI.Core.Extensions.AppHandler.StartUpEventHandler(result, Current);
                if (result != StartupResult.Succeeded)
                {
                    return;
                }

                base.OnStartup(e);
                if (!App.IsRunningUnattended)
                {
                    if (this.CanShowMainWindow && result == StartupResult.Succeeded && SplashWindow.ApplicationSplashWindow == null && this.ServiceIsRunning)
                    {
                        this.DisplaySplash();
                    }
                }
                else
                {
                    _Logger.Debug("No Splash");
                }

                var manufacturerName = Asimov.ServiceShell.Configuration.SystemManufacturer.GetSystemManufacturerViaService();

                if (manufacturerName == Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer.Torritix || manufacturerName == Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer.Unknown)
                {
                    var eventArgs = new SingleInstanceEventArgs(true, e.Args);
                    this.ProcessUniversalNotificationBeforeWindowCreation(eventArgs);
                    if (eventArgs.Cancel)
                    {
                        Current.Shutdown(0);
                    }

                    if (MVVOperatingMode.ShowGUI != false)
                    {
                        //CLI calls for scheduled scans occur when GUI not running. 
                        //while app is already running the main window is set as null. So main window is checked for null. 
                        if (Current.MainWindow == null)
                        {
                            Current.MainWindow = new MainWindow();
                        }

                        Current.MainWindow.Activate();

                        // Setup the view model to use commandline.
                        if (IsRunningUnattended)
                        {
                            Current.ViewModelLocator.UpdateViewModel.Initialize();
                        }
                        else
                        {
                            if (this.CanShowMainWindow)
                            {
                                Current.ViewModelLocator.UpdateViewModel.Initialize();

                                // Show the window
                                if (!CustomTitleBar.SplashClosed)
                                {
                                    Current.MainWindow.Show();
                                }

                                //  Ensure the window on sent to the top
                                WinApi.SetForegroundWindow(new WindowInteropHelper(Current.MainWindow).Handle);
                            }
                        }

                        this.PostWindowCreationProcessing(eventArgs);
                        if (eventArgs.Cancel)
                        {
                            Current.Shutdown(0);
                        }
                    }
                }
                else
                {
                    var window = new Torritix.RALTARIO.Views.InvalidSystemManufacturerView();
                    window.Show();
                }

                Thread.Sleep((TimeSpan)DCUCfg.StartupDelay);
            }
            catch (Exception ex)
            {
                _Logger.Debug("OnStartup Error " + ex.Message, ex);

                // Ensure we close the splash and shutdown the client.
                AppHandler.StartUpEventHandler(StartupResult.Failed, Current);
            }
            finally
            {
                if (GUI.Core.Extensions.AppHandler.IsExecuteNotification || MVVOperatingMode.ShowGUI != false)
                {
                    this.ShutDownSplash();
                }
            }
        }

        /// <summary>
        /// Handles the DispatcherUnhandledException event to avoid showing
        /// communications errors to the user.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DispatcherUnhandledExceptionEventArgs" /> instance containing the event data.</param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _Logger.Debug("Application_DispatcherUnhandledException Error", e.Exception);

            // Setting Handled to true prevents the application from crashing.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the UnhandledException event of the CurrentDomain control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="UnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            _Logger.Error("CurrentDomain_UnhandledException Error", ex);
        }

        private static bool IsUserAdministrator()
        {
            //bool value to hold our return value
            bool isAdmin = false;

            //get the currently logged in user
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            if (user != null)
            {
                List<Claim> claimList = new List<Claim>(new WindowsPrincipal(user).UserClaims);

                Claim adminClaim = claimList.Find(delegate (Claim claim)
                {
                    return claim.Value.Contains("S-1-5-32-544");
                });

                if (adminClaim != null)
                {
                    return true;
                }
            }

            return isAdmin;
        }

        /// <summary>
        /// Determines whether current process is having administrative rights.
        /// </summary>
        /// <returns> True if the process is executed with administrative rights
        /// </returns>
        private static bool IsCurrentProcessHavingAdminRights()
        {
            bool isAdministrator = false;
            try
            {
                var currentIdentity = WindowsIdentity.GetCurrent();
                isAdministrator = currentIdentity.Owner.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid);
                if (!isAdministrator)
                {
                    isAdministrator = currentIdentity.Owner.IsWellKnown(WellKnownSidType.LocalSystemSid);
                }
            }
            catch (Exception)
            {
                // Do not change default value
            }

            return isAdministrator;
        }

        /// <summary>
        /// Determines whether [is app running in admin mode].
        /// </summary>
        /// <returns>Returns true if the process is running in admin mode</returns>
        private static bool IsAppRunningInAdminMode()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Sets the command line arguments to the default 
        /// values of false.
        /// </summary>
        private void SetClassicArgumentsToDefault()
        {
            NewUpdatesToDownload = false;
            NewUpdatesReadyToApply = false;
            NewUpdatesReadyToApplyDeferredNotification = false;
            SystemRebootScheduled = false;
            FirstScanAfterOOBE = false;
            MeteredConnection = false;
            UpdatesApplied = false;
            UpdatesAppliedRequiresReboot = false;
            SystemRestartDeferralScheduled = false;
            BiosUpdatesRequiresReboot = false;
            CustomNotificationScheduled = false;
            CanShowMainWindow = false;
        }

        /// <summary>
        /// Sets the command line argument state.
        /// </summary>
        /// <returns></returns>
        private bool SetClassicArguments()
        {
            if (string.Compare(Arguments.commandLineResult, "OutOfBoxExperience", true) == 0)
            {
                IsRunningOutOfBoxExperience = true;
                IsRunningUnattended = true;
            }
            else if (string.Compare(Arguments.commandLineResult, "Automation", true) == 0)
            {
                IsRunningUnattended = true;
            }

            _Logger.Info(string.Format("Unattended Execution Mode: {0}", IsRunningUnattended));
            _Logger.Info(string.Format("Out of Box Experience Mode: {0}", IsRunningOutOfBoxExperience));

            return
                (Current.NewUpdatesToDownload = Arguments.CheckOption("NewUpdatesToDownload")) |
                (Current.NewUpdatesReadyToApply = Arguments.CheckOption("NewUpdatesReadyToApply")) |
                (Current.NewUpdatesReadyToApplyDeferredNotification = Arguments.CheckOption("NewUpdatesReadyToApplyDeferredNotification")) |
                (Current.SystemRebootScheduled = Arguments.CheckOption("SystemRebootScheduled")) |
                (Current.FirstScanAfterOOBE = Arguments.CheckOption("FirstScanAfterOOBE")) |
                (Current.MeteredConnection = Arguments.CheckOption("MeteredConnection")) |
                (Current.UpdatesApplied = Arguments.CheckOption("UpdatesApplied")) |
                (Current.UpdatesAppliedRequiresReboot = Arguments.CheckOption("UpdatesAppliedRequiresReboot")) |
                (Current.BiosUpdatesRequiresReboot = Arguments.CheckOption("BIOSUpdatesRequiresReboot")) |
                (Current.SystemRestartDeferralScheduled = Arguments.CheckOption("SystemRestartDeferralScheduled")) |
                (Current.CustomNotificationScheduled = Arguments.CheckOption("CustomNotificationScheduled"));
        }
        #endregion

        /// <summary>
        /// Handles the ValidateArguments event of the SingleInstance control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SingleInstanceEventArgs" /> instance containing the event data.</param>
        private void SingleInstance_ValidateArguments(object sender, SingleInstanceEventArgs e)
        {
            //Set the IsNotification Flag to false by default.
            Current.IsNotification = false;

            if (e.Arguments.Length == 0 || App.TestMode || e.Arguments.Contains("dcu-cli"))
            {
                CanShowMainWindow = e.IsInFirstRun; // Only show the window running as the first instance.
                return;
            }

            try
            {
                if (1 == e.Arguments.Length)
                {
                    string arg = e.Arguments[0];

                    // When we take a toast centennial activiation, we need to initialize as a UWP
                    //  client and handle the request.

                    if (arg.Contains("dcu.centennial"))
                    {
                        if (!Current.Universal)
                        {
                            _Logger.Error("Cannot process a universal request for a classic app instance");
                        }

                        e.Cancel = true;
                        return;
                    }

                    if (arg.Contains("centennial"))
                    {
                        _Logger.Error("Received a centennial request for an unexpected application");
                        e.Cancel = true;
                        return;
                    }

                    if (Current.Universal)
                    {
                        _Logger.Error("Cannot process a classic request for a universal app instance");
                        e.Cancel = true;
                        return;
                    }
                }
                else if (Current.Universal)
                {
                    string shutdown = e.Arguments[e.Arguments.Length - 1];
                    if (shutdown.EndsWith("Shutdown"))
                    {
                        _Logger.Info("Shutdown was requested");
                        if (!e.IsInFirstRun)
                        {
                            BitLockerStatusWatcher.AppExit = true;
                            Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Current.Shutdown();
                            }));
                        }

                        e.Cancel = true;
                        return;
                    }

                    _Logger.Info("Recieved multiple startup arguments");

                    if (ArgumentHelper.IsValidNotificationArgs(e.Arguments))
                    {
                        Current.IsNotification = true;
                        return;
                    }

                    _Logger.Error("Invalid notification arguments: " + string.Join("\t", e.Arguments));
                    e.Cancel = true;
                    return;
                }

                if (Current.Universal)
                {
                    return;
                }

                // Set all command line options to false
                this.SetClassicArgumentsToDefault();

                // Parse the command line arguments
                Arguments.ParseCommandLine(e.Arguments, Current);

                if (Arguments.CheckOption("Shutdown"))
                {
                    _Logger.Info("Shutdown was requested");
                    if (!e.IsInFirstRun)
                    {
                        BitLockerStatusWatcher.AppExit = true;
                        Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Current.Shutdown();
                        }));
                    }

                    e.Cancel = true;
                    return;
                }

                if (this.SetClassicArguments())
                {
                    Current.IsNotification = true;
                }
                else
                {
                    _Logger.Info("Invalid Command Line Argument");
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                e.Cancel = true;
            }
        }

        private void ProcessUniversalNotificationBeforeWindowCreation(SingleInstanceEventArgs e)
        {
            if (!Current.IsNotification 
                || !Current.Universal)
            {
                return;
            }

            try
            {
                ActionArgument action = ArgumentHelper.GetActionArgument(e.Arguments);

#if WINRT
                var factory = new ToastPathHandlerFactory.DCUCentennialProvider();

                switch (action)
                {
                    case ActionArgument.Create:
                        e.Cancel = (bool)factory.Create(ArgumentHelper.GetNotificationType(e.Arguments).ToString());
                        break;

                    case ActionArgument.Execute:
                        e.Cancel = (bool)factory.Execute(ArgumentHelper.GetToastType(e.Arguments).ToString(), ArgumentHelper.GetNotificationExecuteType(e.Arguments).ToString());
                        break;

                    case ActionArgument.Recreate:
                        string reCreateToastXML = ArgumentHelper.GetReCreateNotificationXml(e.Arguments);
                        e.Cancel = (bool)factory.ReCreate(reCreateToastXML);
                        break;
                    default:
                        e.Cancel = true;
                        break;
                }
#else
                e.Cancel = true;
#endif
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                e.Cancel = true;
                return;
            }
        }

        private void PostWindowCreationProcessing(SingleInstanceEventArgs e)
        {
            // Not being invoked from scheduled task.
            var viewModel = new ToastResultViewModel();
            if (!Current.Universal && Current.IsNotification)
            {
                if (!CanCreateToast())
                {
                    string mesg = (bool)Settings.Schedule.DisableNotification && !IsMandatoryToasts() ? "Notifications are disabled" : "GUI is active";
                    _Logger.Info(mesg + ". No need to create pop-up");
                    return;
                }
                    
                try
                {
                    _Logger.Info("Service Calls starts to get the available number of updates");

                    // Step 2: Check the Command Line Argument Values and call methods for furher processing.
                    if (Current.NewUpdatesToDownload || Current.NewUpdatesReadyToApply || Current.NewUpdatesReadyToApplyDeferredNotification || Current.MeteredConnection || Current.FirstScanAfterOOBE)
                    {
                        _Logger.Info("Service Calls starts to get the available number of updates");

                        //Step 4: Get the Updates count from recent scan results from the service
                        viewModel.GetApplicableUpdates();
                        int availableUpdates = viewModel.UpdateCount;
                        _Logger.Info(string.Format("Total number of available updates with all filters applied (including power adapter status):{0}", availableUpdates));
                        if (availableUpdates > 0)
                        {
                            //Step 5: Create type of Toast Notification
                            _Logger.Info(string.Format("Service Completes with the available number of updates: {0}", availableUpdates));
                            this.StateOperationNotification(availableUpdates, null, viewModel.isBiosUpdateAvailable);
                        }
                        else
                        {
                            _Logger.Info("The Service Failed to return any available updates");
                            e.Cancel = true;
                        }
                    }
                    else if (Current.UpdatesApplied || Current.SystemRebootScheduled || Current.UpdatesAppliedRequiresReboot || Current.BiosUpdatesRequiresReboot || Current.SystemRestartDeferralScheduled)
                    {
                        _Logger.Info("Application Operation State");
                        this.StateOperationNotification(0);
                    }
                    else if (Current.CustomNotificationScheduled)
                    {
                        CustomNotificationXML result = viewModel.GetCustomNotificationDetails();
                        if (result != null)
                        {
                            _Logger.Info("Application Operation State");
                            this.StateOperationNotification(0, result, false);
                        }
                        else
                        {
                            _Logger.Info("Custom notification content is null.");
                            e.Cancel = true;
                        }
                    }
                    else
                    {
                        _Logger.Info("Invalid Command Line Argument");
                        e.Cancel = true;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                    e.Cancel = true;
                    return;
                }
            }
            else if (!e.IsInFirstRun && !Current.IsNotification) // Started from other?
            {
                _Logger.Info("No Arguments present so show the main window.");
                CanShowMainWindow = true;

                Current.Dispatcher.Invoke(new Action(() =>
                {
                    CloseExistingToast();

                    if (Current.MainWindow != null && Current.MainWindow is MainWindow)
                    {
                        if (MVVOperatingMode.ShowGUI != false)
                        {
                            _Logger.Info("Showing the main window");
                            Current.MainWindow.Topmost = true;
                            Current.MainWindow.WindowState = WindowState.Normal;
                            Current.MainWindow.Activate();
                            Current.MainWindow.Show();
                            //  Ensure the window on sent to the top
                            WinApi.SetForegroundWindow(new WindowInteropHelper(Current.MainWindow).Handle);
                        }
                        else
                        {
                            _Logger.Warn("The main Window was not defined");
                        }
                    }
                    else
                    {
                        _Logger.Warn("The main Window was not defined");
                    }
                }));
            }
        }

        /// <summary>
        /// Handles the ProcessArguments event of the SingleInstance control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SingleInstanceEventArgs" /> instance containing the event data.</param>
        private void SingleInstance_ProcessArguments(object sender, SingleInstanceEventArgs e)
        {   
            this.ProcessUniversalNotificationBeforeWindowCreation(e);
            if (e.Cancel)
            {
                return;
            }

            // do not open a popup notification for dcu-cli.
            if (Current.SystemTrayIcon != null && e.Arguments.Contains("dcu-cli"))
            {
                return;
            }

            this.PostWindowCreationProcessing(e);
        }

        // Sets toast notification and updatestatus when a state exists with no error.
        private void StateOperationNotification(int availableUpdates = 0, CustomNotificationXML customNotificationXML = null, bool isBiosUpdateAvailable = false)
        {
            if (Current.NewUpdatesToDownload)
            {
                if (availableUpdates > 0)
                {
                    // Display a custom notifiction (not using Windows Toast) if UpdatesToDownload are present
                    Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PopupNotificationReady(availableUpdates, SINGLEDOWNLOADAVAILABLE, MULTIPLEDOWNLOADAVAILABLE, DOWNLOADPOPUPBUTTONTEXT, new TrayElements.ToasterUpdatesReady());
                    }));
                }
            }
            else if (Current.NewUpdatesReadyToApply)
            {
                if (availableUpdates > 0)
                {
                    // Display a custom notifiction (not using Windows Toast) if UpdatesReadyToApply are present
                    Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (isBiosUpdateAvailable)
                        {
                            string msg = string.Format((string)Application.Current.FindResource(BIOSREBOOTREQUIRED));
                            PopupNotificationReady(availableUpdates, SINGLEINSTALLAVAILABLE, MULTIPLEINSTALLAVAILABLE, INSTALLPOPUPBUTTONTEXT, new TrayElements.ToasterUpdatesReady(), null, null, msg);
                        }
                        else
                        {
                            PopupNotificationReady(availableUpdates, SINGLEINSTALLAVAILABLE, MULTIPLEINSTALLAVAILABLE, INSTALLPOPUPBUTTONTEXT, new TrayElements.ToasterUpdatesReady());
                        }
                    }));
                }
            }
            else if (Current.NewUpdatesReadyToApplyDeferredNotification)
            {
                if (availableUpdates > 0)
                {
                    ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(
                     new RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service")));

                    // Display a custom notifiction (not using Windows Toast) if UpdatesReadyToApply are present
                    Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ConfigValue<string> maxInstallTime = ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime;
                        ConfigValue<int> deferralIntervalInDays = ServiceCfg.UpdateScheduler.DeferralInstallInterval;

                        List<DateTime> deferralNotificationTime = (string)ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp != string.Empty ? Json.Deserialize<List<DateTime>>((string)ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp) : new List<DateTime>();
                        if (deferralNotificationTime == null)
                        {
                            _Logger.Error("Invalid values of deferral intervals/deferral count cannot generate the toast notifications");
                            return;
                        }
                        if (deferralNotificationTime.Count < 1)
                        {
                            this.PopupNotificationReadyDeferralUpdates(availableUpdates, SINGLEINSTALLAVAILABLE, DEFERINSTALLPOPUPBUTTONTEXT, new TrayElements.ToasterUpdatesReady(), null, maxInstallTime, deferralNotificationTime);
                        }
                        else
                        {
                            this.PopupNotificationReadyDeferralUpdates(availableUpdates, SINGLEINSTALLAVAILABLE, DEFERINSTALLPOPUPBUTTONTEXT, new TrayElements.ToasterUpdatesReady(), null, maxInstallTime, deferralNotificationTime);
                        }
                    }));
                }
            }
            else if (Current.SystemRebootScheduled)
            {
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    DateTime idealRebootTime = DateTime.Now.AddMinutes(5);

                    string msgForApplicationOperation = string.Format(LoadResource<string>(SYSTEMRESTARTMESSAGE), idealRebootTime.ToString(@"MM/dd HH:mm", CultureInfo.InvariantCulture)) ?? "";

                    this.PopupNotificationReadyForApplicationOperation(msgForApplicationOperation, SYSTEMRESTARTNOWBUTTONTEXT, string.Empty, new TrayElements.ToasterUpdatesReady(), true);

                }));
            }
            else if (Current.FirstScanAfterOOBE)
            {
                // Display a custom notification (not using Windows Toast) if UpdatesToDownload are present
                if (availableUpdates > 0)
                {
                    Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PopupNotificationReady(availableUpdates, SINGLEINSTALLAVAILABLE, MULTIPLEINSTALLAVAILABLE, INSTALLPOPUPBUTTONTEXT, new TrayElements.ToasterUpdatesReady());
                    }));
                }
            }
            else if (Current.MeteredConnection)
            {
                if (availableUpdates > 0)
                {
                    // Display a custom notifiction (not using Windows Toast) if UpdatesReadyToApply are present
                    Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PopupNotificationReady(availableUpdates, SINGLEDOWNLOADAVAILABLE, MULTIPLEDOWNLOADAVAILABLE, DOWNLOADPOPUPBUTTONTEXT, new TrayElements.ToasterUpdatesReady());
                    }));
                }
            }
            else if (Current.UpdatesApplied)
            {
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.PopupNotificationReadyForApplicationOperation(SYSTEMUPDATESAPPLIEDTEXT, string.Empty, OKBUTTONTEXT, new TrayElements.ToasterUpdatesReady());
                }));
            }
            else if (Current.UpdatesAppliedRequiresReboot)
            {
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.PopupNotificationReadyForApplicationOperation(SYSTEMREBOOTMESSAGE, SYSTEMREBOOTTEXT, CLOSEBUTTONTEXT, new TrayElements.ToasterUpdatesReady());
                }));
            }
            else if (Current.SystemRestartDeferralScheduled)
            {
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    int restartRemaining = RestartDeferRemaining(out string rebootTime);
                    string msg = string.Empty;
                    if (restartRemaining == 0)
                    {
                        msg = string.Format(LoadResource<string>(SYSTEMRESTARTMESSAGE), rebootTime) + "\n" + string.Format(LoadResource<string>(SYSTEMDEFERRALSREMAININGMESSAGE), restartRemaining);
                        this.PopupNotificationReadyForApplicationOperation(msg, SYSTEMRESTARTNOWBUTTONTEXT, string.Empty, new TrayElements.ToasterUpdatesReady(), true);
                    }
                    else
                    {
                        msg = string.Format(LoadResource<string>(SYSTEMRESTARTMESSAGE), rebootTime) + "\n" + string.Format(LoadResource<string>(SYSTEMDEFERREDNOTIFICATIONMESSAGE), restartRemaining, Settings.Schedule.DeferRestartInterval);
                        this.PopupNotificationReadyForApplicationOperation(msg, SYSTEMRESTARTBUTTONTEXT, REMINDMELATERBUTTONTEXT, new TrayElements.ToasterUpdatesReady(), true);
                    }
                }));
            }
            else if (Current.BiosUpdatesRequiresReboot)
            {
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.PopupNotificationReadyForApplicationOperation(SYSTEMREBOOTMESSAGE, SYSTEMREBOOTTEXT, CLOSEBUTTONTEXT, new TrayElements.ToasterUpdatesReady());
                }));
            }
            else if (Current.CustomNotificationScheduled)
            {
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.ToastDispatchForCustomNotification(customNotificationXML, new TrayElements.ToasterCustomNotification());
                }));
            }
        }

        /// <summary>
        /// Checks whether the pop up has to be created.
        /// </summary>
        /// <returns>Returns true if pop up can be created.</returns>
        public static bool CanCreateToast()
        {
            if (SingleInstance.CliIsRunningAsAnotherProcess())
            {
                _Logger.Debug("The application dcu-cli is running, toast should not be displayed");
                return false;
            }

            // Do not create toasts if user has disabled them unless they are mandatory.
            if ((bool)Settings.Schedule.DisableNotification && !Current.Universal && !IsMandatoryToasts())
            {
                _Logger.Info("The notifications are restricted by the operator, toast should not be displayed");
                bool guiActive = false;
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    guiActive = Current.MainWindow is MainWindow && Current.MainWindow.IsVisible;
                }));

                if (!guiActive)
                {
                    Current.Shutdown((int)ExitCode.Normal);
                }

                return false;
            }

            bool canCreateToast = false;
            Current.Dispatcher.Invoke(new Action(() =>
            {
                var mainWindow = Current.MainWindow;

                if (Current.Universal && mainWindow == null)
                {
                    canCreateToast = true;
                    return; // Go on and create the toast
                }

                if (mainWindow == null || !(mainWindow is MainWindow))
                {
                    _Logger.Error("Unable to display toast notification because the app does not have a main window");
                    return;
                }

                canCreateToast = !mainWindow.IsVisible
                                       || mainWindow.WindowState == WindowState.Minimized;
            }));

            _Logger.Debug(string.Format("CanCreateToast returns {0}", canCreateToast));
            return canCreateToast;
        }

        public static bool IsMandatoryToasts(string toastName = null)
        {
            bool IsMandatory = false;
            if (App.Current.SystemRebootScheduled || App.Current.SystemRestartDeferralScheduled || string.Equals(toastName, "SystemRebootScheduled") || string.Equals(toastName, "SystemRestartDeferralScheduled"))
            {
                IsMandatory = true;

                if (App.Current.SystemRestartDeferralScheduled || string.Equals(toastName, "SystemRestartDeferralScheduled"))
                {
                    if ((RestartDeferRemaining(out _)) != 0)
                    {
                        IsMandatory = false;
                    }
                }
            }
            return IsMandatory;
        }

        public static int RestartDeferRemaining(out string rebootTime)
        {
            _Logger.Info("instantiating Registry Access For toast.");

            ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(
            new RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service")));

            int restartRemaining = (int)ServiceCfg.UpdateScheduler.RestartDeferralRemaining;
            rebootTime = ServiceCfg.UpdateScheduler.MaximumDeferralRestartTime;

            return restartRemaining;
        }

        /// <summary>
        /// Called when the service sends a state change event indicationg updates are available
        /// to apply later.
        /// </summary>
        /// <param name="availableUpdatesFromService">the available updates from the service</param>
        /// <param name="toastMessageSingle">The single toast message</param>
        /// <param name="toastMessageMultiple">The multiple toast message.</param>
        /// <param name="UpdateButtontext">The main text of the button, i.e. Download Now or Install Now</param>
        private void PopupNotificationReady(int availableUpdatesFromService, string toastMessageSingle, string toastMessageMultiple, string UpdateButtontext, TrayElements.ToasterUpdatesReady toasterUpdateReady, string OkButtonText = null, string updateTime = null, string toastMessageForBiosRebootRequired = null)
        {
            if (availableUpdatesFromService > 0)
            {
                if (Settings.Schedule.AutomationMode == Constants.AutomationModes.Advance && Settings.Schedule.DeferUpdate != Constants.DeferUpdateOption.None)
                {
                    // If singular update is available to install
                    if (availableUpdatesFromService == 1)
                    {
                        toasterUpdateReady.Message = string.Format(LoadResource<string>(toastMessageSingle), availableUpdatesFromService.ToString(), updateTime);
                    }
                    else
                    {
                        toasterUpdateReady.Message = string.Format(LoadResource<string>(toastMessageMultiple), availableUpdatesFromService.ToString(), updateTime);
                    }
                }
                else
                {
                    // If singular update is available to install
                    if (availableUpdatesFromService == 1)
                    {
                        toasterUpdateReady.Message = ResourceLookUps.LoadResource<string>(toastMessageSingle, Current) + "\n" + toastMessageForBiosRebootRequired;
                    }
                    else
                    {
                        toasterUpdateReady.Message = string.Format(LoadResource<string>(toastMessageMultiple), availableUpdatesFromService) + "\n" + toastMessageForBiosRebootRequired;
                    }
                }
            }
            else
            {
                DateTime lastCheck = DateTime.Now;
                new InstanceHandler(App.AppInfo).ExecuteClient(T =>
                {
                    lastCheck = T.GetLastCheck();
                }, throwException: false);

                toasterUpdateReady.Message = string.Format(ResourceLookUps.LoadResource<string>("localAppStatusUpToDate", Application.Current), lastCheck.ToShortDateString());
                toasterUpdateReady.ViewDetails.Visibility = Visibility.Hidden;
            }

            if (Settings.Schedule.AutomationMode == Constants.AutomationModes.Advance && Settings.Schedule.DeferUpdate != Constants.DeferUpdateOption.None)
            {
                this.ToastDispatchDeferUpdates(UpdateButtontext, toasterUpdateReady, OkButtonText);
            }
            else
            {
                this.ToastDispatch(UpdateButtontext, toasterUpdateReady);
            }
        }

        /// <summary>
        /// Creates the pop-up for deferring updates
        /// </summary>
        /// <param name="UpdateButtontext">The main text of the button, i.e. Download Now or Install Now</param>
        /// <param name="toasterUpdateReady">Object of ToasterUpdatesReady</param>
        /// <param name="OkButtonText">Text for the Ok button</param>
        private void ToastDispatchDeferUpdates(string UpdateButtontext, TrayElements.ToasterUpdatesReady toasterUpdateReady, string OkButtonText)
        {
            CloseExistingToast();
            if (UpdateButtontext.Equals(DEFERINSTALLPOPUPBUTTONTEXT) && OkButtonText.Equals(string.Empty))
            {
                toasterUpdateReady.buttonStack.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                toasterUpdateReady.RemindlaterButtonText.Visibility = System.Windows.Visibility.Collapsed;
                toasterUpdateReady.RemindLaterButton.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(UpdateButtontext))
            {
                toasterUpdateReady.UpdateButtonText.Text = ResourceLookUps.LoadResource<string>(UpdateButtontext, Current);
            }

            toasterUpdateReady.BalloonIcon = BALLOONICON;
            Current.SystemTrayIcon = new SysTrayIcon();

            System.Action callCustomNotificationOnUIThread = new Action(() =>
            {
                Current.SystemTrayIcon.ShowCustomBalloon(toasterUpdateReady, System.Windows.Controls.Primitives.PopupAnimation.Slide, null);
            });
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, callCustomNotificationOnUIThread);
        }

        /// <summary>
        /// Creates the toast pop-up
        /// </summary>
        /// <param name="UpdateButtontext">The main text of the button, i.e. Download Now or Install Now</param>
        /// <param name="toasterUpdateReady">Object of ToasterUpdatesReady</param>
        private void ToastDispatch(string UpdateButtontext, TrayElements.ToasterUpdatesReady toasterUpdateReady)
        {
            CloseExistingToast();
            if (!string.IsNullOrEmpty(UpdateButtontext))
            {
                toasterUpdateReady.UpdateButtonText.Text = ResourceLookUps.LoadResource<string>(UpdateButtontext, Current);
            }

            toasterUpdateReady.BalloonIcon = BALLOONICON;
            Current.SystemTrayIcon = new SysTrayIcon();

            System.Action callCustomNotificationOnUIThread = new Action(() =>
            {
                Current.SystemTrayIcon.ShowCustomBalloon(toasterUpdateReady, System.Windows.Controls.Primitives.PopupAnimation.Slide, null);
            });
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, callCustomNotificationOnUIThread);
        }

        private static void CloseExistingToast()
        {
            SysTrayIcon sysTrayIcon = Current.SystemTrayIcon;
            if (sysTrayIcon != null)
            {
                try
                {
                    sysTrayIcon.CloseBalloon();
                    sysTrayIcon.Close();
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    Current.SystemTrayIcon = null;
                }
            }
        }

        /// <summary>
        /// Called when the service sends a state change event indicationg updates are available
        /// to apply later.
        /// </summary>
        /// <param name="availableUpdatesFromService">the available updates from the service</param>
        /// <param name="toastMessageSingle">The single toast message</param>
        /// <param name="UpdateButtontext">The main text of the button, i.e. Download Now or Install Now</param>
        private void PopupNotificationReadyDeferralUpdates(int availableUpdatesFromService, string toastMessageSingle, string UpdateButtontext, TrayElements.ToasterUpdatesReady toasterUpdateReady, string OkButtonText = null, string updateTime = null, List<DateTime> deferralNotificationsTimestamp = null)
        {
            ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(
             new RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Service")));

            if (availableUpdatesFromService > 0)
            {
                toasterUpdateReady.MainMessage.MaxWidth = 300;
                if (deferralNotificationsTimestamp.Count < 1)
                {
                    toasterUpdateReady.Message = string.Format(LoadResource<string>("localReadyToInstallAdvanceDeferUpdates"), availableUpdatesFromService, updateTime) + "\n" + string.Format(LoadResource<string>("localSystemInstallDeferralRemaining"), deferralNotificationsTimestamp.Count);
                }
                else
                {
                    toasterUpdateReady.Message = string.Format(LoadResource<string>("localReadyToInstallAdvanceDeferUpdates"), availableUpdatesFromService, updateTime) + "\n" + string.Format(LoadResource<string>(SYSTEMDEFERREDNOTIFICATIONMESSAGE), deferralNotificationsTimestamp.Count, ServiceCfg.UpdateScheduler.DeferralInstallInterval);
                }
            }
            else
            {
                DateTime lastCheck = DateTime.Now;
                new InstanceHandler(App.AppInfo).ExecuteClient(T =>
                {
                    lastCheck = T.GetLastCheck();
                }, throwException: false);

                toasterUpdateReady.Message = string.Format(ResourceLookUps.LoadResource<string>("localAppStatusUpToDate", Application.Current), lastCheck.ToShortDateString());
                toasterUpdateReady.ViewDetails.Visibility = Visibility.Hidden;
            }

            if (deferralNotificationsTimestamp.Count < 1)
            {
                this.ToastDispatchDeferUpdates(UpdateButtontext, toasterUpdateReady, string.Empty);
            }
            else
            {
                this.ToastDispatch(UpdateButtontext, toasterUpdateReady);
            }
        }

        /// <summary>
        /// Called when the service sends a state change event indicationg updates are ready
        /// to reboot.
        /// </summary>
        /// <param name="applicationOperationMessage">The Application Operation message.</param> 
        /// <param name="toasterUpdateReady">The object to dispatch the final toast.</param>
        /// <param name="updateButtonText">The main text of the button i.e Reboot now</param>
        /// <param name="remindLaterButtonText">Text of the button after updation i.e Remind me later</param>
        private void PopupNotificationReadyForApplicationOperation(string applicationOperationMessage, string updateButtonText, string remindLaterButtonText, TrayElements.ToasterUpdatesReady toasterUpdateReady, bool isRebootTimePresent = false)
        {
            if (updateButtonText.Equals(string.Empty))
            {
                toasterUpdateReady.mainMessageStack.Orientation = System.Windows.Controls.Orientation.Vertical;
                toasterUpdateReady.mainMessageStack.MaxWidth = 400;
                toasterUpdateReady.UpdateButtonText.Visibility = System.Windows.Visibility.Collapsed;
                toasterUpdateReady.InstallNow.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (updateButtonText.Equals(SYSTEMREBOOTTEXT) || updateButtonText.Equals(SYSTEMRESTARTBUTTONTEXT) || updateButtonText.Equals(SYSTEMRESTARTNOWBUTTONTEXT))
            {
                toasterUpdateReady.mainMessageStack.Orientation = System.Windows.Controls.Orientation.Vertical;
                toasterUpdateReady.mainMessageStack.MaxWidth = 400;
                toasterUpdateReady.buttonStack.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }

            if (remindLaterButtonText.Equals(string.Empty))
            {
                toasterUpdateReady.RemindlaterButtonText.Visibility = System.Windows.Visibility.Collapsed;
                toasterUpdateReady.RemindLaterButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                toasterUpdateReady.RemindlaterButtonText.Text = ResourceLookUps.LoadResource<string>(remindLaterButtonText, Current);
            }

            if (isRebootTimePresent)
            {
                toasterUpdateReady.Message = applicationOperationMessage;
            }
            else
            {
                toasterUpdateReady.Message = ResourceLookUps.LoadResource<string>(applicationOperationMessage, Current);
            }

            toasterUpdateReady.ViewDetails.Visibility = Visibility.Collapsed;
            this.ToastDispatch(updateButtonText, toasterUpdateReady);
        }

        private void ToastDispatchForCustomNotification(CustomNotificationXML customNotificationXML, TrayElements.ToasterCustomNotification toasterCustomNotification)
        {
            toasterCustomNotification.Heading = customNotificationXML.heading;
            toasterCustomNotification.Message = customNotificationXML.body;

            CloseExistingToast();

            toasterCustomNotification.BalloonIcon = BALLOONICON;
            Current.SystemTrayIcon = new SysTrayIcon();

            System.Action callCustomNotificationOnUIThread = new Action(() =>
            {
                Current.SystemTrayIcon.ShowCustomBalloon(toasterCustomNotification, System.Windows.Controls.Primitives.PopupAnimation.Slide, null);
            });
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, callCustomNotificationOnUIThread);
        }

        /// <summary>loads the resource with respect to the resource id </summary>
        public static T LoadResource<T>(string resourceId)
        {
            return (T)Application.Current.FindResource(resourceId);
        }

        private void ShutDownSplash()
        {
            if (SplashWindow.ApplicationSplashWindow != null)
            {
                SplashWindow.ApplicationSplashWindow.SplashWindowLoadingCompleted();
                SplashWindow.ApplicationSplashWindow = null;
            }
        }

        /// <summary>
        /// Calls the splash.
        /// </summary>
        public void DisplaySplash()
        {
            SplashWindow.DisplaySplash();
        }

        /// <summary>
        /// Raises the System.Windows.Application.Exit event.
        /// </summary>
        /// <param name="e">A System.Windows.ExitEventArgs that contains the event data.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            BitLockerStatusWatcher.AppExit = true;

            // Cleanup all the state monitor instances in case we are the client.
            StateMonitorFactory.Dispose();

            base.OnExit(e);
            if (_SingleInstance != null)
            {
                if (_SingleInstance.IsFirstInstance)
                {
                    _Logger.Info("App Exit");
                }
                else
                {
                    _Logger.Debug("Headless App Exit");
                }

                _SingleInstance.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// InitializeComponent
        /// </summary>
        #region InitializeComponent

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;

            this.DispatcherUnhandledException += this.Application_DispatcherUnhandledException;

            System.Uri resourceLocater = new System.Uri("/ObveLia;component/app.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
        #endregion
    }
}
