namespace Torritix.RALTARIO.ViewModels
{
    using System;
    using System.Linq;
    using System.Reflection;

    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.GUI.Core;
    using Torritix.GUI.Core.Windows;

    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Locator for view models.
    /// </summary>
    public sealed class ViewModelLocator
    {
        /// <summary>
        /// Interface view model services provider.
        /// </summary>
        private readonly ServiceProvider _provider;

        /// <summary>
        /// Side bar view model instance.
        /// </summary>
        private ISideBarViewModel _SideBarViewModel;

        /// <summary>
        /// IActivityLogViewModel instance.
        /// </summary>
        private IActivityLogViewModel _ActivityLogViewModel;

        /// <summary>
        /// Main view model instance.
        /// </summary>
        private IMainViewModel _MainViewModel;

        /// <summary>
        /// System Details view model instance.
        /// </summary>
        private ISystemDetailsViewModel _SystemDetailsViewModel;

        /// <summary>
        /// IUpdateHistoryViewModel instance.
        /// </summary>
        private IUpdateHistoryViewModel _UpdateHistoryViewModel;

        /// <summary>
        /// IUpdateViewModel instance.
        /// </summary>
        private IUpdateViewModel _UpdateViewModel;

        /// <summary>
        /// ISettingsViewModel instance.
        /// </summary>
        private ISettingsViewModel _SettingsViewModel;

        /// <summary>
        /// IToastResultViewModel instance.
        /// </summary>
        private IToastResultViewModel _ToastResultViewModel;

        /// <summary>
        /// IAdvancedDriverRestoreSettingsViewModel instance.
        /// </summary>
        private IAdvancedDriverRestoreSettingsViewModel _AdvancedDriverRestoreSettingsViewModel;

        /// <summary>
        /// IDownloadLocationSettingsViewModel instance.
        /// </summary>
        private IDownloadLocationSettingsViewModel _DownloadLocationSettingsViewModel;

        /// <summary>
        /// ISourceLocationSettingsViewModel instance.
        /// </summary>
        private ISourceLocationSettingsViewModel _SourceLocationSettingsViewModel;

        /// <summary>
        /// ISetupViewModel instance.
        /// </summary>
        private ISetupViewModel _SetupViewModel;

        /// <summary>
        /// IUpdateFilterTabViewModel instance.
        /// </summary>
        private IUpdateFilterTabViewModel _FilterSettingsViewModel;

        /// <summary>
        /// IProxySettingsViewModel instance.
        /// </summary>
        private IProxySettingsViewModel _ProxySettingsViewModel;

        /// <summary>
        /// IScheduleTabViewModel instance.
        /// </summary>
        private IScheduleTabViewModel _scheduleTabViewModel;

        /// <summary>
        /// IImportExportTabViewModel instance.
        /// </summary>
        private IImportExportTabViewModel _importExportTabViewModel;

        /// <summary>
        /// IBIOSSettingsViewModel instance.
        /// </summary>
        private IBIOSSettingsViewModel _biosSettingsViewModel;

        /// <summary>
        /// IThirdPartyLicensesTabViewModel instance.
        /// </summary>
        private IThirdPartyLicensesTabViewModel _thirdPartyLicensesViewModel;

