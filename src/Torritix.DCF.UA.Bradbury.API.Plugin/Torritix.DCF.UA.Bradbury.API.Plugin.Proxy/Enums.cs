/*
 * Start modes numbered 0 to 4, which ServiceManager compares with the configured Start value.
 */
namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    public enum ServiceStartup
    {
        Boot,
        System,
        Automatic,
        Manual,
        Disabled,
    }
}
