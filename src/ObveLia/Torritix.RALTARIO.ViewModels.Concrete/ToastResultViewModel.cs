/*
 * Handles the user's choice on an update toast. Assigning CommandId immediately runs a handler
 * that downloads or installs updates in the background, restarts the system, or brings the main
 * window forward on the right update page. Download and Install hand over to ViewDetails when the
 * main window is already visible. Otherwise they re-query applicable updates through
 * GetApplicableUpdates, which keeps the matching service packages in _availableUpdates and also
 * pushes the results into the shared UpdateViewModel. Service calls go through
 * ServiceAccessor.InstanceHandler and block on each task's Result on the dispatcher thread.
 * Handlers set ToastResult true when they act in the background or only dismiss the toast, and
 * false after bringing up the main window.
 */
namespace Torritix.RALTARIO.ViewModels.Concrete
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Interop;

    using Asimov.Configuration;
    using Asimov.Logger;
    using Asimov.Update;
    using Asimov.UpdateClient;
    using Asimov.UserSettings.Configuration;
    using Torritix.App.Core;
    using Torritix.App.Core.Utilities;
    using GUI.Core;
    using GUI.Core.Constants;
    using GUI.Core.Interop;

    using ViewModels.Extensions;
    using ViewModels.Interface;

    /// <summary>
    /// ToastResultViewModel
    /// </summary>
    public sealed class ToastResultViewModel : Clarity.MVVM.ViewModel, IToastResultViewModel
    {
        /// <summary>
        /// Service packages from the last GetApplicableUpdates call, shared with Download, Install
        /// and CanCreateToast. Null means that query threw; an empty list means it completed with
        /// nothing to offer.
        /// </summary>
        private List<TorritixUpdatePackageInfo> _availableUpdates;

        /// <summary>
        /// Field _logger of type ILog for logging purpose.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ToastResultViewModel));

        /// <summary>
        /// Gets or sets ToastName
        /// </summary>
        public string ToastName { get; set; }

        /// <summary>
        /// Assigning this property runs the matching toast action at once, so every assignment
        /// repeats the action, even when it assigns the same value again. The backing field starts
        /// empty, which matches no command.
        /// </summary>
        public string CommandId
        {
            get
            {
                return _commandId;
            }

            set
            {
                _commandId = value;
                ExecuteCommand();
            }
        }

        private string _commandId = string.Empty;

        /// <summary>
        /// Gets UpdateCount on Toast.
        /// </summary>
        public int UpdateCount { get; private set; }

        /// <summary>
        /// Gets or sets ToastResult
        /// </summary>
        public bool ToastResult { get; private set; }

        /// <summary>
        /// Gets or sets isBiosUpdateAvailable
        /// </summary>
        public bool isBiosUpdateAvailable { get; set; }

        /// <summary>
        /// Maps the command string to its handler; ids not listed here do nothing and leave
        /// ToastResult unchanged. This catch is the only guard for Restart, ShowGUIRestart,
        /// ShowUpdatesAppliedGUI and LaunchApp, which have no try of their own.
        /// </summary>
        private void ExecuteCommand()
        {
            try
            {
                switch (CommandId)
                {
                    case "Download":
                        Download();
                        break;

                    case "ViewDetail":
                        ViewDetails();
                        break;

                    case "Install":
                        Install();
                        break;

                    case "Restart":
                        Restart();
                        break;

                    case "ShowGUIRestart":
                        ShowGUIRestart();
                        break;

                    case "ShowUpdatesAppliedGUI":
                        ShowUpdatesAppliedGUI();
                        break;

                    case "AppLaunch":
                        LaunchApp();
                        break;

                    // These choices only dismiss the toast and mark ToastResult true, with no
                    // service call.
                    case "RemindLater":
                    case "OK":
                    case "Close":
                        ToastResult = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred.", ex);
            }
        }

        /// <summary>
        /// Only show detailed page when main window exists and visible.
        /// </summary>
        /// <returns>bool</returns>
        private bool ShouldViewDetails()
        {
            var mainWindow = App.Current.MainWindow as MainWindow;
            // A MainWindow that exists but is hidden gives false, so Download and Install then
            // carry on in the background instead.
            return mainWindow != null && mainWindow.IsVisible;
        }

        /// <summary>
        /// Initiate update download functionality
        /// </summary>
        public void Download()
        {
            try
            {
                // Set before the work, so the result stays true even if the download fails;
                // ViewDetails resets it to false when it takes over.
                ToastResult = true;

                // Dispatcher.Invoke is synchronous, so this call returns only after the whole
                // download flow finishes or fails.
                App.Current.Dispatcher.Invoke(() =>
                {
                    if (ShouldViewDetails())
                    {
                        ViewDetails();
                        return;
                    }

                    // Refreshes _availableUpdates. On failure it becomes null and the download is
                    // skipped, but an empty list still reaches the service call.
                    GetApplicableUpdates();

                    if (_availableUpdates != null)
                    {
                        CancellationToken downloadUpdateCancelToken = default(CancellationToken);
                        UpdatesDownloadResult downloadResult = null;
                        Asimov.Update.OperationProgress status = default(Asimov.Update.OperationProgress);
                        // Progress reports only feed the log, and status is not read anywhere
                        // else; for example, a Completion of 0.25 is logged as 25.
                        Action<Asimov.Update.OperationProgress> downloadProgressReportCallback = new Action<Asimov.Update.OperationProgress>((argument) =>
                        {
                            status = argument;
                            _logger.Info(string.Format("Download completion : {0}", status.Completion * 100));
                        });

                        var downloadUpdateProgress = new System.Progress<Asimov.Update.OperationProgress>();
                        downloadUpdateProgress.ProgressChanged += (sender, updatedStatus) =>
                        {
                            downloadProgressReportCallback(updatedStatus);
                        };

                        // The callback receives an UpdateClient from ExecuteClient. Waiting on
                        // Result blocks until the download task ends, and a faulted task surfaces
                        // as an exception caught below.
                        new ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClient(new Action<UpdateClient>((T) =>
                        {
                            downloadResult = T.DownloadUpdatesAsync(_availableUpdates, downloadUpdateCancelToken, downloadUpdateProgress).Result;
                        }));

                        _logger.Info("Updates are successfully downloaded");
                        // Reached only when the service call returned without throwing.
                        App.Current.CanShowMainWindow = false;
                    }
                });
            }
            catch (Exception exception)
            {
                _logger.Error("Error Occurred.", exception);
            }
        }

        /// <summary>
        /// Gets applicable updates from service, map it to subclass and adds the updates applicable to the category to list
        /// </summary>
        public void GetApplicableUpdates()
        {
            try
            {
                // Reads the filter criteria from the shared UpdateViewModel and writes results
                // back into it, so this query also changes the state that view model holds.
                IUpdateViewModel updateView = (App.Current.ViewModelLocator.UpdateViewModel);
                ExtendedApplicableUpdatesData applicableUpdates = null;
                CancellationToken determineUpdateCancelToken = default(CancellationToken);

                Asimov.Update.OperationProgress status = default(Asimov.Update.OperationProgress);
                Action<Asimov.Update.OperationProgress> determineProgressReportCallback = new Action<Asimov.Update.OperationProgress>((argument) =>
                {
                    status = argument;
                    _logger.Info(string.Format("Stage : {0} Completion {1}", status.Stage, status.Completion * 100));
                });
                var determineUpdateProgress = new System.Progress<Asimov.Update.OperationProgress>();
                determineUpdateProgress.ProgressChanged += (sender, updatedStatus) =>
                {
                    determineProgressReportCallback(updatedStatus);
                };

                new ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClient(new Action<UpdateClient>((T) =>
                {
                    applicableUpdates = T.GetApplicableUpdatesDataAsync(determineUpdateCancelToken, determineUpdateProgress, updateView.GetFilterCriteria()).Result;
                }));

                ScanUtil.LogExtendedScanResults(applicableUpdates, null);
                var filteredUpdates = new List<TorritixUpdatePackageInfo>();

                // With no result or no PdkUpdates, the view model is left as it is, and
                // _availableUpdates ends as an empty list with UpdateCount 0.
                if (applicableUpdates != null && applicableUpdates.PdkUpdates != null)
                {
                    updateView.Activity = ActivityState.DetermineUpdates;
                    updateView.UpdatesFromService = applicableUpdates.PdkUpdates;

                    // After DetermineUpdates_Complete gets the mapped service list,
                    // AvailableUpdates is read back and each entry is matched to its service
                    // package by comparing identifiers as strings. Example: if AvailableUpdates
                    // holds 2 entries, filteredUpdates gets those 2 packages in the same order and
                    // UpdateCount becomes 2, however many PdkUpdates the service returned.
                    updateView.DetermineUpdates_Complete(updateView.MapComponentInfoList(applicableUpdates.PdkUpdates), true);
                    updateView.AvailableUpdates.ToComponentInfo(true).ForEach((update) =>
                    {
                        filteredUpdates.Add(applicableUpdates.PdkUpdates.Find((serviceUpdate) => update.SoftwareComponent.Identifier == serviceUpdate.Identifier.ToString()));
                    });
                }

                _availableUpdates = filteredUpdates;
                UpdateCount = _availableUpdates.Count();
                // True when at least one kept package has ComponentType Bios.
                isBiosUpdateAvailable = _availableUpdates.Any((update) => update.ComponentType == ComponentType.Bios);
            }
            catch (Exception exception)
            {
                _logger.Error("Error Occurred.", exception);
                // Null, unlike the empty list left by an empty result, tells callers that the
                // query failed.
                _availableUpdates = null;
            }
        }

        /// <summary>
        /// Redirect the application to View Details section
        /// </summary>
        private void ViewDetails()
        {
            // Fetched outside the try so that the catch can reset its Activity and State.
            var updateView = App.Current.ViewModelLocator.UpdateViewModel;

            try
            {
                App.Current.CanShowMainWindow = true;

                App.Current.Dispatcher.Invoke(() =>
                {
                    if (App.Current.MainWindow is MainWindow)
                    {
                        _logger.Info("Main Window  : Not null");
                        // The update state is converted to GUIVisualState by name, so an unmatched
                        // name makes Enum.Parse throw and falls to the catch. The comparison uses
                        // the numeric order of GUIVisualState: any state declared before
                        // UpdatesGotDetermined triggers a fresh check for updates, and later
                        // states are left alone.
                        GUIVisualState nextState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateView.State.ToString());

                        if (nextState < GUIVisualState.UpdatesGotDetermined)
                        {
                            _logger.Info("Current visual state " + nextState + " is not valid for toast.");
                            App.Current.ViewModelLocator.UpdateViewModel.CheckForUpdatesCommand.Execute(null);
                        }
                        else
                        {
                            _logger.Info("Current visual state " + nextState + " is updated state than toast.");
                        }
                    }
                    else
                    {
                        // With no MainWindow yet, a splash is shown and a new window is created;
                        // the check for updates waits for that window's Loaded event.
                        App.Current.DisplaySplash();
                        App.Current.MainWindow = new MainWindow();
                        App.Current.MainWindow.Loaded += MainWindowLoaded;
                    }
                });

                // Runs after the dispatcher block, so a window just created above is also brought
                // forward; ToastResult false marks that the main window took over.
                ShowMainWindow();
                ToastResult = false;
            }
            catch (Exception exception)
            {
                _logger.Error("Error Occurred", exception);
                // On failure the view model is set to Standby with ApplyUpdatesInProgress as its
                // state, and the window stays allowed to show.
                updateView.Activity = ActivityState.Standby;
                updateView.State = GUIUpdateProcessState.ApplyUpdatesInProgress;
                App.Current.CanShowMainWindow = true;
            }
        }

        /// <summary>
        /// Just refresh updates page for mainWindow loaded manually by toast view detail.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="arguments">RoutedEventArgs</param>
        private void MainWindowLoaded(object sender, RoutedEventArgs arguments)
        {
            // Unsubscribes first, so the refresh runs only on this window's first Loaded event.
            App.Current.MainWindow.Loaded -= MainWindowLoaded;
            App.Current.ViewModelLocator.UpdateViewModel.CheckForUpdatesCommand.Execute(null);
        }

        /// <summary>
        /// Initate update install functionality
        /// </summary>
        public void Install()
        {
            try
            {
                ToastResult = true;

                _logger.Info("Toast Command Status : Installing Updates");

                App.Current.Dispatcher.Invoke(() =>
                {
                    if (ShouldViewDetails())
                    {
                        ViewDetails();
                        return;
                    }

                    GetApplicableUpdates();

                    if (_availableUpdates != null)
                    {
                        CancellationToken installUpdateCancelToken = default(CancellationToken);
                        // autoReboot stays false, so neither apply call below asks the service to
                        // reboot.
                        bool autoReboot = false;
                        ExtendedUpdatesApplyResult applyResult = null;
                        Asimov.Update.OperationProgress status = default(Asimov.Update.OperationProgress);
                        Action<Asimov.Update.OperationProgress> installProgressReportCallback = new Action<Asimov.Update.OperationProgress>((argument) =>
                        {
                            status = argument;
                            _logger.Info(string.Format("Stage : {0}", status.Stage));
                        });
                        var installUpdateProgress = new System.Progress<Asimov.Update.OperationProgress>();
                        installUpdateProgress.ProgressChanged += (sender, updatedStatus) =>
                        {
                            installProgressReportCallback(updatedStatus);
                        };

                        new ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClient(new Action<UpdateClient>((T) =>
                        {
                            // When scheduling runs on a timer with restart deferral on, the apply
                            // call carries IS_SCHEDULED_ACTION set to true in its parameter
                            // dictionary; otherwise it uses the shorter overload.
                            if (Settings.Schedule.AutomationMode == Constants.AutomationModes.Timer && Settings.Schedule.SystemRestartDeferral)
                            {
                                Dictionary<string, object> parameters = new Dictionary<string, object>();
                                parameters.Add("IS_SCHEDULED_ACTION", true);
                                applyResult = T.ApplyUpdatesAsync(_availableUpdates, installUpdateCancelToken, autoReboot, installUpdateProgress, null, null, parameters).Result;
                            }
                            else
                            {
                                applyResult = T.ApplyUpdatesAsync(_availableUpdates, installUpdateCancelToken, autoReboot, installUpdateProgress).Result;
                            }
                        }));

                        _logger.Info("Updates are successfully Installed");
                        App.Current.CanShowMainWindow = false;
                    }
                });
            }
            catch (Exception exception)
            {
                _logger.Error("Error Occurred.", exception);
            }
        }

        /// <summary>
        /// Initate restart functionality
        /// </summary>
        private void Restart()
        {
            // The service state decides whether a reboot is pending. If none is, the toast is only
            // dismissed and nothing restarts; ToastResult is true on both paths.
            var StateMonitor = StateMonitorFactory.CreateClientInstance();

            if (!ServiceStateMonitor.IsRebootNeeded(StateMonitor.CurrentServiceState))
            {
                _logger.Info(string.Format("Restart of system is requested but current service state is {0}. Not rebooting the system", StateMonitor.CurrentServiceState));
                ToastResult = true;
                return;
            }

            _logger.Info("Restarting system via toast.");
            ToastResult = true;
            App.Current.ViewModelLocator.UpdateViewModel.SystemRestartCommand.Execute(null);
        }

        /// <summary>
        /// Show GUI(in main window) for after restart toast
        /// </summary>
        private void ShowGUIRestart()
        {
            var updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

            App.Current.CanShowMainWindow = true;

            App.Current.Dispatcher.Invoke(() =>
            {
                // The return inside only leaves the dispatcher lambda, so ShowMainWindow still
                // runs when the GUI already shows SystemRebootSuccessful. An existing window in
                // any other state keeps its state; only when no window exists is the reboot result
                // written into the view model before showing.
                if (App.Current.MainWindow is MainWindow)
                {
                    var nextState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
                    if (nextState == GUIVisualState.SystemRebootSuccessful)
                    {
                        _logger.Info("GUI already updated.");
                        return;
                    }
                }
                else
                {
                    updateViewModel.State = GUIUpdateProcessState.SystemRebootSuccessful;
                    updateViewModel.UpdateResult = new ViewModels.Extensions.UpdateResult(0, 0, 0, true, 0);
                }
            });

            ShowMainWindow();
            ToastResult = false;
        }

        /// <summary>
        /// Show GUI(in main window) for viewing the updates applied toast
        /// </summary>
        private void ShowUpdatesAppliedGUI()
        {
            var updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

            App.Current.CanShowMainWindow = true;

            App.Current.Dispatcher.Invoke(() =>
            {
                // Same pattern as ShowGUIRestart, for ApplyUpdatesSuccessful; the written
                // UpdateResult differs only in its fourth argument, false here.
                if (App.Current.MainWindow is MainWindow)
                {
                    var nextState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
                    if (nextState == GUIVisualState.ApplyUpdatesSuccessful)
                    {
                        _logger.Info("GUI already updated.");
                        return;
                    }
                }
                else
                {
                    updateViewModel.State = GUIUpdateProcessState.ApplyUpdatesSuccessful;
                    updateViewModel.UpdateResult = new ViewModels.Extensions.UpdateResult(0, 0, 0, false, 0);
                }
            });

            ShowMainWindow();
            ToastResult = false;
        }

        private void ShowMainWindow()
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                // Does nothing unless the application's MainWindow is a MainWindow, so it never
                // creates one. Show runs before the handle is read because WindowInteropHelper
                // gives a zero handle until the native window exists.
                if (App.Current.MainWindow is MainWindow)
                {
                    _logger.Info("Main Window  : Not null");
                    App.Current.MainWindow.Topmost = true;
                    App.Current.MainWindow.WindowState = WindowState.Normal;
                    App.Current.MainWindow.Activate();
                    App.Current.MainWindow.Show();
                    WinApi.SetForegroundWindow(new WindowInteropHelper(App.Current.MainWindow).Handle);
                }
            });
        }

        /// <summary>
        /// Initiate launch app functionality
        /// </summary>
        private void LaunchApp()
        {
            // Leaves ToastResult unchanged, and when no MainWindow exists yet nothing is shown.
            App.Current.CanShowMainWindow = true;
            ShowMainWindow();
        }

        /// <summary>
        /// Used for deciding is it valid to create toast
        /// </summary>
        /// <returns></returns>
        public bool CanCreateToast()
        {
            try
            {
                // Runs the full query, so each call also refreshes _availableUpdates, UpdateCount,
                // isBiosUpdateAvailable and the shared UpdateViewModel. The result is true only
                // for a successful query with at least one package.
                GetApplicableUpdates();

                if (_availableUpdates != null)
                {
                    if (UpdateCount > 0)
                    {
                        return true;
                    }
                    else
                    {
                        _logger.Info("Cannot find any available update.");
                        return false;
                    }
                }
                else
                {
                    _logger.Info("Available update is null.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                return false;
            }
        }

        /// <summary>
        /// GetCustomNotificationDetails
        /// </summary>
        public CustomNotificationXML GetCustomNotificationDetails()
        {
            try
            {
                // Starts with a fresh instance that the client's result replaces; an exception
                // returns null instead.
                CustomNotificationXML customNotification = new CustomNotificationXML();
                new ServiceAccessor.InstanceHandler(App.ApplicationInfo).ExecuteClient(new Action<UpdateClient>((T) =>
                {
                    customNotification = T.GetCustomNotificationDetails();
                }));
                return customNotification;
            }
            catch (Exception exception)
            {
                _logger.Error("Error Occurred.", exception);
                return null;
            }
        }
    }
}
