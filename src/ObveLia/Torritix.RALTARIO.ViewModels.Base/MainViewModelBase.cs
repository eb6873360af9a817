/*
 * Backs the main window: it exposes the running assembly's version, a settings-button enable flag,
 * a lazily built settings command, static change notifications and an application error handler.
 * For interactive admin runs, the constructor hooks the main window's first render to show the
 * setup dialog once, when ADMX is not configured and the configuration asks for it. Launching
 * settings prepares a writable settings cache before building the modal settings view and starting
 * a new session on its tabs. Errors are shown on the UI thread, and global fatal errors end the
 * process with exit code 2.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.App.Core.Configuration;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Constants;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using static Torritix.RALTARIO.App;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// MainWindow view model base
    /// </summary>
    public class MainViewModelBase : ViewModel, IMainViewModel
    {
        private DelegateCommand _settingsCmd;

        public string Version
        {
            get
            {
                var ver = Assembly.GetExecutingAssembly().GetName().Version;
                return (String.Format("v {0}.{1}.{2}", ver.Major.ToString(), ver.Minor.ToString(), ver.Build.ToString()));
            }
        }

        /// <summary>
        /// update settings button enable
        /// </summary>
        private bool _isSettingsEnabled = !Current.ViewModelLocator.UpdateViewModel.IsUpdateOperationInProgress;
        /// <summary>
        /// The backing field starts as the opposite of the update view model's in-progress flag,
        /// read once when this instance is created. Later changes arrive only through the setter,
        /// which raises PropertyChanged by way of SetProperty.
        /// </summary>
        public bool IsSettingsEnabled
        {
            get { return _isSettingsEnabled; }
            set { SetProperty(ref _isSettingsEnabled, value); }
        }

        public event EventHandler OnSystemInventoryChanged;

        public MainViewModelBase()
        {
            // The render handler is attached only when the main window is a MainWindow, the run is
            // not unattended and the user is admin; in any other case the setup view is never
            // offered.
            if (Current.MainWindow is MainWindow win && !IsRunningUnattended && IsAdmin)
            {
                win.ContentRendered += MainWindow_ContentRendered;
            }
        }

        /// <summary>
		/// To show setup view when the main window is loaded completely
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // Unsubscribing first makes the setup check run on the first ContentRendered only.
            Current.MainWindow.ContentRendered -= MainWindow_ContentRendered;
            var ADMXConfigurationStatus = AdmxHelper.IsADMXConfigured;
            if (!ADMXConfigurationStatus)
            {
                var showSetupView = (bool)RALTARIOCfg.ShowSetupPopup;
                if (showSetupView)
                {
                    // The dialog is queued at Loaded priority instead of being opened inside the
                    // render handler, and the main window is focused before the modal dialog
                    // opens.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher?.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (Action)(() =>
                    {
                        Current.MainWindow?.Focus();

                        SetupView setupView = new SetupView();
                        setupView?.ShowDialog();
                    }));
                }
            }
            else
            {
                _logger.Info("Since, Admx is configured, hence skipping the ShowSetupPopup message.");
            }
        }

        /// <summary>
        /// Maintain OnApply failure settings selections
        /// </summary>
        #region OnApply failure settings
        public static event EventHandler OnDownloadFilterChanged;
        public static event EventHandler OnAdvancedDriverRestoreIsAvailableChanged;
        public static event EventHandler OnCatalogSourceChanged;
        #endregion

        public void SystemInventoryChanged(object sender)
        {
            // Each raise passes a new EventArgs, and nothing happens when there are no
            // subscribers. The other three events are static, so they are shared by every
            // instance.
            OnSystemInventoryChanged?.Invoke(sender, new EventArgs());
        }

        public static void DownloadFilterChanged(object sender)
        {
            OnDownloadFilterChanged?.Invoke(sender, new EventArgs());
        }

        /// <summary>
        /// Triggered when AdvancedDriverRestore View is changed.
        /// </summary>
        /// <param name="sender"></param>
        public static void AdvancedDriverRestoreIsAvailableChanged(object sender)
        {
            OnAdvancedDriverRestoreIsAvailableChanged?.Invoke(sender, new EventArgs());
        }
        public static void CatalogSourceChanged(object sender)
        {
            OnCatalogSourceChanged?.Invoke(sender, new EventArgs());
        }
        
        public ICommand SettingsCommand
        {
            get
            {
                // The command is created on the first get and then reused. CanLaunchSettings
                // always returns true, so the command itself never disables the button.
                _settingsCmd = _settingsCmd ?? (_settingsCmd = new DelegateCommand(DoLaunchSettings, CanLaunchSettings));
                return _settingsCmd;
            }
        }

        /// <summary>
        /// Open the settings popup
        /// </summary>
        public static void LaunchSettings()
        {
            DoLaunchSettings();
        }

        private static void DoLaunchSettings()
        {
            // Launching clears the unattended flag, then creates the settings cache and the
            // writable view before SettingsView and its tabs are constructed and sent
            // OnNewSession.
            IsRunningUnattended = false;
            Settings.CreateCache(false, nameof(SettingsView));
            Settings.CreateWritableView();
            SettingsView settingsView = new SettingsView();
            settingsView.biosTabView.OnNewSession();
            settingsView.generalTabView.proxyView.OnNewSession();
            Current.ViewModelLocator.SettingsViewModel.OnNewSession();

            // ShowDialog blocks the caller until the settings window closes.
            settingsView.ShowDialog();
        }

        private static bool CanLaunchSettings()
        {
            return true;
        }


        /// <summary>
        /// Maintain the application error handling
        /// </summary>
        #region Application Error Handling

        public void ApplicationError(ApplicationErrorType type = ApplicationErrorType.InternalOperation, bool alert = true)
        {
            // Invoke runs synchronously on the UI thread, so a caller on a background thread waits
            // until any message box is dismissed.
            Current.Dispatcher.Invoke(
                () =>
                {
                    try
                    {
                        // load the local message and display it if Alert, Shutdown if Fatal
                        string localLogMsg = LoadResource<string>(type.Equals(ApplicationErrorType.GlobalFatal) ? "localLogApplicationFatalError" : "localLogApplicationError");
                        
                        // A global fatal error always shows a box even when alert is false, and no
                        // box is shown when there is no main window.
                        if (alert || type.Equals(ApplicationErrorType.GlobalFatal))
                        {
                            if (Application.Current.MainWindow != null)
                            {
                                String errMsg = LoadResource<string>(type.Equals(ApplicationErrorType.GlobalFatal) ? "localFatalApplicationError" : "localApplicationActionError");
                                Torritix_MessageBox.Show(localLogMsg, errMsg, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Application Error exception", ex);
                    }
                    finally
                    {
                        // Shutdown sits in finally, so a fatal error still exits with code 2 if
                        // loading resources or showing the box throws; a failed shutdown is only
                        // logged.
                        if (type.Equals(ApplicationErrorType.GlobalFatal))
                        {
                            try
                            {
                                Current.Shutdown(2);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Application Error exception", ex);
                            }
                        }
                    }
                });
        }
        #endregion

        /// <summary>
        /// Logger
        /// </summary>
        #region Logger
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainViewModelBase));
        #endregion
    }
}
