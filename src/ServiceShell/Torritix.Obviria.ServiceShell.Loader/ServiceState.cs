/*
 * Lifecycle states the container reports: unset, active on traffic, or idle afterwards.
 */
namespace Torritix.Obviria.ServiceShell.Loader
{
    public enum ServiceState
    {
        Undefined,
        Active,
        Idle,
    }
}
