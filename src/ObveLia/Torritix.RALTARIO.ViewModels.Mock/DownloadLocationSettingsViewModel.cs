namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core;

    /// <summary>
    /// DownloadLocationSettingsViewModel.
    /// </summary>
    public class DownloadLocationSettingsViewModel : DownloadLocationSettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadLocationSettingsViewModel"/> class.
        /// </summary>
        public DownloadLocationSettingsViewModel()
        {
        }
    }

}
