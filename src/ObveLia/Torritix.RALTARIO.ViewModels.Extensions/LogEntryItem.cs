/*
 * Wraps a log entry for display, with flags for errors and extra detail. Its show-more command is
 * created once, on first access, and opens an ActivityLogInfoView bound to this item.
 */
using System.Windows.Input;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class LogEntryItem
    {
        public LogEntry Entry { get; set; }

        public bool HasMoreInfo { get; set; }
        
        public string DataType { get; set; }
        
        public bool IsError { get; set; }

        private DelegateCommand _showMoreCmd;

        public ICommand CloseCommand { get; set; }

        public ICommand ShowMoreInformationCommand
        {
            get
            {
                return _showMoreCmd ?? (_showMoreCmd = new DelegateCommand(DoShowMoreInformation));
            }
        }

        private void DoShowMoreInformation()
        {
            var display = new ActivityLogInfoView { DataContext = this };
            
            // ShowDialog makes the window modal, so the command returns only after the window
            // closes.
            display.ShowDialog();
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
