/*
 * Hosts one update plugin module in its own AppDomain and exposes it to the service as an
 * IUpdatePlugin. Each plugin operation is passed to the hosted EmbeddedPluginContainer through
 * MarshalTask.CallProxyAsync, which gives the container a task bridge and a cancellation bridge
 * and returns a Task here. Results therefore come back through the bridge, not through a return
 * value. The AppDomain receives configuration and logging setup delegates from
 * GetAppDomainInitializeDelegates. Failure callbacks from the base class are handed to the base
 * first and then logged with the module path or AppDomain name. PluginManager creates, loads,
 * initializes, cleans up and unloads these containers.
 */
namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.FrameworkCore.ApplicationModel;
    using Torritix.Obviria.Logger;
    using Torritix.Obviria.ServiceShell.Configuration;
    using Torritix.Obviria.ServiceShell.Logger;
    using Torritix.Obviria.Update.Custom;
    using Torritix.Obviria.Update.Custom.Loader;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    sealed class PluginContainer : AppDomainModuleContainer<EmbeddedPluginContainer>, IUpdatePlugin
    {
        #region Members

        static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginContainer));

        #endregion

        protected override CrossAppDomainDelegate[] GetAppDomainInitializeDelegates()
        {
            // A fresh array is built on each call. It holds the default configuration setup
            // followed by the default log manager setup.
            var delegates = new CrossAppDomainDelegate[] {
                ConfigureConfiguration.Default,
                ConfigureLogManager.Default,
            };

            return delegates;
        }

        #region IUpdatePlugin Members

        /// <see cref="EmbeddedPluginContainer.UniqueID" />
        public Guid UniqueID
        {
            get
            {
                // Read through the hosted container on every access; nothing is cached here.
                return Container.UniqueID;
            }
        }

        /// <see cref="EmbeddedPluginContainer.DisplayName" />
        public String DisplayName
        {
            get
            {
                return Container.DisplayName;
            }
        }

        /// <see cref="AppDomainModuleContainer{T}.Unload(ModuleUnloadReason)" />
        public new void Unload(ModuleUnloadReason unloadReason)
        {
            // Declared with new so that the IUpdatePlugin member binds to this public method; it
            // does nothing beyond forwarding to the base.
            base.Unload(unloadReason);
        }

        /// <see cref="EmbeddedPluginContainer.InitializeAsync(IUpdatePluginContext, CancellationToken)" />
        public Task<Boolean> InitializeAsync(IUpdatePluginContext context, CancellationToken cancellationToken)
        {
            // The hosted container receives the bridges instead of the caller's token and reports
            // its Boolean through taskBridge. The Task returned here completes from that bridge.
            return MarshalTask.CallProxyAsync<Boolean>(cancellationToken, (taskBridge, cancellationTokenBridge) =>
            {
                Container.InitializeAsync(taskBridge, context, cancellationTokenBridge);
            });
        }

        /// <see cref="EmbeddedPluginContainer.GetManifestInfoAsync(IProgress{RequestProgressInfo}, CancellationToken)" />
        public Task<RequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            // Same bridging pattern; the RequestInfo produced in the plugin domain is returned
            // through the bridge.
            return MarshalTask.CallProxyAsync<RequestInfo>(cancellationToken, (taskBridge, cancellationTokenBridge) =>
            {
                Container.GetManifestInfoAsync(taskBridge, progress, cancellationTokenBridge);
            });
        }

        /// <see cref="EmbeddedPluginContainer.GetFileInfoAsync(ResponseInfo, IProgress{RequestProgressInfo}, CancellationToken)" />
        public Task<RequestInfo> GetFileInfoAsync(ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
        {
            return MarshalTask.CallProxyAsync<RequestInfo>(cancellationToken, (taskBridge, cancellationTokenBridge) =>
            {
                Container.GetFileInfoAsync(taskBridge, manifestInfo, progress, cancellationTokenBridge);
            });
        }

        /// <see cref="EmbeddedPluginContainer.UpdateAsync(ResponseInfo, IProgress{UpdateProgressInfo}, CancellationToken)" />
        public Task<UpdateInfo> UpdateAsync(ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken)
        {
            // progress is passed straight into the hosted container, so progress reports are
            // raised from the plugin side.
            return MarshalTask.CallProxyAsync<UpdateInfo>(cancellationToken, (taskBridge, cancellationTokenBridge) =>
            {
                Container.UpdateAsync(taskBridge, fileInfo, progress, cancellationTokenBridge);
            });
        }

        /// <see cref="EmbeddedPluginContainer.CleanupAsync(CancellationToken)" />
        public Task CleanupAsync(CancellationToken cancellationToken)
        {
            // Uses the overload without a result type because cleanup yields no value.
            // PluginManager ignores a faulted cleanup and unloads anyway.
            return MarshalTask.CallProxyAsync(cancellationToken, (taskBridge, cancellationTokenBridge) =>
            {
                Container.CleanupAsync(taskBridge, cancellationTokenBridge);
            });
        }

        #endregion

        /// <see cref="AppDomainModuleContainer{T}.OnLoadException(Exception)" />
        protected override void OnLoadException(Exception exception)
        {
            // Base handling runs before the log entry is written.
            base.OnLoadException(exception);

            _Logger.Error($"Unable to load '{ModulePathName}' plugin module", exception);
        }

        /// <see cref="AppDomainModuleContainer{T}.OnUnhandledException(Exception)" />
        protected override void OnUnhandledException(Exception exception)
        {
            base.OnUnhandledException(exception);

            // Logged at Fatal level, unlike the load and unload failures, which are logged at
            // Error and Warn.
            _Logger.Fatal($"Unhandled exception in '{AppDomainName}' of plugin module", exception);
        }

        /// <see cref="AppDomainModuleContainer{T}.OnContainerUnloadException(Exception)" />
        protected override void OnContainerUnloadException(Exception exception)
        {
            base.OnContainerUnloadException(exception);

            _Logger.Warn($"Unable to unload plugin container", exception);
        }

        /// <see cref="AppDomainModuleContainer{T}.OnAppDomainUnloadException(Exception)" />
        protected override void OnAppDomainUnloadException(Exception exception)
        {
            base.OnAppDomainUnloadException(exception);

            // Logged as a warning only; the exception is not rethrown here.
            _Logger.Warn($"Unable to unload '{AppDomainName}' AppDomain of plugin module", exception);
        }
    }
}
