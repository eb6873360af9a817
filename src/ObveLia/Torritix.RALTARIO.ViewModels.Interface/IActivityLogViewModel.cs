/*
 * Contract for the activity log view: a settable LogEntryItem list and a separate export list,
 * read-only sort column and direction, and date-range options with a settable selection. It also
 * has a refresh call and an export-path validation message.
 */
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IActivityLogViewModel : IViewModel, INotifyPropertyChanged
    {
        List<LogEntryItem> LogDetail { get; set; }

        string SortColumn { get; }

        ListSortDirection SortDirection { get; }

        List<LogDateRangeOption> LogDateRangeOptions { get; }
        LogDateRangeOption LogDateRangeValue { get; set; }
        List<LogEntryItem> ExportDetail { get; set; }
        void RefreshActivityLog();
        string ActivityExportPathValidationMessage { get; set; }
    }
}
