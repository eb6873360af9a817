/*
 * Outcomes of the service start check, which ServiceManager maps to true, false or an exception.
 */
namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    public enum ActivateResult
    {
        Succeeded,
        Failed,
        ServiceNotInstalled,
        ServiceDisabled
    }
}
