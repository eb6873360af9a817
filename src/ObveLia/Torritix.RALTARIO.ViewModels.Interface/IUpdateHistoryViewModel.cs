using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Extensions;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IUpdateHistoryViewModel : IViewModel, INotifyPropertyChanged
    {
        void Initialize();

        /// <summary>
        /// HistoryDetail holds UpdateHistoryItem values, while GetHistory returns LogEntry values;
        /// the two types differ.
        /// </summary>
        List<UpdateHistoryItem> HistoryDetail { get; set; }

        string SortColumn { get; set; }

        ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Returns the logs for the past x days.
        /// </summary>
        /// <returns>Log entry list.</returns>
        List<LogEntry> GetHistory();
    }
}
