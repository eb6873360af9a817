/*
 * Contract for source location settings: a read-only observable LocationItem collection, a
 * settable array of catalog paths, and a custom path with its add flag and message. It also has
 * the default catalog switch and ValidateCatalogLocation.
 */
using Torritix.RALTARIO.ViewModels.Extensions;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface ISourceLocationSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        ObservableCollection<LocationItem> Locations { get; }

        /// <summary>
        /// Locations and CatalogsPath are separate members, so keeping them in step is left to the
        /// implementer.
        /// </summary>
        string[] CatalogsPath { get; set; }

        bool IsAddNewCatalogEnabled { get; }

        string CatalogPathValidationMessage { get; }

        string CustomCatalogPath { get; set; }

        bool IsEnableDefaultTorritixCatalog { get; }

        bool EnableDefaultTorritixCatalog { get; set; }


        bool ValidateCatalogLocation();
    }
}
