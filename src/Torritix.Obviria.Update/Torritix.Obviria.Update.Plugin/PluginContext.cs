/*
 * Per-plugin context handed to a plugin container. It fixes the plugin download folder at
 * construction and lets the host raise StateChanged to whoever subscribed.
 */
namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.FrameworkCore.ApplicationModel;
    using Torritix.Obviria.UserSettings.Configuration;
    using Torritix.Obviria.Update.Custom;
    using System;

    sealed class PluginContext : CustomLifetimeMarshalByRefObject, IUpdatePluginContext
    {
        #region Properties

        /// <see cref="IUpdatePluginContext.StateChanged" />
        public event StateChangedEventHandler StateChanged;

        /// <see cref="IUpdatePluginContext.DownloadPath" />
        public string DownloadPath { get; }

        #endregion

        public PluginContext(PluginContainer pluginContainer) : base(pluginContainer)
        {
            Boolean ignored;

            // The out flag from the settings call is ignored. The path is read once and kept for
            // the object's lifetime.
            DownloadPath = Settings.General.ServiceUniquePluginDownloadPath(out ignored);
        }

        public void OnStateChanged(StateChangedEventArgs e)
        {
            // The null-conditional invoke means raising the event with no subscribers does
            // nothing.
            StateChanged?.Invoke(this, e);
        }
    }
}
