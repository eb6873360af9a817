using System;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// An <see cref="IProgress{T}"/> handed to a plugin running in its own AppDomain: the plugin's reports
    /// cross back by reference to the service's domain, where the last one is kept and <see cref="ProgressChanged"/> raised.
    /// </summary>
    /// <typeparam name="T">The plugin's progress information (serializable).</typeparam>
    public partial class MarshalProgress<T> : MarshalByRefObject, IProgress<T>
    {
        #region Fields

        private readonly object _Sync = new object();
        private T _LastValue;

        #endregion

        #region Properties and events

        /// <summary>
        /// Raised in the service's domain for each report of the plugin.
        /// </summary>
        public event EventHandler<T> ProgressChanged;

        /// <summary>
        /// The last value the plugin reported (default when none).
        /// </summary>
        public T LastValue
        {
            get
            {
                lock (_Sync)
                {
                    return _LastValue;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called (across the AppDomain boundary) by the plugin.
        /// </summary>
        public void Report(T value)
        {
            lock (_Sync)
            {
                _LastValue = value;
            }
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
