using Torritix.Obviria.FrameworkCore.ApplicationModel;
using System;

namespace Torritix.Obviria.Update.Custom.Loader
{
    /// <summary>
    /// IUpdateContext interface serves as callback for IUpdatePlugin::GetInfoAsync. IFrameworkElement serves as cross AppDomain
    /// boundary callback between IUpdatePlugin and IFrameworkElement concrete implementators which are not
    /// explicitly compile linked to each other. Concrete implementation of IFramewrokElement can be hosted locally or completly remotly (cross domain boundaries) across
    /// processes including different host machines
    /// </summary>
    public sealed class UpdatePluginContextProxy : CustomLifetimeMarshalByRefObject, IUpdatePluginContext
    {
        private event StateChangedEventHandler _StateChanged;
        private readonly object _StateChangeAccessSync = new object();
        private readonly IUpdatePluginContext _UpdatePluginContext;

        public event StateChangedEventHandler StateChanged
        {
            add
            {
                // The lock keeps the null check and hook or unhook atomic with the list change, so
                // concurrent calls cannot attach twice.
                lock (_StateChangeAccessSync)
                {
                    if (_StateChanged == null)
                    {
                        // Only the first local subscriber hooks the wrapped context, so each proxy
                        // holds one forwarding handler however many subscribers join.
                        _UpdatePluginContext.StateChanged += new StateChangedEventHandler(UpdatePluginContext_StateChanged);
                    }
                    _StateChanged += value;
                }
            }

            remove
            {
                lock (_StateChangeAccessSync)
                {
                    _StateChanged -= value;
                    if (_StateChanged == null)
                    {
                        // A new delegate for the same instance method compares equal, so this
                        // detaches the first-subscribe handler once the last subscriber leaves.
                        _UpdatePluginContext.StateChanged -= new StateChangedEventHandler(UpdatePluginContext_StateChanged);
                    }
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the context derives from
        /// CustomLifetimeMarshalByRefObject.
        /// </summary>
        public UpdatePluginContextProxy(IUpdatePluginContext updatePluginContext):base((CustomLifetimeMarshalByRefObject)updatePluginContext)
        {
            _UpdatePluginContext = updatePluginContext;
        }

        public string DownloadPath
        { 
            get 
            {   
                return _UpdatePluginContext.DownloadPath;
            }
        }

        private void OnStateChanged(StateChangedEventArgs e)
        {
            if (_StateChanged != null)
            {
                // Subscribers get this proxy as sender, not the wrapped context.
                _StateChanged(this, e);
            }
        }

        private void UpdatePluginContext_StateChanged(object sender, StateChangedEventArgs e)
        {
            OnStateChanged(e);
        }
    }
}
