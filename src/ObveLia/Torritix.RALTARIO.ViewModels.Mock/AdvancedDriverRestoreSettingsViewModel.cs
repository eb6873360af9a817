namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.Obviria.UpdateClient;

    using Torritix.GUI.Core.Constants;
    using Torritix.GUI.Core.Windows;

    /// <summary>
    /// AdvancedDriverRestoreSettingsViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.AdvancedDriverRestoreSettingsViewModelBase" />
    public sealed class AdvancedDriverRestoreSettingsViewModel : AdvancedDriverRestoreSettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedDriverRestoreSettingsViewModel"/> class.
        /// </summary>
        public AdvancedDriverRestoreSettingsViewModel()
        {
        }
    }
}
