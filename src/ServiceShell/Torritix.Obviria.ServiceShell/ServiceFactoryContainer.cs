using System;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Loader;
using Torritix.Obviria.ServiceShell.Logger;

namespace Torritix.Obviria.ServiceShell
{
    /// <summary>
    /// Service factory container where you can load/unload instance of service module
    /// </summary>
    public sealed class ServiceFactoryContainer : AppDomainModuleContainer<EmbeddedServiceFactoryContainer>
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceFactoryContainer));

        private readonly IReferenceCountable _ReferenceCountable;

        /// <summary>
        /// Occurs when a service is changing state
        /// </summary>
        public event ValueChangeEventHandler<ServiceState> StateChanging;

        /// <summary>
        /// Occurs when a service is changed state
        /// </summary>
        public event ValueChangeEventHandler<ServiceState> StateChanged;

        /// <summary>
        /// Gets the service state
        /// </summary>
        public ServiceState State => Container.State;

        /// <summary>
        /// Gets the factory descriptor
        /// </summary>
        public ServiceFactoryDescriptor FactoryDescriptor => Container.FactoryDescriptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceFactoryContainer"/> class.
        /// </summary>
        public ServiceFactoryContainer()
        {
            // Unloading is delegated to the reference counter, which calls UnloadServiceFactory.
            _ReferenceCountable = new ReferenceCountable<ServiceFactoryContainer>(UnloadServiceFactory);
        }

        /// <summary>
        /// <para>Cleans up and prepares the container environment after the service module has loaded.</para>
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // State events can only be hooked once Container exists after load. They are re-raised
            // with this container as sender.
            Container.StateChanging += Container_StateChanging;
            Container.StateChanged += Container_StateChanged;
        }

        /// <summary>
        /// Increments reference to a service
        /// </summary>
        /// <returns></returns>
        public int AddRef()
        {
            // If the ping throws, the count is left unchanged.
            Container.Ping();
            return _ReferenceCountable.AddRef();
        }

        /// <summary>
        /// Decrements reference to a service
        /// </summary>
        /// <param name="unregisterReason"></param>
        /// <returns></returns>
        public int Release(ModuleUnregisterReason unregisterReason)
        {
            return _ReferenceCountable.Release(unregisterReason);
        }

        /// <summary>
        /// These run inside the module AppDomain, which has its own static state. Configuration
        /// comes before logging, in the same order as Main.
        /// </summary>
        protected override CrossAppDomainDelegate[] GetAppDomainInitializeDelegates()
        {
            return new CrossAppDomainDelegate[]
            {
                ConfigureConfiguration.Default,
                ConfigureLogManager.Default
            };
        }

        protected override void OnLoadException(Exception exception)
        {
            base.OnLoadException(exception);
            _Logger.Error($"Unable to load '{ModulePathName}' service module", exception);
        }

        protected override void OnUnhandledException(Exception exception)
        {
            base.OnUnhandledException(exception);
            _Logger.Fatal($"Unhandled exception in '{AppDomainName}' of service module", exception);
        }

        protected override void OnContainerUnloadException(Exception exception)
        {
            base.OnContainerUnloadException(exception);
            _Logger.Warn("Unable to unload service container", exception);
        }

        protected override void OnAppDomainUnloadException(Exception exception)
        {
            base.OnAppDomainUnloadException(exception);
            _Logger.Warn($"Unable to unload '{AppDomainName}' AppDomain of service module", exception);
        }

        private void OnStateChanging(ValueChangeEventArgs<ServiceState> e)
        {
            // Raises nothing when there are no subscribers.
            StateChanging?.Invoke(this, e);
        }

        private void OnStateChanged(ValueChangeEventArgs<ServiceState> e)
        {
            StateChanged?.Invoke(this, e);
        }

        private void Container_StateChanging(object sender, ValueChangeEventArgs<ServiceState> e)
        {
            OnStateChanging(e);
        }

        private void Container_StateChanged(object sender, ValueChangeEventArgs<ServiceState> e)
        {
            OnStateChanged(e);
        }

        private void UnloadServiceFactory(object state)
        {
            Unload((ModuleUnloadReason) state);
        }
    }
}
