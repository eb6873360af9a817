/*
 * Sealed concrete view model that adds nothing to its base class.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class DownloadLocationSettingsViewModel : DownloadLocationSettingsViewModelBase
    {
    }
}
