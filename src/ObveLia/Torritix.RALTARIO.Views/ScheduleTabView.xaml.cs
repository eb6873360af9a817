/*
 * Code-behind for the schedule settings tab: it watches paste and other commands on five numeric
 * text boxes and, through ValidateInputFields, either resets a box and shows a warning dialog or
 * just moves the caret. A paste is judged after it has run, by parsing the whole box as an
 * integer, with the delay-days box also limited to 0 through 45. SetFocus reads the validation
 * message blocks and focuses the first field whose message is not blank.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.Clarity.Controls;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;

using Torritix.GUI.Core.Windows;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ScheduleTabView.xaml
    /// </summary>
    public partial class ScheduleTabView : UserControl
    {
        private readonly ILog _logger;

        public ScheduleTabView()
        {
            InitializeComponent();

            // handledEventsToo is true so RestrictPasting still sees Paste after the text box has
            // already handled it.
            this.tbox_deferralInterval.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(RestrictPasting),true);
            this.tbox_deferredCount.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(RestrictPasting),true);
            this.DeferRestartInterval.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(RestrictPasting),true);
            this.DeferRestartCount.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(RestrictPasting),true);
            this.tbox_delayDays.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(RestrictPasting),true);
        }

        private void RestrictPasting(object sender, RoutedEventArgs e)
        {
            // Name and text are captured before the paste check; the text is the box's content
            // after the command ran.
            string controlName = (sender as Control).Name;
            string text = (sender as TextBox).Text;
            try
            {               
                ExecutedRoutedEventArgs args = e as ExecutedRoutedEventArgs;

                // Only Paste gets the parse check; any other executed command falls to the space
                // handling below.
                if (args != null && args.Command == ApplicationCommands.Paste)
                {
                    if (e.Handled)
                    {
                        try
                        {
                            // Empty, non-numeric and overflowing text all throw here and count as
                            // an invalid paste; negative numbers parse and pass for every box
                            // except delay days.
                            int result = Convert.ToInt32(text);

                            //Throw exception based on the result of this validation
                            if (string.Equals(controlName, "tbox_delayDays", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Delay days must lie in 0 to 45: a pasted 46 throws and is
                                // rejected, while 45 is kept.
                                if (result < 0 || result > 45)
                                {
                                    throw new Exception();
                                }                              
                            }                           
                        }
                        catch
                        {
                            // Every failure, from parsing or the range check, goes to
                            // ValidateInputFields with the paste flag, which resets that box and
                            // warns.
                            ValidateInputFields(controlName,text,true);
                        }

                    }
                }
                else
                {
                    // For other commands, text containing a space is shortened by its final
                    // character and that length is handed on for caret placement; for example, 12
                    // followed by a space gives length 2.
                    if (text != string.Empty && text.Contains(" "))
                    {
                        //Remove last character if input value typed has space
                        text = text.Remove(text.Length - 1);
                        ValidateInputFields(controlName, text);                                       
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }

        public void SetFocus()
        {
            SetFocusEventHandler();
        }

        private void SetFocusEventHandler()
        {
            // Checks run in a fixed order and stop at the first non-blank message, so only one
            // field gets focus; the delay-days box has no message here and is never chosen.
            if (!string.IsNullOrWhiteSpace(this.validationDeferralIntervalMessage.Text))
            {
                this.tbox_deferralInterval.Focus();
                this.validationDeferralIntervalMessage.BringIntoView();
            }
            else if (!String.IsNullOrWhiteSpace(this.validationDeferredCountMessage.Text))
            {
                this.tbox_deferredCount.Focus();
                this.validationDeferredCountMessage.BringIntoView();
            }
            else if (!String.IsNullOrWhiteSpace(this.deferRestartIntervalValidationMessage.Text))
            {
                this.DeferRestartInterval.Focus();
                this.deferRestartIntervalValidationMessage.BringIntoView();
            }
            else if (!String.IsNullOrWhiteSpace(this.deferRestartCountValidationMessage.Text))
            {
                this.DeferRestartCount.Focus();
                this.deferRestartCountValidationMessage.BringIntoView();
            }
        }

        private void ValidateInputFields(string controlName, string text, bool isPasteException = false)
        {
            // Names are compared case-insensitively against the five box names; any other name
            // does nothing.
            if (string.Equals(controlName, "tbox_deferralInterval", StringComparison.InvariantCultureIgnoreCase))
            {
                if (isPasteException)
                {
                    // A rejected paste empties the box and shows a dialog; all fields share one
                    // heading resource while the message resource depends on the field.
                    tbox_deferralInterval.Text = String.Empty;

                    Torritix_MessageBox.Show(Window.GetWindow(this) as Torritix_Window, (string)FindResource("localProxyInvalidPortHeading"),
                   (string)FindResource("localDeferralIntervalInvalidMessage"),
                   MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, false);
                }
                else
                {
                    // Without the paste flag only the caret moves, to the given length with
                    // nothing selected.
                    tbox_deferralInterval.Select(text.Length, 0);
                    return;
                }
            }
            else if (string.Equals(controlName, "tbox_deferredCount", StringComparison.InvariantCultureIgnoreCase))
            {
                if (isPasteException)
                {
                    tbox_deferredCount.Text = String.Empty;

                    Torritix_MessageBox.Show(Window.GetWindow(this) as Torritix_Window, (string)FindResource("localProxyInvalidPortHeading"),
                   (string)FindResource("localDeferralCountInvalidMessage"),
                   MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, false);
                }
                else
                {
                    tbox_deferredCount.Select(text.Length, 0);
                    return;
                }
            }
            else if (string.Equals(controlName, "DeferRestartInterval", StringComparison.InvariantCultureIgnoreCase))
            {
                if (isPasteException)
                {
                    DeferRestartInterval.Text = String.Empty;

                    // The restart interval reuses the deferral interval message, as the restart
                    // count below reuses the count message.
                    Torritix_MessageBox.Show(Window.GetWindow(this) as Torritix_Window, (string)FindResource("localProxyInvalidPortHeading"),
                   (string)FindResource("localDeferralIntervalInvalidMessage"),
                   MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, false);
                }
                else
                {
                    DeferRestartInterval.Select(text.Length, 0);
                    return;
                }
            }
            else if (string.Equals(controlName, "DeferRestartCount", StringComparison.InvariantCultureIgnoreCase))
            {
                if (isPasteException)
                {
                    DeferRestartCount.Text = String.Empty;

                    Torritix_MessageBox.Show(Window.GetWindow(this) as Torritix_Window, (string)FindResource("localProxyInvalidPortHeading"),
                   (string)FindResource("localDeferralCountInvalidMessage"),
                   MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, false);
                }
                else
                {
                    DeferRestartCount.Select(text.Length, 0);
                    return;
                }
            }
            else if (string.Equals(controlName, "tbox_delayDays", StringComparison.InvariantCultureIgnoreCase))
            {
                if (isPasteException)
                {
                    // Unlike the other fields, delay days is refilled with the saved setting after
                    // being emptied, so the last stored number reappears.
                    tbox_delayDays.Text = String.Empty;
                    tbox_delayDays.Text = Settings.General.ExcludeUpdatesFromLastNDays;

                    Torritix_MessageBox.Show(Window.GetWindow(this) as Torritix_Window, (string)FindResource("localProxyInvalidPortHeading"),
                   (string)FindResource("localDelayDaysInvalidMessage"),
                   MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, false);
                }
                else
                {
                    tbox_delayDays.Select(text.Length, 0);
                    return;
                }
            }
        }

    }
}
