/*
 * Pairs a loaded plugin container with the context built for it; PluginManager keeps one per
 * plugin location.
 */
namespace Torritix.Obviria.Update.Plugin
{
    sealed class PluginHood
    {
        public PluginContainer Plugin
        {
            get;
        }

        public PluginContext PluginContext
        {
            get;
        }

        public PluginHood(PluginContainer plugin, PluginContext pluginContext)
        {
            Plugin = plugin;
            PluginContext = pluginContext;
        }
    }
}