        /// <summary>
        /// IUserConsentViewModel instance.
        /// </summary>
        private IUserConsentViewModel _userConsentViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelLocator"/> class.
        /// </summary>
        public ViewModelLocator()
        {
            ServiceCollection serviceCollection = new ServiceCollection();
            // Both candidate namespaces are derived from this class's own namespace, so moving
            // ViewModelLocator changes which types are found.
            string baseViewModelNamespace = this.GetType().Namespace;

            // With the locator in Torritix.RALTARIO.ViewModels, this picks
            // Torritix.RALTARIO.ViewModels.Mock or Torritix.RALTARIO.ViewModels.Concrete. The ||
            // short-circuits, so the configuration flag is not read while designer mode is on.
            string strViewModelNamespace = (DesignerMode.IsEnabled || (bool)Torritix.App.Core.Configuration.RALTARIOCfg.UseMockViewModel) ? baseViewModelNamespace + ".Mock" : baseViewModelNamespace + ".Concrete";

            // This registers only classes that are defined in this assembly, sit in the chosen
            // namespace and implement IViewModel, directly or through an inherited interface. Each
            // such class must implement exactly one interface that itself extends IViewModel.
            // Single throws when there is none or more than one, for example when one view model
            // interface derives from another, and the constructor then fails.
            var viewModelInterfaceImplDictionary = from item in this.GetType().GetTypeInfo()?.Assembly?.DefinedTypes
                                                   where item.Namespace == strViewModelNamespace && item.IsClass && item.ImplementedInterfaces.Any(subItem => subItem == typeof(IViewModel))
                                                   select new { InterfaceType = item.ImplementedInterfaces.Single(subItem => subItem.GetTypeInfo().ImplementedInterfaces.Any(subSubItem => subSubItem == typeof(IViewModel))), ClassType = item.AsType() };

            // The query is deferred, so the type scan and the Single checks run only when this
            // loop enumerates it.
            foreach (var item in viewModelInterfaceImplDictionary)
            {
                // With singleton registration, the provider builds each class once, on first
                // request. If two classes map to the same interface, the later registration is the
                // one resolved. AddSingleton returns the collection only for chaining, so the
                // result is discarded.
                _ = serviceCollection.AddSingleton(item.InterfaceType, item.ClassType);
            }

            // Registrations are fixed once the provider is built. Lookups happen later in the
            // properties below, so a missing class for an interface makes GetRequiredService throw
            // on first property access, not here. The fields only cache the provider's singleton,
            // so repeated access returns the same instance.
            this._provider = serviceCollection.BuildServiceProvider();
        }

        /// <summary>
        /// Gets side bar view model.
        /// </summary>
        public ISideBarViewModel SideBarViewModel => this._SideBarViewModel ?? (this._SideBarViewModel = this._provider.GetRequiredService<ISideBarViewModel>());

        /// <summary>
        /// Gets a ActivityLogViewModel
        /// </summary>
        public IActivityLogViewModel ActivityLogViewModel => this._ActivityLogViewModel ?? (this._ActivityLogViewModel = this._provider.GetRequiredService<IActivityLogViewModel>());

        /// <summary>
        /// Gets main view model.
        /// </summary>
        public IMainViewModel MainViewModel => this._MainViewModel ?? (this._MainViewModel = this._provider.GetRequiredService<IMainViewModel>());

        /// <summary>
        /// Gets system details view model.
        /// </summary>
        public ISystemDetailsViewModel SystemDetailsViewModel => this._SystemDetailsViewModel ?? (this._SystemDetailsViewModel = this._provider.GetRequiredService<ISystemDetailsViewModel>());

        /// <summary>
        /// Gets a UpdateHistoryViewModel
        /// </summary>
        public IUpdateHistoryViewModel UpdateHistoryViewModel => this._UpdateHistoryViewModel ?? (this._UpdateHistoryViewModel = this._provider.GetRequiredService<IUpdateHistoryViewModel>());

        /// <summary>
        /// Gets a UpdateViewModel
        /// </summary>
        public IUpdateViewModel UpdateViewModel => this._UpdateViewModel ?? (this._UpdateViewModel = this._provider.GetRequiredService<IUpdateViewModel>());

        /// <summary>
        /// Gets a SettingsViewModel
        /// </summary>
        public ISettingsViewModel SettingsViewModel => this._SettingsViewModel ?? (this._SettingsViewModel = this._provider.GetRequiredService<ISettingsViewModel>());

        /// <summary>
        /// Gets a ToastResultViewModel
        /// </summary>
        public IToastResultViewModel ToastResultViewModel => this._ToastResultViewModel ?? (this._ToastResultViewModel = this._provider.GetRequiredService<IToastResultViewModel>());

