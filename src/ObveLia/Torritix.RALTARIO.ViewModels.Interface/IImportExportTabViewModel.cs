/*
 * Contract for the import and export tab: export and import commands, a read-only enabled flag and
 * a read-only export-path validation message.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IImportExportTabViewModel : IViewModel, INotifyPropertyChanged
    {
        ICommand ExportSettingsCommand { get; }

        ICommand ImportSettingsCommand { get; }

        bool IsImportExportEnabled { get; }

        string ExportPathValidationMessage { get; }
    }
}
