/*
 * Concrete source-location settings view model that adds nothing to its base; its constructor is
 * empty.
 */
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SourceLocationSettingsViewModel : SourceLocationSettingsViewModelBase
    {
        public SourceLocationSettingsViewModel()
        {
        }
    }
}