        /// <summary>
        /// Gets an AdvancedDriverRestoreSettingsViewModel
        /// </summary>
        public IAdvancedDriverRestoreSettingsViewModel AdvancedDriverRestoreSettingsViewModel => this._AdvancedDriverRestoreSettingsViewModel ?? (this._AdvancedDriverRestoreSettingsViewModel = this._provider.GetRequiredService<IAdvancedDriverRestoreSettingsViewModel>());

        /// <summary>
        /// Gets an DownloadLocationSettingsViewModel
        /// </summary>
        public IDownloadLocationSettingsViewModel DownloadLocationSettingsViewModel => this._DownloadLocationSettingsViewModel ?? (this._DownloadLocationSettingsViewModel = this._provider.GetRequiredService<IDownloadLocationSettingsViewModel>());

        /// <summary>
        /// Gets an SourceLocationSettingsViewModel
        /// </summary>
        public ISourceLocationSettingsViewModel SourceLocationSettingsViewModel => this._SourceLocationSettingsViewModel ?? (this._SourceLocationSettingsViewModel = this._provider.GetRequiredService<ISourceLocationSettingsViewModel>());

        /// <summary>
        /// Gets an SetupViewModel
        /// </summary>
        public ISetupViewModel SetupViewModel => this._SetupViewModel ?? (this._SetupViewModel = this._provider.GetRequiredService<ISetupViewModel>());

        /// <summary>
        /// Gets the FilterSettingsViewModel.
        /// </summary>
        /// <value>
        /// The FilterSettingsViewModel.
        /// </value>
        public IUpdateFilterTabViewModel FilterSettingsViewModel => this._FilterSettingsViewModel ?? (this._FilterSettingsViewModel = this._provider.GetRequiredService<IUpdateFilterTabViewModel>());

        /// <summary>
        /// Gets the ProxySettingsViewModel.
        /// </summary>
        /// <value>
        /// The ProxySettingsViewModel.
        /// </value>
        public IProxySettingsViewModel ProxySettingsViewModel => this._ProxySettingsViewModel ?? (this._ProxySettingsViewModel = this._provider.GetRequiredService<IProxySettingsViewModel>());

        /// <summary>
        /// Gets the ScheduleTabViewModel.
        /// </summary>
        /// <value>
        /// The ScheduleTabViewModel.
        /// </value>
        public IScheduleTabViewModel ScheduleTabViewModel => this._scheduleTabViewModel ?? (this._scheduleTabViewModel = this._provider.GetRequiredService<IScheduleTabViewModel>());

        /// <summary>
        /// Gets the ImportExportTabViewModel.
        /// </summary>
        /// <value>
        /// The ImportExportTabViewModel.
        /// </value>
        public IImportExportTabViewModel ImportExportTabViewModel => this._importExportTabViewModel ?? (this._importExportTabViewModel = this._provider.GetRequiredService<IImportExportTabViewModel>());

        /// <summary>
        /// Gets the BIOSSettingsViewModel.
        /// </summary>
        /// <value>
        /// The BIOSSettingsViewModel.
        /// </value>
        public IBIOSSettingsViewModel BIOSSettingsViewModel => this._biosSettingsViewModel ?? (this._biosSettingsViewModel = this._provider.GetRequiredService<IBIOSSettingsViewModel>());

        /// <summary>
        /// Gets the ThirdPartyLicensesTabViewModel.
        /// </summary>
        /// <value>
        /// The ThirdPartyLicensesTabViewModel.
        /// </value>
        public IThirdPartyLicensesTabViewModel ThirdPartyLicensesTabViewModel => this._thirdPartyLicensesViewModel ?? (this._thirdPartyLicensesViewModel = this._provider.GetRequiredService<IThirdPartyLicensesTabViewModel>());

        /// <summary>
        /// Gets the UserConsentViewModel.
        /// </summary>
        /// <value>
        /// The UserConsentViewModel.
        /// </value>
        public IUserConsentViewModel UserConsentViewModel => this._userConsentViewModel ?? (this._userConsentViewModel = this._provider.GetRequiredService<IUserConsentViewModel>());
    }
}
