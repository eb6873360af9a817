using System;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates data for the <see cref="IUpdatePluginContext.StateChanged" /> event.
    /// </summary>
    [Serializable]
    public class StateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a member of the <see cref="HostStage"/> enumeration stating what operation has prompted this event.
        /// </summary>
        /// <value>A <see cref="HostStage"/> value indicating that operation such as <i>manifest retrieving</i> or <i>file retrieving</i>.</value>
        public HostStage HostStage { get; }

        /// <summary>
        /// Gets an object that encapsulates the response information.
        /// </summary>
        /// <value>An object of type <see cref="ResponseItemInfo"/>.</value>
        public ResponseItemInfo ResponseItemInfo { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="hostStage">The host stage.</param>
        /// <param name="responseItemInfo">The response item information.</param>
        /// <exception cref="ArgumentNullException"><paramref name="responseItemInfo"/> is <see langword="null"/></exception>
        public StateChangedEventArgs(HostStage hostStage, ResponseItemInfo responseItemInfo)
        {
            // Any HostStage value is accepted without checking.
            HostStage = hostStage;
            // The response item is required, so handlers can read its UniqueID and State without a
            // null check.
            ResponseItemInfo = responseItemInfo ?? throw new ArgumentNullException(nameof(responseItemInfo));
        }
    }
}
