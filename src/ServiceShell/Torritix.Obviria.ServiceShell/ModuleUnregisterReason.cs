namespace Torritix.Obviria.ServiceShell
{
    /// <summary>
    /// State for module unregister reason.
    /// </summary>
    public enum ModuleUnregisterReason
    {
        /// <summary>
        /// The unregister reason is caused by stop request from the service controller.
        /// </summary>
        Stop,

        /// <summary>
        /// The unregister reason is caused by shutdown request from the system.
        /// </summary>
        Shutdown
    }
}
