/*
 * Code-behind for a WPF balloon control shown from the tray icon, holding heading, message, title
 * and icon strings as dependency properties. The constructor applies right-to-left layout for such
 * UI cultures and registers a balloon-closing handler. It also sets the title from the application
 * name and, when a custom notification is scheduled, makes any mouse press open the main window.
 * OnBalloonClosing sets isClosing, after which mouse hover no longer resets the close timer. The
 * OK button closes the popup and balloon and shuts the application down. LaunchGUI shows the main
 * window, then closes and releases the tray icon.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels;
using Torritix.GUI.Core.Interop;
using Torritix.GUI.Core.TrayElements;

namespace Torritix.RALTARIO.TrayElements
{
    /// <summary>
    /// Interaction logic for ToasterCustomNotification.xaml
    /// </summary>
    public partial class ToasterCustomNotification : UserControl
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ToasterCustomNotification));

        /// <summary>
        /// Each of the four string dependency properties defaults to an empty string, so an unset
        /// property reads as an empty string rather than null.
        /// </summary>
        public static readonly
            DependencyProperty HeadingProperty = DependencyProperty.Register(
                                                                              "Heading"
                                                                            , typeof(string)
                                                                            , typeof(ToasterCustomNotification)
                                                                            , new FrameworkPropertyMetadata(""));
        public static readonly
              DependencyProperty MessageProperty = DependencyProperty.Register(
                                                                                "Message"
                                                                              , typeof(string)
                                                                              , typeof(ToasterCustomNotification)
                                                                              , new FrameworkPropertyMetadata(""));
        public static readonly
              DependencyProperty BalloonTitleProperty = DependencyProperty.Register(
                                                                                      nameof(BalloonTitle)
                                                                                    , typeof(string)
                                                                                    , typeof(ToasterCustomNotification)
                                                                                    , new FrameworkPropertyMetadata(""));
        public static readonly
              DependencyProperty BalloonIconProperty = DependencyProperty.Register(
                                                                                    nameof(BalloonIcon)
                                                                                  , typeof(string)
                                                                                  , typeof(ToasterCustomNotification)
                                                                                  , new FrameworkPropertyMetadata(""));

        public delegate void ToasterClickedDelegate();

        /// <summary>
        /// Public field a caller assigns to react to clicks. If it is left null, clicks do nothing,
        /// because ToasterClicked invokes it with a null check.
        /// </summary>
        public ToasterClickedDelegate OnToasterClicked = null;

        public ViewModelLocator ViewModelLocator { get; }

        public void ToasterClicked()
        {
            OnToasterClicked?.Invoke();
        }
        public string Heading
        {
            get { return (string)GetValue(HeadingProperty); }
            set { SetValue(HeadingProperty, value); }
        }

        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        public string BalloonTitle
        {
            get { return (string)GetValue(BalloonTitleProperty); }
            set { SetValue(BalloonTitleProperty, value); }
        }

        public string BalloonIcon
        {
            get { return (string)GetValue(BalloonIconProperty); }
            set { SetValue(BalloonIconProperty, value); }
        }

        /// <summary>
        /// Callback called as soon as the Balloon is closing. Used to reset the internal state of the control.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Unused event data</param>
        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // Mark the event as handled to prevent the TaskbarIcon from
            // trying to close it twice
            e.Handled = true;
            isClosing = true;
        }

        /// <summary>
        /// Set once the balloon starts closing. Nothing in this control sets it back to false, so
        /// hover stays ignored for the rest of the control's life.
        /// </summary>
        private bool isClosing = false;
        public ToasterCustomNotification()
        {
            this.InitializeComponent();
            // Uses the current thread's UI culture at construction, so a right-to-left language
            // flips the whole control's layout.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            // Handle the BalloonClosing event and hand it over
            // to the static tray icon helper
            SysTrayIcon.AddBalloonClosingHandler(this, OnBalloonClosing);

            // Overwrites the empty default, so the title shows the application name from
            // App.AppInfo.
            BalloonTitle = App.AppInfo.Name;

            // Checked once, at construction. When it is set, MouseDown anywhere on the control
            // calls LaunchApp and opens the main window; a later change of the flag neither adds
            // nor removes the handler.
            if (App.Current.CustomNotificationScheduled)
            {
                MouseDown += LaunchApp;
            }
        }

        /// <summary>
        /// Left clicks on areas wired to this handler are passed to OnToasterClicked, which does
        /// nothing when no delegate is set.
        /// </summary>
        private void AlmostAnywhere_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToasterClicked();
        }

        /// <summary>
        /// Closes the hosting popup and the balloon before logging and shutting down; Shutdown runs
        /// through the application dispatcher's Invoke. The cast assumes the control's parent is a
        /// Popup and throws InvalidCastException otherwise.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ((Popup)this.Parent).IsOpen = false;
            SysTrayIcon.GetParentTaskbarIcon(this).CloseBalloon();
            _logger.Info("Closing ObveLia Client because " + OkButtonText.Text + " was selected in toast.");
            App.Current.Dispatcher.Invoke(App.Current.Shutdown);
        }

        /// <summary>
        /// Returns early once closing has begun, so a hover during fade-out does not restart the
        /// close timer.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (isClosing)
            {
                return;
            }

            // While the balloon is open - it may be hovered by mouse or
            // it may have the keyboard focus, and the timer should be reset
            SysTrayIcon.GetParentTaskbarIcon(this).ResetBalloonCloseTimer();
        }

        /// <summary>
        /// Hides the hosting popup when the fade-out animation completes; like the OK handler, it
        /// requires the parent to be a Popup.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            ((Popup)this.Parent).IsOpen = false;
        }

        private void LaunchApp(object sender, EventArgs e)
        {
            LaunchGUI();
        }

        private void LaunchGUI()
        {
            // A new MainWindow, preceded by the splash screen, is created when there is no main
            // window or the current one is another window type. An existing MainWindow is reused.
            if (App.Current.MainWindow == null || !(App.Current.MainWindow is MainWindow))
            {
                App.Current.DisplaySplash();
                App.Current.MainWindow = new MainWindow();
            }
            App.Current.MainWindow.WindowState = WindowState.Normal;

            // Topmost, Activate and Show, followed by SetForegroundWindow on the window's native
            // handle, bring the window in front of other applications.
            App.Current.MainWindow.Topmost = true;
            App.Current.MainWindow.Activate();
            App.Current.MainWindow.Show();

            WinApi.SetForegroundWindow(new WindowInteropHelper(App.Current.MainWindow).Handle);
            // The balloon is closed before the tray icon itself, and the application's reference
            // is then cleared, so code reading App.Current.SystemTrayIcon afterwards sees null.
            App.Current.SystemTrayIcon.CloseBalloon();
            App.Current.SystemTrayIcon.Close();
            App.Current.SystemTrayIcon = null;
        }
    }
}
