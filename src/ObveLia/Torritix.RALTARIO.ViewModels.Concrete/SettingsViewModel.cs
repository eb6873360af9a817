/*
 * Sealed view model marked Obsolete that adds nothing to its base.
 */
using Torritix.RALTARIO.ViewModels.Base;
using System;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    [Obsolete]
    public sealed class SettingsViewModel : SettingsViewModelBase
    {
    }
}
