namespace Torritix.RALTARIO.ViewModels.Mock
{
    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.GUI.Core;

    /// <summary>
    /// ImportExportTabViewModel
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.ImportExportTabViewModelBase" />
    public sealed class ImportExportTabViewModel : ImportExportTabViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExportTabViewModel"/> class.
        /// </summary>
        public ImportExportTabViewModel()
        {
        }
    }
}
