/*
 * Keeps a registry of loaded module containers, served over WCF as one shared instance. Register
 * checks an assembly's signature and loads it into a ServiceFactoryContainer, or adds a reference
 * to one already loaded for that path. Descriptors can then be looked up by module GUID or name,
 * where the first path registered under a key is the one returned. Unregistration releases
 * container references and drops every map entry once none remain. Containers registered with
 * autoUnregister release those references on their own when they turn idle. All maps are guarded
 * by one lock.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Collections;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Loader;
using Torritix.Obviria.Verification;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Torritix.Obviria.ServiceShell
{
    /// <summary>
    /// Single instance mode makes WCF use the one ModuleManager given to the ServiceHost, so client
    /// calls and the shell share these maps. IncludeExceptionDetailInFaults sends exception details
    /// back to callers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public sealed class ModuleManager : IModuleContainer, IModuleManager
    {
        #region Fields

        #region Statics

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ModuleManager));

        #endregion

        /// <summary>
        /// Guards every map below; all public entry points and the idle handler take it.
        /// </summary>
        private readonly object _RootSync = new object();

        /// <summary>
        /// Main registry with one entry per loaded assembly, keyed by full path and compared
        /// case-insensitively.
        /// </summary>
        private readonly Dictionary<string, ContainerInfo> _PathNameToContainerInfoMap =
                new Dictionary<string, ContainerInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps each container's factory token back to its path for unregistration.
        /// </summary>
        private readonly Dictionary<Guid, string> _TokenToPathNameMap =
                new Dictionary<Guid, string>();

        /// <summary>
        /// For each module GUID, the paths that provide it in registration order; the first path
        /// added under a key is marked primary.
        /// </summary>
        private readonly Dictionary<Guid, OrderedDictionary<string, ModuleInfo>> _ModuleGuidToInfoMap =
                new Dictionary<Guid, OrderedDictionary<string, ModuleInfo>>();

        /// <summary>
        /// Same structure keyed by module name, using the default case-sensitive string comparison.
        /// </summary>
        private readonly Dictionary<string, OrderedDictionary<string, ModuleInfo>> _ModuleNameToInfoMap =
                new Dictionary<string, OrderedDictionary<string, ModuleInfo>>();

        #endregion

        #region Methods

        #region Private Methods

        /// <summary>
        /// A path that is already loaded gains a reference and gets the existing descriptor back,
        /// with no new signature check or load. A new path must pass the signature check and load
        /// within maxRegTime; if either fails, the method returns null.
        /// </summary>
        public ServiceFactoryDescriptor Register(string assemblyPathName, bool autoUnregister, int maxRegTime)
        {
            lock (this._RootSync)
            {
                // Normalizing first makes relative paths and '..' segments resolve to the same
                // key.
                assemblyPathName = Path.GetFullPath(assemblyPathName);

                _Logger.Info($"'{assemblyPathName}' module registration is requested (autoUnregister = {autoUnregister})");

                ContainerInfo containerInfo;

                if (!this._PathNameToContainerInfoMap.TryGetValue(assemblyPathName, out containerInfo))
                {
                    if (IsAssemblySignatureValid(assemblyPathName))
                    {
                        var container = new ServiceFactoryContainer();
                        // Holds the new container until it is recorded, then is cleared on
                        // success, so the finally releases only a container that failed to load or
                        // threw while being recorded.
                        ServiceFactoryContainer targetServiceFactoryContainer = container;

                        try
                        {
                            if (container.Load(assemblyPathName, maxRegTime))
                            {
                                // Subscribed only after a successful load, so idle notices come
                                // only from registered containers.
                                container.StateChanged += this.ServiceFactoryContainer_StateChanged;

                                this._PathNameToContainerInfoMap.Add(
                                        assemblyPathName,
                                        new ContainerInfo
                                        {
                                            Container = container,
                                            AutoUnregisterCount = autoUnregister ? 1 : 0
                                        });
                                targetServiceFactoryContainer = null;

                                var factoryDescriptor = container.FactoryDescriptor;

                                this._TokenToPathNameMap[factoryDescriptor.Token] = assemblyPathName;

                                AddModuleInfo(this._ModuleGuidToInfoMap, container.ModuleGuid, assemblyPathName);
                                AddModuleInfo(this._ModuleNameToInfoMap, container.ModuleName, assemblyPathName);

                                _Logger.Info($"'{assemblyPathName}' is registered");

                                return (factoryDescriptor);
                            }

                            return (null);
                        }
                        finally
                        {
                            targetServiceFactoryContainer?.Release(ModuleUnregisterReason.Stop);
                        }
                    }

                    _Logger.Error($"'{assemblyPathName}' cannot be registered because the signature is not valid");
                }
                else
                {
                    // AutoUnregisterCount counts only the calls made with autoUnregister set. For
                    // example, repeat calls with true, false and true add 2 to it, while AddRef
                    // adds one container reference for each call.
                    containerInfo.AutoUnregisterCount += autoUnregister ? 1 : 0;
                    containerInfo.Container.AddRef();

                    return (containerInfo.Container.FactoryDescriptor);
                }

                return (null);
            }
        }

        /// <summary>
        /// Returns the primary provider's descriptor without adding a reference.
        /// </summary>
        public ServiceFactoryDescriptor Request(Guid moduleGuid)
        {
            lock (this._RootSync)
            {
                return (Request(this._ModuleGuidToInfoMap, moduleGuid));
            }
        }

        public ServiceFactoryDescriptor Request(string moduleName)
        {
            lock (this._RootSync)
            {
                return (Request(this._ModuleNameToInfoMap, moduleName));
            }
        }

        public bool Unregister(Guid token)
        {
            lock (this._RootSync)
            {
                return (Unregister(ModuleUnregisterReason.Stop, token, 1));
            }
        }

        public void UnregisterAll(ModuleUnregisterReason unregisterReason)
        {
            List<Guid> tokens;

            lock (this._RootSync)
            {
                // Tokens are copied first because Unregister removes entries from the map being
                // read. A count of 0 makes each container release until it reports no references
                // left.
                tokens = this._TokenToPathNameMap.Select(pair => pair.Key).ToList();

                foreach (var token in tokens)
                {
                    Unregister(unregisterReason, token, 0);
                }
            }
        }

        /// <summary>
        /// Only the entry marked primary is considered. RemoveModuleInfo does not promote another
        /// entry, so once the primary path is unregistered, this returns null while other paths
        /// stay listed under the key.
        /// </summary>
        private ServiceFactoryDescriptor Request<TKey>(Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap, TKey key)
        {
            OrderedDictionary<string, ModuleInfo> infoMap;

            if (moduleToInfoMap.TryGetValue(key, out infoMap))
            {
#pragma warning disable S907 // This code section can exit the method at 2 different places
                ModuleInfo primary = infoMap.Select(item => item.Value).FirstOrDefault(item => item.IsPrimary);

                ContainerInfo containerInfo;

                if (primary != null && this._PathNameToContainerInfoMap.TryGetValue(primary.AssemblyPathName, out containerInfo))
                {
                    return (containerInfo.Container.FactoryDescriptor);
                }
            }

            return (null);
#pragma warning restore S907 // This code section can exit the method at 2 different places
        }

        /// <summary>
        /// A count above 0 releases exactly that many references; a count of 0 releases until
        /// Release reports 0 or less. Maps are cleaned only when the last Release returns exactly
        /// 0. Returns true whenever the container was found, even if references remain. For
        /// example, a container with 3 references released with count 2 ends at 1 and stays
        /// registered.
        /// </summary>
        private bool Unregister(ModuleUnregisterReason unregisterReason, Guid token, int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, "count must be greater or equal to 0");
            }

            string pathName;

            if (this._TokenToPathNameMap.TryGetValue(token, out pathName))
            {
                _Logger.Info($"'{pathName}' module unregistration is requested");

                ContainerInfo containerInfo;

                if (this._PathNameToContainerInfoMap.TryGetValue(pathName, out containerInfo))
                {
                    // Read before releasing so the GUID and name maps can still be cleaned after
                    // the container is gone.
                    Guid moduleGuid = containerInfo.Container.ModuleGuid;
                    string moduleName = containerInfo.Container.ModuleName;
                    int refCount;

                    if (count > 0)
                    {
                        do
                        {
                            refCount = containerInfo.Container.Release(unregisterReason);
                        } while (--count > 0);
                    }
                    else
                    {
                        do
                        {
                            refCount = containerInfo.Container.Release(unregisterReason);
                        } while (refCount > 0);
                    }

                    if (refCount == 0)
                    {
                        this._PathNameToContainerInfoMap.Remove(pathName);
                        this._TokenToPathNameMap.Remove(token);

                        RemoveModuleInfo(this._ModuleGuidToInfoMap, moduleGuid, pathName);
                        RemoveModuleInfo(this._ModuleNameToInfoMap, moduleName, pathName);

                        _Logger.Info($"'{pathName}' is unregistered");
                    }

                    return (true);
                }

                // A token whose path has no container entry is dropped, and false is returned.
                this._TokenToPathNameMap.Remove(token);
            }

            return (false);
        }

        /// <summary>
        /// Reacts only to transitions into Idle. The check runs on a pool task and re-reads state
        /// under the lock, because the state or the registration may have changed since the event
        /// fired. Only containers holding auto references are unregistered, and exactly those
        /// references are released.
        /// </summary>
        private async void ServiceFactoryContainer_StateChanged(object sender, ValueChangeEventArgs<ServiceState> e)
        {
            var container = (ServiceFactoryContainer)sender;

            if (e.Next == ServiceState.Idle)
            {
                await Task.Factory.StartNew(() =>
                {
                    lock (this._RootSync)
                    {
                        ContainerInfo containerInfo;

                        if (this._PathNameToContainerInfoMap.TryGetValue(container.ModulePathName, out containerInfo))
                        {
                            if ((containerInfo.Container.State == (ServiceState.Idle)) && (containerInfo.AutoUnregisterCount > 0))
                            {
                                _Logger.Info(
                                        $"Confirmed idle state for '{container.ModuleName}' with {containerInfo.AutoUnregisterCount} auto-registered references to unregister");

                                Unregister(ModuleUnregisterReason.Stop, container.FactoryDescriptor.Token, containerInfo.AutoUnregisterCount);
                                // Reset afterwards so a later idle event does not release the same
                                // references again.
                                containerInfo.AutoUnregisterCount = 0;
                            }
                        }
                    }
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Missing files and exceptions thrown by the verifier both count as an invalid signature.
        /// </summary>
        private static bool IsAssemblySignatureValid(string assemblyPathName)
        {
            if (!File.Exists(assemblyPathName))
            {
                _Logger.Error("Cannot find assembly " + assemblyPathName);

                return false;
            }

            try
            {
                return VerificationProvider.IsTorritixSigned(assemblyPathName);
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// The first path added under a key becomes primary; later paths are kept as non-primary in
        /// insertion order.
        /// </summary>
        private static void AddModuleInfo<TKey>(
                Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap,
                TKey key,
                string assemblyPathName)
        {
            OrderedDictionary<string, ModuleInfo> moduleInfoMap;

            if (!moduleToInfoMap.TryGetValue(key, out moduleInfoMap))
            {
                moduleToInfoMap.Add(key, new OrderedDictionary<string, ModuleInfo>
                {
                    { assemblyPathName, new ModuleInfo(assemblyPathName, true) }
                });
            }
            else
            {
                moduleInfoMap.Add(assemblyPathName, new ModuleInfo(assemblyPathName, false));
            }
        }

        /// <summary>
        /// Removes the key once its last path is gone, so a later registration under that key
        /// becomes primary again.
        /// </summary>
        private static void RemoveModuleInfo<TKey>(
                Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap,
                TKey key,
                string assemblyPathName)
        {
            OrderedDictionary<string, ModuleInfo> moduleInfoMap;

            if (moduleToInfoMap.TryGetValue(key, out moduleInfoMap))
            {
                moduleInfoMap.Remove(assemblyPathName);

                if (moduleInfoMap.Count == 0)
                {
                    moduleToInfoMap.Remove(key);
                }
            }
        }

        #endregion

        #endregion

        #region Nested Type: ContainerInfo

        /// <summary>
        /// Per-path record that pairs the loaded container with how many of its references were
        /// taken with autoUnregister.
        /// </summary>
        private sealed class ContainerInfo
        {
            #region Properties

            public ServiceFactoryContainer Container { get; set; }

            public int AutoUnregisterCount { get; set; }

            #endregion
        }

        #endregion

        #region Nested Type: ModuleInfo

        private sealed class ModuleInfo
        {
            #region Constructors

            public ModuleInfo(string assemblyPathName, bool isPrimary)
            {
                this.AssemblyPathName = assemblyPathName;
                this.IsPrimary = isPrimary;
            }

            #endregion

            #region Properties

            public string AssemblyPathName { get; }

            public bool IsPrimary { get; }

            #endregion
        }

        #endregion
    }
}
