/*
 * Contract for advanced driver restore settings: an enable toggle, a read-only availability flag,
 * a cab source flag and cab path, a browse command, and ValidateAdr returning a bool beside a
 * settable validation message.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IAdvancedDriverRestoreSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        bool IsAdvancedDriverRestoreEnabled { get; set; }

        bool IsFeatureAvailableEnabled { get; }

        bool IsCabSourceTorritix { get; set; }

        string CabPath { get; set; }

        bool IsCabSourceTorritixEnabled { get; }

        string DriverLibraryLocationValidationMessage { get; set; }

        ICommand BrowseCabFilePathCommand { get; }

        bool ValidateAdr();
    }
}
