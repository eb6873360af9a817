using System;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// An <see cref="IProgress{T}"/> handed to a plugin running in its own AppDomain: the plugin's reports
    /// cross back by reference to the service's domain, where <see cref="ProgressChanged"/> is raised.
    /// </summary>
    /// <typeparam name="T">The plugin's progress information (serializable).</typeparam>
    public class MarshalProgress<T> : MarshalByRefObject, IProgress<T>
    {
        #region Properties and events

        /// <summary>
        /// Raised in the service's domain for each report of the plugin.
        /// </summary>
        public event EventHandler<T> ProgressChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Called (across the AppDomain boundary) by the plugin.
        /// </summary>
        public void Report(T value)
        {
            ProgressChanged?.Invoke(this, value);
        }

        /// <summary>
        /// The proxy lives as long as this object: a plugin call may run longer than the default lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #endregion
    }
}
