namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Why a module is unloaded. The values match ModuleUnregisterReason of the service shell (Stop, Shutdown),
    /// which callers cast to this type.
    /// </summary>
    public enum ModuleUnloadReason
    {
        /// <summary>
        /// Stop request: continual services get StopAsync.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// System shutdown: continual services get ShutdownAsync.
        /// </summary>
        ForceShutdown = 1,

        /// <summary>
        /// The process exits.
        /// </summary>
        ProcessExit = 2,

        /// <summary>
        /// The module is removed (the update module unloads its plugins after an apply).
        /// </summary>
        Uninstall = 3,
    }
}
