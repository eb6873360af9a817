namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core.Constants;

    /// <summary>
    /// BIOSSettingsViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.BIOSSettingsViewModelBase" />
    public sealed class BIOSSettingsViewModel : BIOSSettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BIOSSettingsViewModel"/> class.
        /// </summary>
        public BIOSSettingsViewModel()
        {
        }
    }
}
