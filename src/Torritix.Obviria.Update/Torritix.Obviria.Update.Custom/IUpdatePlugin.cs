using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Defines the main interface to a update plugin.
    /// </summary>
    public interface IUpdatePlugin
    {
        /// <summary>
        /// Gets a unique identifier.
        /// </summary>
        /// <value>The unique identifier.</value>
        Guid UniqueID { get; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        string DisplayName { get; }

        /// <summary>
        /// Performs the initialization of the plugin.
        /// </summary>
        /// <param name="context">An object of type <see cref="IUpdatePluginContext"/>.</param>
        /// <param name="cancellationToken">An object used to cancel the initialization.</param>
        /// <returns>
        /// A task with a result that is <see langword="true" /> if the initialization succeeded; otherwise <see langword="false"/>.
        /// </returns>
        Task<bool> InitializeAsync(IUpdatePluginContext context, CancellationToken cancellationToken);

        /// <summary>
        /// Generates information about what manifest files to download.
        /// </summary>
        /// <param name="progress">An object that receives progress information.</param>
        /// <param name="cancellationToken">An object used to cancel the task.</param>
        /// <returns>A task with a result that is an object of type <see cref="RequestInfo"/>.</returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> was canceled.</exception>
        Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Generates information about what other files to download.
        /// </summary>
        /// <param name="manifestInfo">An object of type <see cref="ResponseInfo" />.</param>
        /// <param name="progress">An object that receives progress information.</param>
        /// <param name="cancellationToken">An object used to cancel the task.</param>
        /// <returns>A task with a result that is an object of type <see cref="RequestInfo"/></returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> was canceled.</exception>
        Task<RequestInfo> GetFileInfoAsync(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the software and/or firmware.
        /// </summary>
        /// <param name="fileInfo">An object of type <see cref="ResponseInfo" />.</param>
        /// <param name="progress">An object that receives progress information.</param>
        /// <param name="cancellationToken">An object used to cancel the task.</param>
        /// <returns>
        /// A task with a result that is an object of type <see cref="UpdateInfo"/>.
        /// </returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> was canceled.</exception>
        Task<UpdateInfo> UpdateAsync(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Cleans up and relinquishes resources. This is to leave the system in an updated state.
        /// </summary>
        /// <param name="cancellationToken">An object used to cancel the task.</param>
        /// <returns>A task.</returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> was canceled.</exception>
        Task CleanupAsync(CancellationToken cancellationToken);
    }
}
