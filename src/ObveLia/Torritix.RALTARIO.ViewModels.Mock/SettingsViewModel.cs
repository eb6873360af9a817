namespace Torritix.RALTARIO.ViewModels.Mock
{
    using System;

    using Torritix.RALTARIO.ViewModels.Interface;
    
    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core.Constants;

    /// <summary>
    /// SettingsViewModel depreciated class
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.SettingsViewModelBase" />
    [Obsolete]
    public sealed class SettingsViewModel : SettingsViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsViewModel"/> class.
        /// </summary>
        public SettingsViewModel()
        {
        }
    }
}
