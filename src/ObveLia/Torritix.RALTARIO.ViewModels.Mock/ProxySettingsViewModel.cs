namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core.Constants;

    /// <summary>
    /// ProxySettingsViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.ProxySettingsViewModelBase" />
    public sealed class ProxySettingsViewModel : ProxySettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProxySettingsViewModel"/> class.
        /// </summary>
        public ProxySettingsViewModel()
        {
        }
    }
}
