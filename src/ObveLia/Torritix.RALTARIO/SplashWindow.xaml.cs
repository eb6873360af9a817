/*
 * Shows a splash window on its own STA thread with its own dispatcher loop, so the window keeps
 * rendering while the main thread goes on loading. DisplaySplash starts that thread and blocks on
 * a reset event until LoadSplashWindow has created and shown the window. The splash thread then
 * stays in Dispatcher.Run until SplashWindowLoadingCompleted shuts that dispatcher down. The
 * static fields are shared between both threads. Closing the window sets a flag on CustomTitleBar
 * and ends the whole process, and resizing keeps the window within the screen area.
 */
using Torritix.GUI.Core.Controls;
using Torritix.GUI.Core.Extensions;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Torritix.RALTARIO
{
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// ApplicationSplashWindow is assigned on the splash thread before the event is set, so it
        /// is non-null once DisplaySplash returns.
        /// </summary>
        public static Thread ApplicationSplashWindowThread;
        public static SplashWindow ApplicationSplashWindow;
        public static ManualResetEvent ManualResetEventSplashWindow;

        public SplashWindow()
        {
            InitializeComponent();
        }

        public static void DisplaySplash()
        {
            // The event must exist before the thread starts, because LoadSplashWindow sets it.
            ManualResetEventSplashWindow = new ManualResetEvent(false);
            ApplicationSplashWindowThread = new Thread(new ThreadStart(LoadSplashWindow));
            // WPF windows require a single-threaded apartment thread.
            ApplicationSplashWindowThread.SetApartmentState(ApartmentState.STA);
            // As a foreground thread it keeps the process alive until its dispatcher loop ends.
            ApplicationSplashWindowThread.IsBackground = false;
            ApplicationSplashWindowThread.Name = "Splash Window";
            ApplicationSplashWindowThread.Start();
            // wait the splash window load complete
            ManualResetEventSplashWindow.WaitOne();
        }

        /// <summary>
        /// This method starts in a new thread
        /// </summary>
        private static void LoadSplashWindow()
        {
            ApplicationSplashWindow = new SplashWindow();
            ApplicationSplashWindow.Show();
            // show the splash finished
            ManualResetEventSplashWindow.Set();
            // Create the application's message pump
            Dispatcher.Run();
        }
        /// <summary>
        /// Signal the UI thread of the splash window which indicate the loading is completed
        /// This method should be called in main thread
        /// </summary>
        public void SplashWindowLoadingCompleted()
        {
            // InvokeShutdown may be called from another thread; it makes the splash thread's
            // Dispatcher.Run return so that thread can finish.
            this.Dispatcher.InvokeShutdown();
        }
        #region User32 magic
        // For more information see:
        // http://www.codeproject.com/KB/dotnet/FramelessDotNetWindows.aspx
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window's HwndSource first exists at this point, so the message hook is attached
            // here and every window message passes through WinAPIHelper.WndProc.
            PresentationSource presentationSource = PresentationSource.FromVisual(this);
            ((HwndSource)presentationSource).AddHook(new HwndSourceHook(WinAPIHelper.WndProc));
        }
        #endregion

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rounded corners are kept except when maximized, where they would leave gaps at the
            // screen edges.
            if (WindowState != WindowState.Maximized)
            {
                border_splash.CornerRadius = new CornerRadius(5.6, 5.6, 5.6, 5.6);
            }
            else
            {
                border_splash.CornerRadius = new CornerRadius(0, 0, 0, 0);
            }

            // Equal primary and virtual sizes mean a single screen, so the window is clamped to
            // the work area. Otherwise it is clamped to the virtual screen spanning all monitors.
            if (SystemParameters.PrimaryScreenHeight == SystemParameters.VirtualScreenHeight &&
                SystemParameters.PrimaryScreenWidth == SystemParameters.VirtualScreenWidth)
            {
                if (SystemParameters.WorkArea.Width < this.Width)
                {
                    // Example: with a work area 1920 wide and a window 2200 wide, Width becomes
                    // 1920 and Left moves to the work area's left edge.
                    this.Width = SystemParameters.WorkArea.Width;
                    this.Left = SystemParameters.WorkArea.Left;
                }
                if (SystemParameters.WorkArea.Height < this.Height)
                {
                    this.Height = SystemParameters.WorkArea.Height;
                    this.Top = SystemParameters.WorkArea.Top;
                }
            }
            else
            {
                if (SystemParameters.VirtualScreenWidth < this.Width)
                {
                    this.Width = SystemParameters.VirtualScreenWidth;
                    this.Left = SystemParameters.VirtualScreenLeft;
                }
                if (SystemParameters.VirtualScreenHeight < this.Height)
                {
                    this.Height = SystemParameters.VirtualScreenHeight;
                    this.Top = SystemParameters.VirtualScreenTop;
                }
            }
        }

        private void SplashWindow_Closed(object sender, EventArgs e)
        {
            // The flag is set before exiting so it is recorded before the process stops.
            CustomTitleBar.SplashClosed = true;
            // Exits the entire process, including the main thread, whenever the splash window is
            // closed.
            Environment.Exit(0);
        }
    }
}
