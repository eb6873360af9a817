/*
 * Contract for BIOS settings: read-only credential and BitLocker availability flags, a settable
 * BitLocker suspend choice, and plain-text display set by property or by
 * EnableOrDisableShowPlainText. It also has a clear-password command.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IBIOSSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        bool IsBIOSCredentialEnabled { get; }

        bool SuspendBitLocker { get; set; }

        bool IsSuspendBitLockerEnabled { get; }

        void EnableOrDisableShowPlainText(bool enable);
        bool ShowPlainTextIsEnabled { get; set; }

        ICommand ClearPasswordCommand { get; }

    }
}
