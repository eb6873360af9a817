/*
 * Drives the tray toast that says updates are ready, shown inside a taskbar balloon. The
 * constructor reads the App state flags once and attaches one MouseDown action, either the restart
 * screen or the updates-applied screen, and each of these unhooks itself on first use. The buttons
 * close the popup and then do one of three things: download, install or restart; shut the client
 * down; or open the main window through LaunchGUI. The install and main-window paths close the
 * tray icon and clear App.Current.SystemTrayIcon. OnBalloonClosing and Grid_MouseEnter share
 * isClosing, so hovering stops holding the balloon open once it has begun to close.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

using Torritix.Obviria.Logger;

using Torritix.RALTARIO.ViewModels;
using Torritix.RALTARIO.Extentions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;

using Torritix.GUI.Core;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Interop;
using Torritix.GUI.Core.TrayElements;

namespace Torritix.RALTARIO.TrayElements
{
	/// <summary>
	/// Interaction logic for ToasterUpdatesReady.xaml
	/// </summary>
	public partial class ToasterUpdatesReady
	{
		/// <summary>
		/// Callbacks set by the owner; ToasterClicked and CancelClicked invoke them only when they
		/// are set.
		/// </summary>
		public delegate void ToasterClickedDelegate();
		public ToasterClickedDelegate OnToasterClicked;

		public delegate void CancelClickedDelegate();
		public CancelClickedDelegate OnCancelClicked;

		private static readonly ILog _logger = LogManager.GetLogger(typeof(ToasterUpdatesReady));
		/// <summary>
		/// Set once the balloon starts closing, and never cleared.
		/// </summary>
		private bool isClosing = false;

		/// <summary>
		/// Message, title and icon are dependency properties so the markup can bind to them, and
		/// each defaults to an empty string.
		/// </summary>
		public static readonly DependencyProperty MessageProperty =
			DependencyProperty.Register("Message", typeof(string), typeof(ToasterUpdatesReady), new FrameworkPropertyMetadata(""));
		public static readonly DependencyProperty BalloonTitleProperty =
		DependencyProperty.Register("BalloonTitle", typeof(string), typeof(ToasterUpdatesReady), new FrameworkPropertyMetadata(""));
		public static readonly DependencyProperty BalloonIconProperty =
		DependencyProperty.Register("BalloonIcon", typeof(string), typeof(ToasterUpdatesReady), new FrameworkPropertyMetadata(""));

		public ViewModelLocator ViewModelLocator
		{
			get => App.Current.ViewModelLocator;
		}

		public void ToasterClicked()
		{
			OnToasterClicked?.Invoke();
		}

		public void CancelClicked()
		{
			OnCancelClicked?.Invoke();
		}

		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		public string BalloonTitle
		{
			get => (string)GetValue(BalloonTitleProperty);
			set => SetValue(BalloonTitleProperty, value);
		}

		public string BalloonIcon
		{
			get => (string)GetValue(BalloonIconProperty);
			set => SetValue(BalloonIconProperty, value);
		}

		private void OnBalloonClosing(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			isClosing = true;
		}

		public ToasterUpdatesReady()
		{
			InitializeComponent();
			// Mirrors the layout for right-to-left UI cultures such as Arabic or Hebrew.
			if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
			{
				FlowDirection = System.Windows.FlowDirection.RightToLeft;
			}

			SysTrayIcon.AddBalloonClosingHandler(this, OnBalloonClosing);

			BalloonTitle = App.AppInfo.Name;

			// The flags are read only here, so the click action reflects the state at
			// construction. When no flag is set, MouseDown gets no handler.
			if(App.Current.SystemRebootScheduled ||
				App.Current.UpdatesAppliedRequiresReboot ||
				App.Current.BiosUpdatesRequiresReboot ||
				App.Current.SystemRestartDeferralScheduled)
            {
				MouseDown += LaunchRestartUI;
			}
			else if (App.Current.UpdatesApplied)
            {
				MouseDown += LaunchUpdatesAppliedUI;
			}
		}

		private void AlmostAnywhere_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ToasterClicked();
		}

		/// <summary>
		/// Ends the whole application through the dispatcher, not just this toast. The log line
		/// names the button by its shown text.
		/// </summary>
		private void RemindLater(object sender, RoutedEventArgs e)
		{
			// Close popup
			((Popup)Parent).IsOpen = false;
			SysTrayIcon.GetParentTaskbarIcon(this).CloseBalloon();
			_logger.Info("Closing ObveLia Client because " + RemindlaterButtonText.Text + " was selected in toast.");
			App.Current.Dispatcher.Invoke(App.Current.Shutdown);
		}

		/// <summary>
		/// Restarting the balloon's close timer on hover keeps the toast up while the pointer is
		/// over it.
		/// </summary>
		private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if(isClosing)
			{
				return;
			}
			var taskbar = SysTrayIcon.GetParentTaskbarIcon(this);
			taskbar.ResetBalloonCloseTimer();
		}

		private void OnFadeOutCompleted(object sender, EventArgs e)
		{
			((Popup)Parent).IsOpen = false;
		}

		/// <summary>
		/// The checks run in order, so pending downloads or a metered connection take precedence
		/// over a ready install, which in turn takes precedence over a restart. With none of the
		/// flags set, only the popup and the tray icon are closed.
		/// </summary>
		private void Install(object sender, RoutedEventArgs e)
		{
			// Close popup
			((Popup)Parent).IsOpen = false;

			if (App.Current.NewUpdatesToDownload || App.Current.MeteredConnection)
			{
				// launch GUI update started UI then download updates
				App.Current.ViewModelLocator.ToastResultViewModel.Download();
			}
			else if (App.Current.NewUpdatesReadyToApply || App.Current.NewUpdatesReadyToApplyDeferredNotification || App.Current.FirstScanAfterOOBE)
			{
				// launch GUI update started UI then install updates
				App.Current.ViewModelLocator.ToastResultViewModel.Install();
			}
			else if (App.Current.SystemRebootScheduled ||
				App.Current.UpdatesAppliedRequiresReboot ||
				App.Current.BiosUpdatesRequiresReboot ||
				App.Current.SystemRestartDeferralScheduled)
			{
				// launch GUI update started UI then request system restart
				App.Current.ViewModelLocator.UpdateViewModel.SystemRestartCommand.Execute(null);
			}

			// After this the tray icon is gone, and App.Current.SystemTrayIcon is null for any
			// later code.
			SysTrayIcon.GetParentTaskbarIcon(this).CloseBalloon();
			App.Current.SystemTrayIcon.Close();
			App.Current.SystemTrayIcon = null;
		}

		private void ShowViewDetails(object sender, RoutedEventArgs e) 
		{
            try
            {
				// Close popup
				((Popup)Parent).IsOpen = false;
				IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

				if (Application.Current.MainWindow != null && Application.Current.MainWindow is MainWindow)
				{
					_logger.Info("Main Window  : Not null");
					// Maps the process state to a visual state by enum name. A name with no
					// GUIVisualState match throws, and the catch below logs it.
					GUIVisualState currGUIState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
					// Relies on enum order: any visual state declared before UpdatesAvailable is
					// moved to GUIUpdateObsoleted before the window is shown.
					if (currGUIState < GUIVisualState.UpdatesAvailable) // current state check is included
					{
						_logger.Info("Current visual state " + currGUIState.ToString() + " is not valid for toast.");
						updateViewModel.State = GUIUpdateProcessState.GUIUpdateObsoleted;
					}
					else
					{
						_logger.Info("Current visual state " + currGUIState.ToString() + " is updated state than toast.");
					}
				}
				
				LaunchGUI();
			}
            catch (Exception error)
            {
                _logger.Error("Exception Occurred.", error);
            }
		}
		private void LaunchRestartUI(Object sender, EventArgs e)
        {
			// Unhooked first, so a second click does not run the launch again.
			MouseDown -= LaunchRestartUI;

			// Close popup
			((Popup)Parent).IsOpen = false;

			IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

			// handle UI state
			if (Application.Current.MainWindow != null && Application.Current.MainWindow is MainWindow)
			{
				// If the main window is already open, the view model state is left unchanged, and
				// only the Required case is logged.
				GUIVisualState currGUIState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
				if (currGUIState==GUIVisualState.Required) // current state check is included
				{
					_logger.Info("GUI already updated.");
				}
			}
			else
			{
				// Without a main window, the view model is primed for the restart dialog before
				// LaunchGUI creates the window.
				updateViewModel.State = GUIUpdateProcessState.SystemRestartDialog;
				// This result differs from the one in LaunchUpdatesAppliedUI only in its fourth
				// argument, which is true here.
				updateViewModel.UpdateResult = new UpdateResult(
						0,
						0,
						0,
						true,
						0
					);
			}

			LaunchGUI();
		}

		private void LaunchUpdatesAppliedUI(Object sender, EventArgs e)
		{
			MouseDown -= LaunchUpdatesAppliedUI;

			// Close popup
			((Popup)Parent).IsOpen = false;

			IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;

			// handle UI state
			if (Application.Current.MainWindow != null && Application.Current.MainWindow is MainWindow)
			{
				GUIVisualState currGUIState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State.ToString());
				if (currGUIState == GUIVisualState.Updated) // current state check is included
				{
					_logger.Info("GUI already updated.");
				}
			}
			else
			{
				// Primes the view model to show the updated screen once LaunchGUI creates the
				// window.
				updateViewModel.State = GUIUpdateProcessState.Updated;
				updateViewModel.UpdateResult = new UpdateResult(
						0,
						0,
						0,
						false,
						0
					);
			}

			LaunchGUI();
		}
		/// <summary>
		/// Shows the splash and creates a new window when no MainWindow-typed main window exists;
		/// otherwise it reuses the current one.
		/// </summary>
		private void LaunchGUI()
        {
			if (Application.Current.MainWindow == null || !(Application.Current.MainWindow is MainWindow))
			{
				App.Current.DisplaySplash();
				Application.Current.MainWindow = new MainWindow();
			}

			Application.Current.MainWindow.WindowState = WindowState.Normal;
			// Topmost together with SetForegroundWindow brings the window in front of other
			// applications. The handle is taken after Show, once the native window exists.
			Application.Current.MainWindow.Topmost = true;

			Application.Current.MainWindow.Activate();
			Application.Current.MainWindow.Show();
			WinApi.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle);
			App.Current.SystemTrayIcon.CloseBalloon();
			App.Current.SystemTrayIcon.Close();
			App.Current.SystemTrayIcon = null;
		}
	}
}
