using System;
using System.Runtime.InteropServices;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.UserActivityMonitor
{
    /// <summary>
    /// Detects user activity (full-screen application, presentation) through the shell's user notification state.
    /// Where the host cannot tell (no shell32, as under Mono), no activity is reported.
    /// </summary>
    public class UserActivity
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UserActivity));

        private enum QUERY_USER_NOTIFICATION_STATE
        {
            QUNS_NOT_PRESENT = 1,
            QUNS_BUSY = 2,
            QUNS_RUNNING_D3D_FULL_SCREEN = 3,
            QUNS_PRESENTATION_MODE = 4,
            QUNS_ACCEPTS_NOTIFICATIONS = 5,
            QUNS_QUIET_TIME = 6,
            QUNS_APP = 7
        }

        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out QUERY_USER_NOTIFICATION_STATE state);

        #endregion

        #region Methods

        /// <summary>
        /// True when user activity is in progress; <paramref name="activity"/> tells which.
        /// </summary>
        public bool IsUserActivityInProgress(ref UserActivityType activity)
        {
            activity = GetUserActivity();
            return activity != UserActivityType.None;
        }

        /// <summary>
        /// True when a download must pause for user activity (never when the user forced it);
        /// <paramref name="code"/> is then set to the suspended code.
        /// </summary>
        public bool IsUserActivityInProgress(ref DownloadResultCode code, bool isForced = false)
        {
            if (isForced || GetUserActivity() == UserActivityType.None)
            {
                return false;
            }
            code = DownloadResultCode.SuspendedDueToUserActivity;
            return true;
        }

        /// <summary>
        /// True when an install must pause for user activity (never when the user forced it);
        /// <paramref name="code"/> is then set to the suspended code.
        /// </summary>
        public bool IsUserActivityInProgress(ref ExtensibleApplyResultCode code, bool isForced = false)
        {
            if (isForced || GetUserActivity() == UserActivityType.None)
            {
                return false;
            }
            code = ExtensibleApplyResultCode.SuspendedDueToUserActivity;
            return true;
        }

        private static UserActivityType GetUserActivity()
        {
            try
            {
                if (SHQueryUserNotificationState(out QUERY_USER_NOTIFICATION_STATE state) != 0)
                {
                    return UserActivityType.None;
                }
                switch (state)
                {
                    case QUERY_USER_NOTIFICATION_STATE.QUNS_RUNNING_D3D_FULL_SCREEN:
                        return UserActivityType.FullScreenApplication;
                    case QUERY_USER_NOTIFICATION_STATE.QUNS_BUSY:
                    case QUERY_USER_NOTIFICATION_STATE.QUNS_PRESENTATION_MODE:
                        return UserActivityType.PresentationMode;
                    default:
                        return UserActivityType.None;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                _Logger.Debug("User notification state unavailable on this host: no user activity assumed");
                return UserActivityType.None;
            }
        }

        #endregion
    }
}
