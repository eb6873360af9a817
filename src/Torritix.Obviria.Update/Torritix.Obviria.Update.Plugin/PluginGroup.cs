/*
 * Plugin scope: Local, which is 0 and the default, or Global (1).
 */
namespace Torritix.Obviria.Update.Plugin
{
    internal enum PluginGroup
    {
        Local   = 0,
        Global  = 1
    }
}
