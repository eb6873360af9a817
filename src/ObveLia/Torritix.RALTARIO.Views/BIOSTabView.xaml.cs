/*
 * Handles the BIOS password box on the settings tab. A saved credential is shown as a fixed mask,
 * not its real value. The first focus on the box wipes both the mask and the saved credential so
 * the user types a new one, and leaving the box encrypts the typed password into settings. A
 * plain-text box mirrors the password only while it is visible.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using System.Windows.Controls;
using System.Windows;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for BIOSTabView.xaml
    /// </summary>
    public partial class BIOSTabView : UserControl
    {
        public BIOSTabView()
        {
            InitializeComponent();
        }

        public void OnNewSession()
        {
            if(!string.IsNullOrEmpty((string)Settings.General.BIOSCredential)) 
            {
                hiddenTextBox.Password = "********";
                // Removing the handler before adding it keeps a single subscription when a new
                // session starts more than once.
                hiddenTextBox.GotFocus -= new RoutedEventHandler(PasswordBox_GotFocus);
                hiddenTextBox.GotFocus += new RoutedEventHandler(PasswordBox_GotFocus);
                App.Current.ViewModelLocator.BIOSSettingsViewModel.EnableOrDisableShowPlainText(false);
            }
            else
            {
                ClearPwdBox();
            }
        }

        public void ClearPwdBox()
        {
            hiddenTextBox.Clear();
            Settings.General.BIOSCredential = (ConfigValue<string>)string.Empty;
            App.Current.ViewModelLocator.BIOSSettingsViewModel.EnableOrDisableShowPlainText(true);
        }

        public void OnCloseSettings()
        {
            this.hiddenTextBox.Clear();
            this.visibleTextBox.Clear();
        }

        private void PlainText_VisiblityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                visibleTextBox.Text = SecureStringUtil.ConvertSecureStringToString(hiddenTextBox.SecurePassword);
            }
            else
            {
                visibleTextBox.Clear();
            }
        }
        
        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The mask is not the real password, so editing starts from an empty box. The handler
            // then unsubscribes so that later focus keeps what was typed.
            ClearPwdBox();
            hiddenTextBox.GotFocus -= new RoutedEventHandler(PasswordBox_GotFocus);
        }

        private void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Settings.General.BIOSCredential = (ConfigValue<string>)Settings.EncyptSecureString(hiddenTextBox.SecurePassword);
        }
        
    }
}
