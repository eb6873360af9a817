namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;
   
    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.GUI.Core.Constants;

    /// <summary>
    /// MainViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.MainViewModelBase" />
    public sealed class MainViewModel : MainViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        public MainViewModel()
        {
        }
    }
}
