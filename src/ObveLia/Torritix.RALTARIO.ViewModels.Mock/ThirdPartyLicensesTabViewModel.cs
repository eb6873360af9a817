namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core;

    /// <summary>
    /// ThirdPartyLicensesTabViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.ThirdPartyLicensesTabViewModelBase" />
    public sealed class ThirdPartyLicensesTabViewModel : ThirdPartyLicensesTabViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdPartyLicensesTabViewModel"/> class.
        /// </summary>
        public ThirdPartyLicensesTabViewModel()
        {
        }
    }
}
