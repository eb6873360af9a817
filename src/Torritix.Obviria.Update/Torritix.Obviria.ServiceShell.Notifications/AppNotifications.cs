using System;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.User;

namespace Torritix.Obviria.ServiceShell.Notifications
{
    /// <summary>
    /// Queues the service's notifications (apply complete, reboot required, warn before reboot…) for the client
    /// applications. A notification goes out through the service state monitor to the clients listening in the
    /// user's session; with no user logged on to the console it is deferred (the caller keeps it pending).
    /// </summary>
    public static class AppNotifications
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AppNotifications));

        #endregion

        #region Nested types

        /// <summary>
        /// The outcome of a queued notification.
        /// </summary>
        public enum NotificationResult
        {
            /// <summary>Handed to the clients.</summary>
            Sent,
            /// <summary>Nobody to show it to now: to be sent later.</summary>
            Deferred,
            /// <summary>Could not be sent.</summary>
            Failed
        }

        #endregion

        #region Methods

        /// <summary>
        /// Queues a notification of the given type on behalf of an application.
        /// </summary>
        public static Task<NotificationResult> QueueEvent(ApplicationInfo applicationInfo, NotificationType notificationType)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (!LogonUser.AnyActiveConsoleSession)
                    {
                        _Logger.Info($"No active console session: notification {notificationType} deferred");
                        return NotificationResult.Deferred;
                    }
                    StateMonitorFactory.GetInstance().SendNotification(notificationType + ";" + (applicationInfo?.Name ?? string.Empty));
                    _Logger.Info($"Notification {notificationType} sent for {applicationInfo?.Name}");
                    return NotificationResult.Sent;
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Notification {notificationType} could not be sent", ex);
                    return NotificationResult.Failed;
                }
            });
        }

        #endregion
    }
}
