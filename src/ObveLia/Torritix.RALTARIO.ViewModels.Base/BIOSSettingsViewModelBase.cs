/*
 * Backs the BIOS settings tab. It holds a flag for showing the password as plain text, limited by
 * whether the credential control is enabled. It also holds the SuspendBitLocker setting, stored in
 * Settings.General through UpdateViewSetting, and a command that clears the password box on the
 * settings window.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Resources;
using Loc = Torritix.GUI.Core.Resources.Localization;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class BIOSSettingsViewModelBase : ViewModel, IBIOSSettingsViewModel, IViewModel
    {
        private bool _showPlainTextIsEnabled;
        private DelegateCommand<Torritix_Window> _clearPasswordCmd;

        public bool ShowPlainTextIsEnabled
        {
            get
            {
                return _showPlainTextIsEnabled;
            }

            set
            {
                SetProperty(ref _showPlainTextIsEnabled, value);
            }
        }

        public bool IsBIOSCredentialEnabled => Common.IsControlEnabled();

        public bool SuspendBitLocker
        {
            get
            {
                return Settings.General.SuspendBitLocker;
            }

            set
            {
                UpdateViewSetting(() => Settings.General.SuspendBitLocker = value);
            }
        }

        public bool IsSuspendBitLockerEnabled => Common.IsControlEnabled();

        public BIOSSettingsViewModelBase()
            : base()
        {
        }

        public override void OnNewSession()
        {
        }

        public void EnableOrDisableShowPlainText(bool enable)
        {
            // Example: with enable true but IsBIOSCredentialEnabled false, the flag becomes false,
            // so it can turn on only while the control is enabled.
            ShowPlainTextIsEnabled = IsBIOSCredentialEnabled && enable;
        }

        #region ClearPasswordCommand
        /// <summary>
        /// Created once on first read and cached in the field.
        /// </summary>
        public ICommand ClearPasswordCommand => _clearPasswordCmd ?? (_clearPasswordCmd = new DelegateCommand<Torritix_Window>(DoClearPassword, null));

        private void DoClearPassword(Torritix_Window owner)
        {
            // The password box belongs to the BIOS tab of SettingsView, so any other owner type,
            // or null, makes the command a no-op.
            var settingsView = owner as SettingsView;
            if (settingsView == null)
            {
                return;
            }

            // Clear password box
            settingsView.biosTabView.ClearPwdBox();
        }

        #endregion
    }
}
