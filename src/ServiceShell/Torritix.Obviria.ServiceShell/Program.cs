using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.ServiceShell
{
    /// <summary>
    /// Entry point of the service
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Entry point of the design service shell
        /// </summary>
        // Performance enhancement: Initialize a multidomain host policy assembly so that it can be shared across multiple application domains. 
        // For example, if the Main method shares the same code as module application domains, the performance impact will be tremendous!
        // For more details, see http://msdn.microsoft.com/en-us/library/9ze72d38.aspx
        [LoaderOptimizationAttribute(LoaderOptimization.MultiDomain)]
        public static void Main()
        {
            // Any failure during setup or while the service runs is logged as fatal here. Main
            // then returns instead of crashing.
            try
            {
                // Logging comes first so failures in every later step are recorded. The event log
                // and service start appenders are temporary and are removed once setup is done.
                ConfigureLogManager.DebugSetup();//sets up console output and debug output file appender for log.
                var rootAppender = ConfigureLogManager.EventLogSetUp();
                var serviceStartLogAppender = ConfigureLogManager.ServiceStartLogFileSetup(); //set up the ServiceStart specific log file. This log file is only for the duration of Installer execution. 
                // Default configuration values must be in place before ConfigManager.Configure
                // reads settings.
                ConfigureConfiguration.Default(); //assigns things like servicename to the configuration parameters
                _Logger.Debug("----------------------------------------------------ServiceStart----------------------------------------------------"); //every service run should start with this to make easy to read debug log

                // With ADMX configured, settings keyed by ADMXSupportedAttribute are served from
                // the ADMX registry storage. Everything else still comes from the normal settings
                // storage.
                if (AdmxHelper.IsADMXConfigured) //decide HKLM key which we should read values
                {
                    var providers = new Dictionary<Type, ConfigProvider>()
                    {
                        // Precedence level (2)
                        // On a system where administrative templates are configured look up settings in the Administrative Template (ADMX) Machine hive
                        {typeof(ADMXSupportedAttribute), new CacheProvider(SettingsStorage.ADMXSettingsRegistryStorage)}
                    };

                    // ADMX is local-only and does not require a refresh. Custom folder path refresh happens in ConfigureConfiguration.Default and CustomRepositoryPathChanged events in Controller class.
                    ConfigManager.Configure(typeof(Settings), new CacheProvider(SettingsStorage.SettingsRegistryStorage), providers: providers);
                    _Logger.Debug("ADMX path is default now");
                }
                else
                {
                    ConfigManager.Configure(typeof(Settings), new CacheProvider(SettingsStorage.SettingsRegistryStorage), providers: null);
                    _Logger.Debug("ADMX path is not default now");
                }
                _Logger.Info("Initialized settings");
                _Logger.Debug("Service start");
                // First, we need to ensure that our root update service directory has the appropriate security descriptor.
                _Logger.Debug("Service securing root folder");
                #region EnsureRootFolderSecurity

                // The root folder is secured before registry keys and the main log file are
                // created. On failure, the throw lands in the catch below, so the service never
                // runs.
                if (!SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(FilePathUtility.UpdateServiceFullPath), true, true, _Logger, false))
                {
                    _Logger.Error("Failed to secure the directory tree " + FilePathUtility.UpdateServiceFullPath);
                    throw new Exception("Failed to Secure the service root folder");
                }

                //Add ACLs to grant access to catalogs for different Torritix clients
                SecureFileUtility.SetExplicitSecurity(FilePathUtility.ClientsPath, FilePathUtility.RootPath, false, _Logger);

                _Logger.Debug("ACL set successfully for clients folder with ProgramData as template");

                #endregion

            
                //Ensure registry files+keys are created and secured

                #region EnsureServiceRegistryKey

                RegistryStorage.CreateServiceRegistryKeys(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Service");
                _Logger.Debug(@"Service registry key created successfully HKLM\SOFTWARE\TORRITIX\UpdateService\Service");

                RegistryStorage.CreateServiceRegistryKeys(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Common");
                _Logger.Debug(@"Service registry key created successfully HKLM\SOFTWARE\TORRITIX\UpdateService\Common");

                #endregion

                //Now we can remove the ServiceStart Rolling Log file appender
                LogManager.RemoveAppender(typeof(Program).Assembly, serviceStartLogAppender);
                _Logger.Info("Removed ServiceStart rolling log file appender from " + FilePathUtility.ServiceStartLogPathName);
                // From here until LogFileSetup, only the appenders from DebugSetup still receive
                // messages.
                LogManager.RemoveAppender(typeof(Program).Assembly, rootAppender);
                _Logger.Info("Removed event viewer log file appender");
                // Now set up the service log rolling log file.
                _Logger.Debug("Service configure main log");
                #region EnsureServiceLogFileLogging
                {
                    // The main log file is only set up after its folder has been secured.
                    ConfigureLogManager.LogFileSetup();
                }

                #endregion

                // Written now so the securing results reach the main log, which did not exist when
                // securing ran.
                SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, FilePathUtility.UpdateServiceFullPath);

                // Registered only just before Run, so exceptions thrown during setup go to the
                // catch block instead.
                AppDomain.CurrentDomain.UnhandledException += MainAppDomain_UnhandledException;
                // Blocks until the service stops.
                ServiceBase.Run(new Main());
            }
            catch (Exception exception)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                _Logger.Fatal(exception.Message, exception);
            }
        }

        private static void MainAppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            // ExceptionObject need not be an Exception; other objects are not logged.
            var unhandledException = e.ExceptionObject as Exception;
            if (unhandledException != null)
            {
                _Logger.Fatal("Main Domain Unhandled Exception", unhandledException);
                _Logger.Fatal($"Exception: {unhandledException}");
            }
        }
        private static readonly ILog _Logger = LogManager.GetLogger(typeof (Program));
    }
}
