using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Torritix.GUI.Core.TrayElements
{
    /// <summary>
    /// The client's notification-area icon; shows a WPF element as a balloon in a popup at the bottom right of the
    /// work area, which closes after a timeout (the element can reset the timer or close the balloon itself).
    /// </summary>
    public class SysTrayIcon : IDisposable
    {
        /// <summary>Raised on the balloon element when its balloon is shown.</summary>
        public static readonly RoutedEvent BalloonShowingEvent =
            EventManager.RegisterRoutedEvent("BalloonShowing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SysTrayIcon));

        /// <summary>Raised on the balloon element before its balloon closes.</summary>
        public static readonly RoutedEvent BalloonClosingEvent =
            EventManager.RegisterRoutedEvent("BalloonClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SysTrayIcon));

        /// <summary>The tray icon that shows an element's balloon.</summary>
        private static readonly DependencyProperty ParentTaskbarIconProperty =
            DependencyProperty.RegisterAttached("ParentTaskbarIcon", typeof(SysTrayIcon), typeof(SysTrayIcon), new FrameworkPropertyMetadata(null));

        private const int DEFAULT_TIMEOUT = 30000;

        private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
        private Popup _balloon;
        private DispatcherTimer _closeTimer;

        public SysTrayIcon()
        {
            _notifyIcon = new System.Windows.Forms.NotifyIcon { Visible = true };
            try
            {
                string exe = System.Reflection.Assembly.GetEntryAssembly()?.Location;
                if (!string.IsNullOrEmpty(exe))
                {
                    _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(exe);
                }
            }
            catch (Exception)
            {
                // No icon: the balloon shows anyway.
            }
        }

        /// <summary>The tray icon that shows the element's balloon.</summary>
        public static SysTrayIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return (SysTrayIcon)element.GetValue(ParentTaskbarIconProperty);
        }

        /// <summary>Lets the element know when its balloon is about to close.</summary>
        public static void AddBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement)?.AddHandler(BalloonClosingEvent, handler);
        }

        /// <summary>Shows the element in a balloon; it closes after the timeout (milliseconds; default 30 s).</summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            CloseBalloon();
            balloon.SetValue(ParentTaskbarIconProperty, this);
            Rect workArea = SystemParameters.WorkArea;
            _balloon = new Popup
            {
                Child = balloon,
                AllowsTransparency = true,
                PopupAnimation = animation,
                Placement = PlacementMode.AbsolutePoint,
                StaysOpen = true
            };
            balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _balloon.HorizontalOffset = workArea.Right - balloon.DesiredSize.Width - 2;
            _balloon.VerticalOffset = workArea.Bottom - balloon.DesiredSize.Height - 2;
            _balloon.IsOpen = true;
            balloon.RaiseEvent(new RoutedEventArgs(BalloonShowingEvent, balloon));

            _closeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout ?? DEFAULT_TIMEOUT) };
            _closeTimer.Tick += (s, e) => CloseBalloon();
            _closeTimer.Start();
        }

        /// <summary>Starts the balloon's timeout again (the user is looking at it).</summary>
        public void ResetBalloonCloseTimer()
        {
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
                _closeTimer.Start();
            }
        }

        /// <summary>Closes the balloon, letting its element know first; an element that handles the event closes its
        /// popup itself (after its fade-out).</summary>
        public void CloseBalloon()
        {
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
                _closeTimer = null;
            }
            if (_balloon == null)
            {
                return;
            }

            UIElement element = _balloon.Child;
            RoutedEventArgs closing = new RoutedEventArgs(BalloonClosingEvent, element);
            element?.RaiseEvent(closing);
            if (!closing.Handled)
            {
                _balloon.IsOpen = false;
                _balloon.Child = null;
                element?.ClearValue(ParentTaskbarIconProperty);
            }
            _balloon = null;
        }

        /// <summary>Removes the icon from the notification area.</summary>
        public void Close()
        {
            CloseBalloon();
            _notifyIcon.Visible = false;
        }

        public void Dispose()
        {
            Close();
            _notifyIcon.Dispose();
        }
    }
}
