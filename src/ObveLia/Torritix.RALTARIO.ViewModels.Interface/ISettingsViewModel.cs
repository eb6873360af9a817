/*
 * Contract for the settings window: a selected tab, a save-or-cancel command, a restore-defaults
 * flag, a call to update the settings views, and validation of a whole view and of a single path.
 */
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Constants;
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface ISettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        SettingsTab SelectedTab { get; set; }

        ICommand SaveOrCancelUserChangesCommand { get; }

        bool IsRestoreDefaultEnabled { get; set; }        

        void UpdateSettingsViews();

        /// <summary>
        /// Takes the SettingsView itself rather than a view model, so callers need the view
        /// instance.
        /// </summary>
        bool ValidateSettings(SettingsView settingsView);

        bool ValidatePath(string path);
    }
}
