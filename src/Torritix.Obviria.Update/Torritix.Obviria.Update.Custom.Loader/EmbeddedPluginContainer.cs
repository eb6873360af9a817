using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.Update.Custom.Loader
{
    /// <summary>
    /// Class that serves as module container that hosts IUpdatePlugin and provides cross AppDomain marshalable interfaces via
    /// the implementation of IEmbeddedPluginContainer. Note that IUpdatePlugin can not be marshaled via cross AppDomain
    /// boundaries as IUpdatePlugin binds to System.Threading.Tasks thereby breaking the ContractBinding attribute constraint
    /// See System.Runtime.Contracts.ContractBindingAttribute.
    /// EmbeddedPluginContainer serves as IUpdatePlugin proxy/marshaler by providing cross domain marshaling interfaces defined
    /// in IEmbeddedPluginContainer
    /// </summary>
    public sealed class EmbeddedPluginContainer : CustomLifetimeMarshalByRefObject, IEmbeddedModuleContainer
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EmbeddedPluginContainer));
        private IUpdatePlugin _Plugin;
        private bool _Loaded;
        /// <summary>
        /// Gets the plugin module path name
        /// </summary>
        public string ModulePathName { get; private set; }
        /// <summary>
        /// Gets the plugin module GUID
        /// </summary>
        public Guid ModuleGuid { get; private set; }
        /// <summary>
        /// Gets the unique ID of the plugin
        /// </summary>
        public Guid UniqueID
        {
            get 
            {
                return _Plugin.UniqueID;
            }
        }
        /// <summary>
        /// Gets the display name of the plugin
        /// </summary>
        public string DisplayName
        {
            get 
            {
                return _Plugin.DisplayName;
            }
        }
        /// <summary>
        /// Loads the plugin module for updates
        /// </summary>
        /// <param name="modulePathName">file name of the plugin module to load</param>
        /// <param name="maxLoadTime">maximum time that module should be loaded. This does not guarantee loading/unloading bounded by this value
        /// but simply marks the expeted delay, if loading/unloading exceeds this amount it will be silently ignored and load will proceed/unload will return.
        /// Since loads should happen only once per session and unloads only ones per sessions, the gain is to detect and handle delayed loading (something wrong happened)
        /// and unloads (since vNext does not guarantee unlaod until the app process is terminated).
        /// value of 1/2 or 1/6 of expected donload interval is recommended for the value.</param>
        /// <returns>true for success, false otherwise</returns>
        public bool Load(string modulePathName, int maxLoadTime)
        {
            if (_Loaded)
            {
                throw new InvalidOperationException("Unload must be called before next Load");
            }

            _Loaded = true;

            try
            {
                ModulePathName = modulePathName;
                System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(modulePathName);
                GuidAttribute guidAttribute = (GuidAttribute)System.Reflection.CustomAttributeExtensions.GetCustomAttribute(assembly, typeof(GuidAttribute));
                if (guidAttribute != null)
                {
                    // get GUID from module attribute
                    ModuleGuid = Guid.Parse(guidAttribute.Value);

                    // find the IUpdatePlugin
                    IUpdatePlugin iPlugin = null;
                    // use public agreed upon convention - IUpdatePlugin is a top level class not nested, concrete and without
                    // any specialize onstructors
                    foreach (Type tPlugin in assembly.GetTypes().Where(item => (item.DeclaringType == null) && item.IsClass && (!item.IsAbstract)))
                    {
                        // check interfaces. NOTE we do not search through baclass interface
                        if (tPlugin.GetInterfaces().Any(item => item == typeof(IUpdatePlugin)))
                        {
                            if (iPlugin == null)
                            {
                                iPlugin = (IUpdatePlugin)Activator.CreateInstance(tPlugin);
                            }
                            else
                            {
                                // module must have single IUpdatePlugin implementation. Alway use interfaces instead of base classes for Pligins to avoid single plugin
                                // module having more than one plugin class implememntation
                                throw new InvalidOperationException("Plugin module must have single IUpdatePlugin implementation");
                            }
                        }
                    }

                    _Plugin = iPlugin;
                }

                return _Plugin != null;
            }
            catch (Exception ex)
            {
                _Logger.Error("EmbeddedPluginContainer::Load Error for '" + modulePathName + "'", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Unloads the plugin
        /// </summary>
        /// <param name="unloadReason">reason for unloading</param>
        public void Unload(ModuleUnloadReason unloadReason)
        {
            try
            {
                _Loaded = false;
            }
            finally
            {
                ScheduleForRelease();
            }
        }

        #region THE FOLLOWING METHODS ARE MARSHALED ACROSS DOMAINS, SIGNATURE MUST HAVE ONLY SERIALIZABLE PARAMETERS OR COMPLEXT OVER BOUNDARIES TYPES

        /// <summary>
        /// Type safe marshling wrapper for InitializeAsync.
        /// If called directly via IEmbeddedPluginContainer, all calls are marshaled across AppDomain boundaries including real update context that
        /// results in CustomLifetimeMarshalByRefObject => IUpdatePluginContext => EmbeddedPluginContainer marshaling/lease/remote funcion usage pattern.
        /// See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of Loader sitting in a differnt
        /// (host/client) AppDomain.
        /// If called from the directly from Loader sitting within the same (host/client AppDomain) AppDomain, updatePluginContext passed to Initialize is
        /// IUpdatePluginContext, cross AppDomain boundavy marshaling (in r/o external inteface) wraps concrete implementation that may migrate from the local domain
        /// (host/client) to the remote domain and may be marshaling by reference that does not require any special call back treatment.
        /// See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of the same Loader sitting (possibly) in the same host/client
        /// AppDomain when there is only single AppDomoan for both host/client and the MyTorritixUpdateLoader sitting side by side in this AppDomain.
        /// </summary>
        /// <param name="taskBridge">returns task to AppDoPmain load that called out this funciton</param>
        /// <param name="host">host callback interface for plugin to get status notifications from host</param>
        /// <param name="cancellationTokenBridge">see TaskBridge<T>.CancellationTokenBridge</param>
        public void InitializeAsync(TaskBridge<bool> taskBridge, IUpdatePluginContext host,
            CancellationTokenBridge cancellationTokenBridge)
        {
            try
            {
                MarshalTask.CallActualAsync<bool>(taskBridge, cancellationTokenBridge, cancellationToken => _Plugin.InitializeAsync(new UpdatePluginContextProxy(host), cancellationToken));
            }
            catch (Exception ex)
            {
                _Logger.Error("EmbeddedPluginContainer::InitializeAsync Error '", ex);
                throw;
            }
        }

        /// <summary>
        /// Type safe marshaling wrapper for GetManifestInfoAsync
        /// If called directly via IEmbeddedPluginContainer, all calls are marshaled across AppDomain boundaries including real update context. This results in
        /// CustomLifetimeMarshalByRefObject => IUpdatePluginContext => EmbeddedPluginContainer marshaling/lease/remote function usage patternSee usage of this
        /// function in tasks when "this" is EmbeddedPluginContainer from the perspective of Loader sitting in a different (host/client) AppDomain.
        /// If called from the directly from Loader sitting within the same (host/client AppDomain) AppDomain the progress instance passed to
        /// GetManifestInfoAsync is IProgress<RequestInfo>. cross AppDomain boundavy marshaling (in r/o external inteface) wraps concrete implementation
        /// that may migrate from the local domain (host/client) to the remote domain and may be marshaling by reference that does not require any
        /// special call back treatment.See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of the same Loader
        /// sitting (possibly) in the same host/client AppDomain when there is only single AppDomoan for both host/client and the MyTorritixUpdateLoader
        /// sitting side by side in this AppDomain.
        /// </summary>
        /// <param name="taskBridge">returns task to AppDomain load that called out this funciton</param>
        /// <param name="progress">progress notifier. See TaskBridge<T>.ProgressBridge</param>
        /// <param name="cancellationTokenBridge">see TaskBridge<T>.CancellationTokenBridge</param>
        public void GetManifestInfoAsync(TaskBridge<RequestInfo> taskBridge,
            IProgress<RequestProgressInfo> progress, CancellationTokenBridge cancellationTokenBridge)
        {
            try
            {
                MarshalTask.CallActualAsync<RequestInfo>(taskBridge, 
                    cancellationTokenBridge, 
                    cancellationToken => _Plugin.GetManifestInfoAsync(progress, cancellationToken));
            }
            catch (Exception ex)
            {
                _Logger.Error("EmbeddedPluginContainer::GetManifestInfoAsync Error '", ex);
                throw;
            }
        }

        /// <summary>
        /// Type safe marshling wrapper for GetFileInfoAsync
        /// If called directly via MyTorritixUpateLoader (IEmbeddedPluginContainer), all calls are marshaled across AppDomain boundaries including real update context.
        /// It results in(CustomLifetimeMarshalByRefObject => IUpdatePluginContext => EmbeddedPluginContainer) marshaling / lease / remote function usage pattern.
        /// See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of Loader sitting in a differnt (host/client) AppDomain.
        /// If called from the directly from Loader sitting within the same (host/client AppDomain) AppDomain the progress instance passed to
        /// GetFileInfoAsync is IProgress<RequestInfo>. Cross AppDomain boundavy marshaling (in r/o external inteface) wraps concrete implementation that may
        /// migrate from the local domain (host/client) to the remote domain and may be marshaling by reference that does not require any special call back treatment.
        /// See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of the same Loader sitting (possibly) in the same
        /// host/client AppDomain when there is only single AppDomoan for both host/client and the MyTorritixUpdateLoader sitting side by side in this AppDomain.
        /// </summary>
        /// <param name="taskBridge">returns task to AppDoPmain load that called out this funciton</param>
        /// <param name="progress">progress notifier. See TaskBridge<T>.ProgressBridge</param>
        /// <param name="cancellationTokenBridge">see TaskBridge<T>.CancellationTokenBridge</param>
        public void GetFileInfoAsync(TaskBridge<RequestInfo> taskBridge,
            ResponseInfo manifestInfo, IProgress<RequestProgressInfo> progress, CancellationTokenBridge cancellationTokenBridge)
        {
            try
            {
                MarshalTask.CallActualAsync<RequestInfo>(taskBridge, cancellationTokenBridge,
                    cancellationToken => _Plugin.GetFileInfoAsync(manifestInfo, progress, cancellationToken));
            }
            catch (Exception ex)
            {
                _Logger.Error("EmbeddedPluginContainer::GetFileInfoAsync Error '", ex);
                throw;
            }
        }

        /// <summary>
        /// Type safe marshling wrapper for UpdateAsync
        /// If called directly via MyTorritixUpateLoader (IEmbeddedPluginContainer), all calls are marshaled across AppDomain boundaries including real update context.
        /// It results in(CustomLifetimeMarshalByRefObject => IUpdatePluginContext => EmbeddedPluginContainer) marshaling / lease / remote function usage pattern.
        /// See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of Loader sitting in a differnt (host/client) AppDomain.
        /// If called from the directly from Loader sitting within the same (host/client AppDomain) AppDomain the progress instance passed to UpdateAsync
        /// is IProgress<RequestInfo>. Cross AppDomain boundavy marshaling (in r/o external inteface) wraps concrete implementation that may
        /// migrate from the local domain (host/client) to the remote domain and may be marshaling by reference that does not require any special call back treatment.
        /// See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of the same Loader sitting (possibly) in the same
        /// host/client AppDomain when there is only single AppDomoan for both host/client and the MyTorritixUpdateLoader sitting side by side in this AppDomain.
        /// </summary>
        /// <param name="taskBridge">returns task to AppDoPmain load that called out this funciton</param>
        /// <param name="progress">progress notifier. See TaskBridge<T>.ProgressBridge</param>
        /// <param name="cancellationTokenBridge">see TaskBridge<T>.CancellationTokenBridge</param>
        public void UpdateAsync(TaskBridge<UpdateInfo> taskBridge, ResponseInfo fileInfo, IProgress<UpdateProgressInfo> progress, CancellationTokenBridge cancellationTokenBridge)
        {
            try
            {
                MarshalTask.CallActualAsync<UpdateInfo>(taskBridge, cancellationTokenBridge,
                    cancellationToken => _Plugin.UpdateAsync(fileInfo, progress, cancellationToken));
            }
            catch (Exception ex)
            {
                _Logger.Error("EmbeddedPluginContainer::UpdateAsync Error '", ex);
                throw;
            }
        }

        /// <summary>
        /// Type safe marshaling wrapper for CleanupAsync
        /// If called directly via MyTorritixUpateLoader (IEmbeddedPluginContainer), all calls are marshaled across AppDomain boundaries including real update context.
        /// It results in(CustomLifetimeMarshalByRefObject => IUpdatePluginContext => EmbeddedPluginContainer) marshaling / lease / remote function usage pattern.
        /// See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of Loader sitting in a differnt (host/client) AppDomain.
        /// See usage of this function in tasks when "this" is EmbeddedPluginContainer from the perspective of the same Loader sitting (possibly) in the same
        /// host/client AppDomain when there is only single AppDomoan for both host/client and the MyTorritixUpdateLoader sitting side by side in this AppDomain.
        /// </summary>
        /// <param name="taskBridge">returns task to AppDoPmain load that called out this funciton</param>
        /// <param name="cancellationTokenBridge">see TaskBridge<T>.CancellationTokenBridge</param>
        public void CleanupAsync(TaskBridge taskBridge, CancellationTokenBridge cancellationTokenBridge)
        {
            try
            {
                MarshalTask.CallActualAsync(taskBridge, cancellationTokenBridge, 
                    cancellationToken => _Plugin.CleanupAsync(cancellationToken));
            }
            catch (Exception e)
            {
                _Logger.Error("EmbeddedPluginContainer::CleanupAsync Error '", e);
                throw;
            }
        }

        #endregion
    }
}
