namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Represents a delegate to monitor the state of an <see cref="IUpdatePlugin" />.
    /// </summary>
    /// <param name="sender">The <see cref="IUpdatePluginContext" />instance.</param>
    /// <param name="e">The <see cref="StateChangedEventArgs" /> instance containing the event data.</param>
    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);

    /// <summary>
    /// Defines an update context that can be monitored for changes in host stage.
    /// </summary>
    public interface IUpdatePluginContext
    {
        /// <summary>
        /// Occurs when response state is being changed.
        /// </summary>
        event StateChangedEventHandler StateChanged;

        /// <summary>
        /// Gets the download path.
        /// </summary>
        /// <value>The download path.</value>
        string DownloadPath { get; }
    }
}
