/*
 * Contract for the download location setting: a settable path, a command to select it, a read-only
 * enabled flag and message, and ValidateDownloadLocation returning a bool.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IDownloadLocationSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        string DownloadPath { get; set; }

        ICommand SelectDownloadPathCommand { get; }

        bool IsDownloadPathEnabled { get; }

        string DownloadPathValidationMessage { get; }

        bool ValidateDownloadLocation();
    }
}
