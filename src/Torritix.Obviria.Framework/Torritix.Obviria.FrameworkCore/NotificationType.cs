namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Notifications the service sends to the client applications.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>None.</summary>
        None = 0,

        /// <summary>Updates were applied.</summary>
        ApplyComplete,

        /// <summary>A reboot is required to finish the updates.</summary>
        RebootRequired,

        /// <summary>The system reboots soon.</summary>
        WarnBeforeReboot,

        /// <summary>A reboot for prescribed (mandatory) updates is pending.</summary>
        PrescribedUpdateReboot
    }
}
