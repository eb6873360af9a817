namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core.Constants;

    /// <summary>
    /// SourceLocationSettingsViewModel.
    /// </summary>
    public sealed class SourceLocationSettingsViewModel : SourceLocationSettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceLocationSettingsViewModel"/> class.
        /// </summary>
        public SourceLocationSettingsViewModel()
        {
        }
    }
}
