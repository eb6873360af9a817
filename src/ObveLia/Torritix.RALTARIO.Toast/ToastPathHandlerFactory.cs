/*
 * Routes toast requests for the "dcu.centennial" schema to DCUCentennialProvider, whose methods
 * build, show, re-show and answer notifications. Create checks user settings and whether a toast
 * may be created. It then maps the notification name to a toast class, or builds a custom toast
 * with ToastContentBuilder. Execute writes a toast's name and command id into the toast result
 * view model and returns that view model's result. ReCreate shows saved toast XML again without a
 * popup, with a launch argument and possibly an expiry. One view model instance, fetched from the
 * running application when the provider is constructed, is shared by these calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Torritix.App.Core.Utilities;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.RequestHandler;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.CommandHandlers.Core;
using Torritix.Obviria.Update.ToastResultCommandHandlers;
using Torritix.RALTARIO.ViewModels;
using Torritix.RALTARIO.ViewModels.Helpers;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Extensions;
using Torritix.GUI.Core.Toast;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;
using ToastContent = Torritix.GUI.Core.Toast.ToastContent;

namespace Torritix.RALTARIO.Toast
{
    /// <summary>
    /// Implementation of IUriPathHandlerFactory that allows integration with scenario tests
    /// </summary>
    public sealed class ToastPathHandlerFactory : IUriPathHandlerFactory
    {
        /// <summary>
        /// Only the exact, case-sensitive schema "dcu.centennial" is served, by a UriPathHandler
        /// over DCUCentennialProvider. Any other value, including null, reaches the throw and
        /// raises ArgumentException naming the schema and this type.
        /// </summary>
        public IUriPathHandler GetUriPathHandler(string schema)
        {
            if (schema == @"dcu.centennial")
            {
                return new UriPathHandler<DCUCentennialProvider>();
            }

            throw new ArgumentException(@"'" + schema + @"' schema is not supported by '" + this.GetType().FullName + @"'");
        }

        /// <summary>
        /// Provides a list of UWP callable functions
        /// </summary>
        public class DCUCentennialProvider
        {
            /// <summary>
            /// Returns false in only two cases: a FirstScanAfterOOBE request, and deferral
            /// timestamps that deserialize to null. Every other path returns true, including
            /// disabled notifications, unknown names, requests skipped because a toast cannot be
            /// created, and caught errors in the custom branch. Branches that assign toast fall
            /// through to the single Show call after the if/else chain.
            /// </summary>
            public object Create(string notificationName)
            {
                ToastContent toast;
                string toastType = string.Empty;
                // Cleared before any check, so it ends up false on every path through Create,
                // whether or not a toast is shown.
                App.Current.CanShowMainWindow = false;

                _logger.Info("Toast Requested : " + notificationName);

                // The system notifier setting is read only for this log line; it does not affect
                // which branch runs.
                NotificationSetting setting = ToastNotificationManager.CreateToastNotifier().Setting;
                _logger.Info(String.Format("System notification setting is {0}", setting));
                // Disabling notifications in the schedule settings suppresses every name except
                // those App.IsMandatoryToasts accepts. Suppressed requests only log and reach the
                // final return true.
                if (Settings.Schedule.DisableNotification == true && !App.IsMandatoryToasts(notificationName))
                {
                    _logger.Info(@"Notifications are disabled. No need to create " + notificationName + @" toast");
                }
                else if (App.CanCreateToast())
                {
                    // Names are compared ignoring case with the invariant culture, so each branch
                    // matches its constant in any letter case.
                    if (string.Equals(notificationName, CustomNotificationName.CustomNotificationScheduled, StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            _logger.Info(@"Getting Custom Notification Scheduled toast content");
                            // A null result from the view model leaves nothing to show; the branch
                            // logs that and still returns true.
                            CustomNotificationXML customNotification = _toastResultViewModel.GetCustomNotificationDetails();
                            if (customNotification != null)
                            {
                                _logger.Info(@"Applying Custom Notification Scheduled toast format");
                                var content = new ToastContentBuilder();
                                content.SetToastScenario(ToastScenario.Alarm);
                                content.AddText(customNotification.heading, hintWrap: true, hintMaxLines: 2);
                                content.AddAppLogoOverride(new Uri("ms-appx:///Assets/Toast/app.ico"));
                                // Adds an empty text element between the heading and the body
                                // group that follows.
                                content.AddText("");
                                content.AddVisualChild(new AdaptiveGroup()
                                {
                                    Children = {
                                        new AdaptiveSubgroup()
                                        {
                                            Children = { new AdaptiveText()
                                            {
                                                Text = customNotification.body,
                                                HintStyle = AdaptiveTextStyle.CaptionSubtle,
                                                HintWrap = true,
                                                HintAlign = AdaptiveTextAlign.Left
                                            } }
                                        }
                                    }
                                });
                                // The single OK button carries the key "action" with the value
                                // "OK" in its arguments.
                                content.AddButton(new ToastButton()
                                    .SetContent(App.LoadResource<string>("localOKButton"))
                                    .AddArgument("action", "OK"));

                                // When the GUI is turned off in settings, a launch argument for a
                                // silent install of all updates is added. It is built from the
                                // toast XML as it stands at this point, before the argument itself
                                // is added. If GetToastContent yields null, the null-conditional
                                // passes null on to the argument builder.
                                if (Settings.General.ShowGUI == false)
                                {
                                    string uri = ArgumentHelper.BuildNotificationArgsString(Constants.Client.ClientProtocol, ActionArgument.SilentInstallAll, content.GetToastContent()?.GetContent());
                                    content.AddArgument(uri);
                                }

                                // Show runs inside the try, so a failure while displaying is
                                // logged by the catch rather than propagated to the caller.
                                content.Show();
                            }
                            else
                            {
                                _logger.Info(@"Custom notification content is null.");
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error(@"Error", e);
                        }
                        // Returning here skips the shared toast.Show call below, since this branch
                        // has already displayed its own content.
                        return true;
                    }
                    else if (string.Equals(notificationName, NewUpdates.NewUpdatesToDownload, StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(notificationName, NewUpdates.MeteredConnection, StringComparison.InvariantCultureIgnoreCase))
                    {
                        toastType = Constants.Toast.ToastName.DownloadReady;
                        // If were already trying to give the user a toast there is no need to give them a another toast
                        if (_toastResultViewModel.CanCreateToast())
                        {
                            // The download-ready and metered-connection names share this toast and
                            // differ only in the name passed through; the update count comes from
                            // the view model.
                            toast = new DownloadReadyToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName, _toastResultViewModel.UpdateCount);
                        }
                        else
                        {

                            // When the view model reports it cannot create a toast, nothing is
                            // shown and true is still returned.
                            return true;
                        }
                    }
                    else if (string.Equals(notificationName, NewUpdates.NewUpdatesReadyToApply, StringComparison.InvariantCultureIgnoreCase))
                    {
                        toastType = Constants.Toast.ToastName.InstallReady;
                        // If were already trying to give the user a toast there is no need to give them a another toast
                        if (_toastResultViewModel.CanCreateToast())
                        {
                            // chk for bios update avail tag
                            if (_toastResultViewModel.isBiosUpdateAvailable)
                            {


                                // With a BIOS update pending, the install toast gets a footer
                                // loaded from the localBiosRebootRequired resource; otherwise the
                                // overload without a footer is used.
                                string footerText = string.Format((string)Application.Current.FindResource("localBiosRebootRequired"));
                                toast = new InstallReadyToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName, _toastResultViewModel.UpdateCount, footerText);
                            }
                            else
                            {
                                toast = new InstallReadyToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName, _toastResultViewModel.UpdateCount);
                            }

                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (string.Equals(notificationName, NewUpdates.NewUpdatesReadyToApplyDeferredNotification, StringComparison.InvariantCultureIgnoreCase))
                    {
                        toastType = Constants.Toast.ToastName.InstallReady;
                        // If were already trying to give the user a toast there is no need to give them a another toast
                        if (_toastResultViewModel.CanCreateToast())
                        {
                            //Setting the Registry Access for Threshold and Interval to enable generation of toast
                            _logger.Info("instantiating Registry Access For toast.");
                            // ServiceCfg must be bound to this registry key before the three reads
                            // below, which take their values from it through a
                            // FirstReadLastWriteSelector over that single storage.
                            ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(new ConfigStorage[] { new RegistryStorage(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Service") }));
                            var MaxdeferTime = ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime;
                            var intervalBtwDeferrals = ServiceCfg.UpdateScheduler.DeferralInstallInterval;
                            // An empty timestamp setting becomes an empty list. Any other text is
                            // parsed as a JSON array of DateTime values; for example, two entries
                            // give Count 2.
                            var deferalTimeStamp = (string)ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp != string.Empty ? Json.Deserialize<List<DateTime>>((string)ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp) : new List<System.DateTime>();
                            // Empty intervals leads to an Exception.
                            if (deferalTimeStamp == null)
                            {
                                // Reached when deserialization yields null instead of a list. This
                                // is one of the two paths where Create returns false and shows no
                                // toast.
                                _logger.Error(@"Invalid values of deferral intervals/deferral count cannot generate the toast notifications");
                                return false;
                            }
                            if (deferalTimeStamp.Count < 1) //list of dates will be less than or equal to the deferral count.
                            {
                                // With no recorded deferral timestamps (Count 0), the forced
                                // install toast is chosen; one or more timestamps choose the
                                // deferred toast. Both receive the maximum deferral time and the
                                // count, so the count passed here is always 0.
                                toast = new InstallReadyForcedToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName, _toastResultViewModel.UpdateCount, MaxdeferTime, deferalTimeStamp.Count);
                            }
                            else
                            {

                                toast = new InstallReadyDeferredToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName, _toastResultViewModel.UpdateCount, MaxdeferTime, deferalTimeStamp.Count);
                            }

                        }
                        else
                        {
                            return true;
                        }

                    }
                    else if (string.Equals(notificationName, NewUpdates.RebootRequired, StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(notificationName, NewUpdates.UpdatesAppliedRequiresReboot, StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(notificationName, NewUpdates.BIOSUpdatedRequiresReboot, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Three reboot-related names share the RebootRequired toast, which, unlike
                        // the install toasts, gets no update count.
                        toastType = Constants.Toast.ToastName.RebootRequired;
                        toast = new RebootRequiredToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName);
                    }
                    else if (string.Equals(notificationName, NewUpdates.UpdatesApplied, StringComparison.InvariantCultureIgnoreCase))
                    {
                        toast = new UpdatesAppliedToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName);
                    }
                    else if (string.Equals(notificationName, NewUpdates.FirstScanAfterOOBE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // FirstScanAfterOOBE shows no toast. It sets the view model's command id
                        // to AppLaunch and returns false, one of Create's two false results.
                        _toastResultViewModel.CommandId = ApplyCommandId.AppLaunch;
                        return false;
                    }
                    else if (string.Equals(notificationName, NewUpdates.SystemRebootScheduled, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The restart time shown is local time five minutes ahead, formatted as
                        // month/day and 24-hour time with the invariant culture. At 14:58 it reads
                        // 15:03 with the current month and day, and at 23:58 it rolls to the next
                        // day at 00:03. No footer is passed.
                        DateTime rebootTime = DateTime.Now.AddMinutes(5);
                        toast = new PersistentRestartScheduledToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName, rebootTime.ToString("MM/dd HH:mm", CultureInfo.InvariantCulture), null);
                    }
                    else if (string.Equals(notificationName, NewUpdates.SystemRestartDeferralScheduled, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // App.RestartDeferRemaining returns the number of restart deferrals left
                        // and, through the out parameter, the restart time string shown on either
                        // toast.
                        var remaning = App.RestartDeferRemaining(out string restartTime);
                        string footerText = string.Empty;

                        // With zero deferrals left, the persistent toast is used, and its footer
                        // is the deferrals-remaining message formatted with 0. With any other
                        // count, the defer toast's footer is formatted with that count and the
                        // schedule's DeferRestartInterval, for example 2 and the interval value in
                        // its two placeholders.
                        if (remaning == 0)
                        {
                            footerText = string.Format(App.LoadResource<string>("localDeferralsRemainingMessage"), remaning);
                            toast = new PersistentRestartScheduledToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName, restartTime, footerText);
                        }
                        else
                        {
                            footerText = string.Format(App.LoadResource<string>("localDeferredNotificationMessage"), remaning, Settings.Schedule.DeferRestartInterval);

                            toast = new DeferRestartScheduledToast(App.ApplicationInfo.Name, Constants.Client.ClientProtocol, notificationName, restartTime, footerText);
                        }
                    }
                    else
                    {
                        // Names matching no branch return true without showing anything.
                        return true;
                    }
                    // Every branch that reaches this line has assigned toast; the others have
                    // already returned.
                    toast.Show();
                }
                else
                {
                    _logger.Info(@"GUI is active. No need to create " + toastType + @" toast");
                }

                return true;
            }

            /// <summary>
            /// Resolved from App.Current when the provider is constructed, so one provider instance
            /// keeps the same view model for Create, Execute and any later calls.
            /// </summary>
            private IToastResultViewModel _toastResultViewModel = App.Current.ViewModelLocator.ToastResultViewModel;
            private static readonly ILog _logger = LogManager.GetLogger(typeof(ToastPathHandlerFactory.DCUCentennialProvider));

            /// <summary>
            /// Both values are written to the shared view model before ToastResult is read, so the
            /// result is taken after the name and command id are in place. It is returned as object
            /// without conversion.
            /// </summary>
            public object Execute(string toastName, string commandId)
            {
                _toastResultViewModel.ToastName = toastName;
                _toastResultViewModel.CommandId = commandId;

                return _toastResultViewModel.ToastResult;
            }

            /// <summary>
            /// Method to recreate the toast notification after removing the respective component from access plugins.
            /// Recreates the toast if there are no other toast notification components in the access plugins folder.
            /// </summary>
            /// <param name="xmlDoc">Toast Notification XML</param>
            /// <returns>true if successful in recreating the toast otherwise, false.</returns>
            public object ReCreate(string xmlDoc)
            {
                // A null document shows nothing and still reports true.
                if (xmlDoc == null)
                {
                    return true;
                }

                App.Current.CanShowMainWindow = false;
                // The launch argument embeds the received XML together with the SilentInstallAll
                // action and becomes the toast's launch attribute, so activating the re-shown
                // toast carries that action.
                string uri = ArgumentHelper.BuildNotificationArgsString(Constants.Client.ClientProtocol, ActionArgument.SilentInstallAll, xmlDoc);
                ToastNotification toast = new ToastNotification(XmlHelper.AddLaunchAttributeToNotification(xmlDoc, uri));
                // SuppressPopup places the notification in the notification center without showing
                // it on screen.
                toast.SuppressPopup = true;
                // Get the launch arguments to get the launch time from the current command line arguments
                string[] launchArguments = SingleInstance.GetCommandLineArgs();
                // An expiry is applied only when the current command line carries the extended
                // launch-time argument; otherwise the toast gets no expiry.
                if (ArgumentHelper.IsLaunchTimeExtendedArgument(launchArguments))
                {
                    DateTime parsedLaunchTime = ArgumentHelper.GetLaunchTime(launchArguments);
                    TimeSpan difference = DateTime.Now - parsedLaunchTime;
                    // Keeps the toast alive until five minutes after launch. Launched 2 minutes
                    // ago, 3 minutes remain, so the toast expires 3 minutes from now. At 5 minutes
                    // or later, no expiry is set.
                    if (difference.TotalMinutes < 5)
                    {
                        var remainingExpiryTime = 5 - difference.TotalMinutes;
                        toast.ExpirationTime = DateTime.Now.AddMinutes(remainingExpiryTime);
                    }
                }
                // A new notifier is created for this show, and true is returned once Show has been
                // called.
                ToastNotificationManager.CreateToastNotifier().Show(toast);
                return true;
            }
        }
    }
}
