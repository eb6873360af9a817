/*
 * Contract for the system details view: a settable SystemDetailsEntryItem list with settable sort
 * state, an export command with its validation message, availability and loading flags, and
 * GetInventoryData.
 */
using Torritix.GUI.Core.Extensions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface ISystemDetailsViewModel : IViewModel, INotifyPropertyChanged
    {
        List<SystemDetailsEntryItem> DetailListing { get; set; }

        /// <summary>
        /// Unlike the activity log contract, sort column and direction here can be set from
        /// outside.
        /// </summary>
        string SortColumn { get; set; }

        ListSortDirection SortDirection { get; set; }

        ICommand ExportCommand { get; }

        bool IsSystemDetailAvailable { get; }

        bool IsLoading { get; }

        void GetInventoryData();

        string SystemDetailsExportPathValidationMessage { get; set; }
    }
}
