namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;
    
    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core.Constants;

    /// <summary>
    /// SetupViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.SetupViewModelBase" />
    public sealed class SetupViewModel : SetupViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetupViewModel"/> class.
        /// </summary>
        public SetupViewModel()
        {
        }
    }
}
