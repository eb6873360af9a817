using System;
using Newtonsoft.Json;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// A notification for a client application that could not be shown yet (kept in ServiceCfg.UpdateScheduler.PendingNotification).
    /// </summary>
    public class PendingNotification
    {
        /// <summary>
        /// Creates a pending notification.
        /// </summary>
        [JsonConstructor]
        public PendingNotification(ApplicationInfo applicationInfo, NotificationType notificationType)
        {
            ApplicationInfo = applicationInfo;
            NotificationType = notificationType;
            Created = DateTime.Now;
        }

        /// <summary>The application to notify.</summary>
        public ApplicationInfo ApplicationInfo { get; set; }

        /// <summary>What to notify.</summary>
        public NotificationType NotificationType { get; set; }

        /// <summary>When the notification was deferred.</summary>
        public DateTime Created { get; set; }
    }

    /// <summary>
    /// Remind-me-later intervals of the prescribed update reboot; the value is the number of minutes.
    /// </summary>
    public enum PrescribedRemindMeLaterInterval
    {
        /// <summary>No reminder.</summary>
        None = 0,

        /// <summary>Fifty-five minutes.</summary>
        FiftyFiveMinutes = 55
    }

    /// <summary>
    /// State of the automatic (scheduled) update.
    /// </summary>
    public enum AutoUpdateState
    {
        /// <summary>No automatic update in progress.</summary>
        None = 0,

        /// <summary>Scanning.</summary>
        Scanning,

        /// <summary>Downloading.</summary>
        Downloading,

        /// <summary>Installing.</summary>
        Installing,

        /// <summary>Waiting for a reboot.</summary>
        RebootPending
    }
}
