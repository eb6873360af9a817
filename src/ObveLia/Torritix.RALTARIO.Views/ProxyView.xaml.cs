/*
 * Code-behind for the proxy settings panel. A saved credential shows only as a fixed placeholder.
 * The first focus on the password box wipes both the box and the saved credential, and leaving the
 * box encrypts its content back into settings. Port text is checked after each paste and must be
 * all digits and in range; the saved port is restored when port validation is off. Spaces are kept
 * out of the server box, and focus goes to the first field the view model flags, waiting for
 * Loaded when needed.
 */
using Torritix.Clarity.Controls;
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ProxyView.xaml
    /// </summary>
    public partial class ProxyView : UserControl
    {
        /// <summary>
        /// Created only outside designer mode, so it stays null in the designer.
        /// </summary>
        private readonly ILog _logger;

        public ProxyView()
        {
            try
            {
             
                if (!DesignerMode.IsEnabled)
                {
                    _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                }
               
                InitializeComponent();
                // handledEventsToo is true so CommandExecuted still runs after the text box has
                // already handled a command such as Paste.
                port.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(CommandExecuted), true);
                this.server.PreviewKeyDown += new KeyEventHandler(ServerPreviewTextInput);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }
        

        public void OnNewSession()
        {
            // The saved credential is never decrypted into the box; a fixed placeholder stands in
            // and the plain-text option is disabled, while an empty credential goes through
            // ClearPwdBox.
            if (!string.IsNullOrEmpty(Settings.General.CustomProxySettings.ProxyAuthentication.Credential))
            {
                hiddenTextBox.Password = "********";
                App.Current.ViewModelLocator.ProxySettingsViewModel.EnableOrDisableShowPlainText(false);
            }
            else
            {
                ClearPwdBox();
            }
        }

        public void ClearPwdBox()
        {
            hiddenTextBox.Clear();
            // This erases the saved credential too, not only the box, then re-enables the
            // plain-text option.
            Settings.General.CustomProxySettings.ProxyAuthentication.Credential = string.Empty;
            App.Current.ViewModelLocator.ProxySettingsViewModel.EnableOrDisableShowPlainText(true);
        }

        public void OnCloseSettings()
        {
            hiddenTextBox.Clear();
            visibleTextBox.Clear();
        }

        private void PlainText_VisiblityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing the plain-text box copies the password into it; hiding it empties it. With
            // the placeholder present, only asterisks are copied.
            if ((bool) e.NewValue)
            {
                var securePassword =  hiddenTextBox.SecurePassword;
                visibleTextBox.Text = SecureStringUtil.ConvertSecureStringToString(securePassword);
            }
            else
            {
                visibleTextBox.Clear();
            }
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The first focus discards the placeholder and the saved credential; unsubscribing
            // afterwards keeps later focus changes from wiping what was typed.
            ClearPwdBox();
            hiddenTextBox.GotFocus -= this.PasswordBox_GotFocus;
        }

        private void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whatever the box holds on leaving, even nothing, is encrypted and saved.
            Settings.General.CustomProxySettings.ProxyAuthentication.Credential =
                Settings.EncyptSecureString(hiddenTextBox.SecurePassword);
        }

        private void CommandExecuted(object sender, RoutedEventArgs e)
        {
            try
            {
                var args = e as ExecutedRoutedEventArgs;
                if (args != null && args.Command == ApplicationCommands.Paste)
                {
                    // Handled means the paste already ran, so port.Text holds the result to check.
                    if (e.Handled)
                    {
                        try
                        {
                            // Digits only, empty included; empty text then fails Convert.ToInt32
                            // and too many digits overflow, both landing in the catch as invalid.
                            // For example, 8080 reaches the range check while 80a throws at once.
                            var reg = new Regex("^\\d*$");

                            if (reg.IsMatch(this.port.Text))
                            {
                                //Throw exception based on the result of this validation
                                if (!ProxyUriUtility.IsPortNumberInRange(Convert.ToInt32(this.port.Text)))
                                    throw new Exception();
                            }
                            else
                            {
                                throw new Exception();
                            }

                        }
                        catch
                        {
                            // With port validation off the saved port is put back; the warning
                            // shows either way.
                            if (!App.Current.ViewModelLocator.ProxySettingsViewModel.ValidatePortIsEnabled)
                                this.port.Text = Settings.General.CustomProxySettings.Port.ToString();

                            Torritix_MessageBox.Show(Window.GetWindow(this) as Torritix_Window, (string) FindResource("localProxyInvalidPortHeading"),
                                (string) FindResource("localProxyInvalidPortMessage"),
                                MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, false);
                        }
                    }
                }
                else
                {
                    // Any other command leaving a space drops the final character, so 80 followed
                    // by a space becomes 80, with the caret moved to the end.
                    if (this.port.Text != string.Empty && this.port.Text.Contains(" "))
                    {
                        //Remove last character if input value typed has space
                        this.port.Text = this.port.Text.Remove(this.port.Text.Length - 1);
                        this.port.Select(this.port.Text.Length, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        private void DefaultProxyChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.Current.ViewModelLocator.ProxySettingsViewModel.Port.HasValue)
                    this.port.Text = string.Empty;

                App.Current.ViewModelLocator.ProxySettingsViewModel.ValidatePortIsEnabled = false;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        #region RestrictPasting and space

        private void ServerPreviewTextInput(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        #endregion

        public void SetFocus()
        {
            if (App.Current.ViewModelLocator.SettingsViewModel.SelectedTab == SettingsTab.Proxy)
            {
                SetFocusEventHandler(null, null);
            }
            else
            {
                Loaded += SetFocusEventHandler;
            }
        }
        private void SetFocusEventHandler(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes a deferred request run only once; removing a handler that
            // was never added has no effect.
            Loaded -= SetFocusEventHandler;

            IProxySettingsViewModel vm = (IProxySettingsViewModel) (App.Current.ViewModelLocator.ProxySettingsViewModel);
            // Priority is server, then port, then user name; if none is flagged, focus is left
            // alone.
            if (vm.MandatoryServerTextIsEnabled || vm.ValidateServerIsEnabled)
            {
                server.Focus();
            }
            else if (vm.ValidatePortIsEnabled)
            {
                port.Focus();
            }
            else if (vm.MandatoryUnameTextIsEnabled)
            {
                proxyUserName.Focus();
            }
        }
    }
}
