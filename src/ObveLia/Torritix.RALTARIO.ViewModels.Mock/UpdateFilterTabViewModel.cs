namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core;

    /// <summary>
    /// UpdateFilterTabViewModel.
    /// </summary>
    public class UpdateFilterTabViewModel : UpdateFilterTabViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateFilterTabViewModel"/> class.
        /// </summary>
        public UpdateFilterTabViewModel()
        {
        }
    }
}
