namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// The service events the update operations register with the <see cref="Scheduler"/>
    /// (the event id is stored as an int).
    /// </summary>
    public enum ServiceEvents
    {
        /// <summary>Warn the user, then restart the system.</summary>
        WarnBeforeReboot = 1,
        /// <summary>Remind the user of a deferred restart.</summary>
        RestartDeferralReminder = 2,
        /// <summary>Remind the user of the restart a prescribed update needs.</summary>
        PrescribedUpdateRemindMeLater = 3,
        /// <summary>Install the pending (deferred) and self updates.</summary>
        InstallPendingUpdates = 4,
        /// <summary>A custom notification is due.</summary>
        CustomNotificationAvailable = 5
    }

    /// <summary>
    /// The custom notification event under the name UpdateCustomNotification registers it with (same id as
    /// <see cref="ServiceEvents.CustomNotificationAvailable"/>).
    /// </summary>
    public enum ServiceEvent
    {
        /// <summary>A custom notification is due.</summary>
        CustomNotificationAvailable = ServiceEvents.CustomNotificationAvailable
    }
}
