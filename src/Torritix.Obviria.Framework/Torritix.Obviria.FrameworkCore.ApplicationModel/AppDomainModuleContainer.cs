using System;
using System.IO;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Loads a module into an AppDomain of its own: the domain is created and initialized
    /// (<see cref="GetAppDomainInitializeDelegates"/>), an embedded container of type T is created in it and loads the
    /// module; unloading unloads the container and then the domain.
    /// </summary>
    /// <typeparam name="T">Container created inside the module's AppDomain</typeparam>
    public abstract class AppDomainModuleContainer<T> : CustomLifetimeMarshalByRefObject
        where T : CustomLifetimeMarshalByRefObject, IEmbeddedModuleContainer, new()
    {
        #region Fields

        private readonly object _Sync = new object();

        private AppDomain _AppDomain;

        #endregion

        #region Properties

        /// <summary>
        /// The container inside the module's AppDomain (a proxy).
        /// </summary>
        protected T Container { get; private set; }

        /// <summary>
        /// Full path of the module.
        /// </summary>
        public string ModulePathName { get; private set; }

        /// <summary>
        /// GUID of the module (its assembly's GuidAttribute).
        /// </summary>
        public Guid ModuleGuid { get; private set; }

        /// <summary>
        /// Name of the module (its file name without extension).
        /// </summary>
        public string ModuleName { get; private set; }

        /// <summary>
        /// Friendly name of the module's AppDomain.
        /// </summary>
        public string AppDomainName { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the module in a new AppDomain. Returns false when the module is not of the container's kind, when
        /// loading fails or does not finish within maxLoadTime seconds; the AppDomain is then unloaded again.
        /// </summary>
        public bool Load(string modulePathName, int maxLoadTime)
        {
            lock (_Sync)
            {
                if (_AppDomain != null)
                {
                    throw new InvalidOperationException("Unload must be called before next Load");
                }

                ModulePathName = Path.GetFullPath(modulePathName);
                ModuleName = Path.GetFileNameWithoutExtension(ModulePathName);
                AppDomainName = ModuleName + " (" + typeof(T).Name + ")";

                try
                {
                    // The domain's base is the folder of the framework (the shell's folder; under mono-service the
                    // current domain's base is mono-service's own folder); the container's folder is probed as well.
                    // (code bases, not locations: these are the original folders when assemblies are shadow copied)
                    var applicationBase = Path.GetDirectoryName(new Uri(typeof(CustomLifetimeMarshalByRefObject).Assembly.CodeBase).LocalPath);
                    var containerFolder = Path.GetDirectoryName(new Uri(typeof(T).Assembly.CodeBase).LocalPath);
                    var setup = new AppDomainSetup
                    {
                        ApplicationBase = applicationBase,
                        ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                        ApplicationName = AppDomainName,
                        PrivateBinPath = containerFolder.StartsWith(applicationBase, StringComparison.OrdinalIgnoreCase)
                                             ? containerFolder.Substring(applicationBase.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                             : null,
                    };

                    _AppDomain = AppDomain.CreateDomain(AppDomainName, null, setup);
                    _AppDomain.UnhandledException += AppDomain_UnhandledException;

                    foreach (var initialize in GetAppDomainInitializeDelegates() ?? new CrossAppDomainDelegate[0])
                    {
                        _AppDomain.DoCallBack(initialize);
                    }

                    var containerType = typeof(T);
                    Container = (T)_AppDomain.CreateInstanceAndUnwrap(containerType.Assembly.FullName, containerType.FullName);

                    var container = Container;
                    var path = ModulePathName;
                    var loading = Task.Run(() => container.Load(path, maxLoadTime));
                    if (!loading.Wait(TimeSpan.FromSeconds(maxLoadTime > 0 ? maxLoadTime : int.MaxValue / 1000)))
                    {
                        throw new TimeoutException($"'{ModulePathName}' did not load within {maxLoadTime} s");
                    }

                    if (loading.Result)
                    {
                        ModuleGuid = Container.ModuleGuid;
                        OnLoaded();
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    OnLoadException(exception is AggregateException aggregate ? aggregate.Flatten().InnerException : exception);
                }

                UnloadAppDomain();
                return false;
            }
        }

        /// <summary>
        /// Unloads the container, then the module's AppDomain.
        /// </summary>
        public void Unload(ModuleUnloadReason unloadReason)
        {
            lock (_Sync)
            {
                if (_AppDomain == null)
                {
                    return;
                }

                try
                {
                    Container?.Unload(unloadReason);
                }
                catch (Exception exception)
                {
                    OnContainerUnloadException(exception);
                }

                UnloadAppDomain();
            }
        }

        /// <summary>
        /// Delegates run inside the new AppDomain before the container is created (configuration, logging).
        /// </summary>
        protected virtual CrossAppDomainDelegate[] GetAppDomainInitializeDelegates()
        {
            return new CrossAppDomainDelegate[0];
        }

        /// <summary>
        /// Called after the module has loaded.
        /// </summary>
        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnLoadException(Exception exception)
        {
        }

        protected virtual void OnUnhandledException(Exception exception)
        {
        }

        protected virtual void OnContainerUnloadException(Exception exception)
        {
        }

        protected virtual void OnAppDomainUnloadException(Exception exception)
        {
        }

        private void UnloadAppDomain()
        {
            var appDomain = _AppDomain;
            _AppDomain = null;
            Container = null;

            if (appDomain == null)
            {
                return;
            }

            try
            {
                appDomain.UnhandledException -= AppDomain_UnhandledException;
                AppDomain.Unload(appDomain);
            }
            catch (Exception exception)
            {
                OnAppDomainUnloadException(exception);
            }
        }

        private void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception exception)
            {
                OnUnhandledException(exception);
            }
        }

        #endregion
    }
}
