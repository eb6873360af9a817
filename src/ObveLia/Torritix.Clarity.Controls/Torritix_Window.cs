/*
 * Provides a custom-chrome WPF window that handles resizing, maximizing and modal dialog shading
 * itself. Every window belongs to a stack, and a static dictionary maps each stack id to its stack
 * of windows. A window that becomes visible as non-modal creates or joins a stack under its own
 * GUID. A dialog joins its owner's stack, shades the owner, and is popped off again when it closes
 * or when ShowDialog returns. Resizing from the template's edge and corner parts goes through
 * system size commands. A window-procedure hook sets the maximized bounds to the current monitor's
 * work area and re-maximizes after display changes. The OS build number read from the registry
 * decides whether rounded corners are requested.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;

namespace Torritix.Clarity.Controls
{    
    /// <summary>
    /// Edge and corner parts are matched by name in HandleResizeWindow, so their element names must
    /// equal these part names.
    /// </summary>
    [TemplatePart(Name = "PART_ContentShade", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ResizeTopEdge", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ResizeBottomEdge", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ResizeLeftEdge", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ResizeRightEdge", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ResizeTopLeftCorner", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ResizeTopRightCorner", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ResizeBottomLeftCorner", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ResizeBottomRightCorner", Type = typeof(FrameworkElement))]

    public class Torritix_Window : Window
    {
        #region Static Members
        
        /// <summary>
        /// Shared by every window in the process, keyed by WindowStackId; owners and dialogs opened
        /// on them share one Stack instance.
        /// </summary>
        private static Dictionary<String, Stack<Torritix_Window>> __windowStacks = new Dictionary<String, Stack<Torritix_Window>>();
        /// <summary>
        /// Set to the first stack ever created and never replaced afterwards; ShowDialog with no
        /// stack id looks for its owner here.
        /// </summary>
        private static Stack<Torritix_Window> __defaultWindowStack = null;

        /// <summary>
        /// Numbering starts at 1 because each value is added to the size command base in
        /// SendResizeWindowMessage, giving eight distinct direction codes.
        /// </summary>
        private enum ResizeDirectionValue : int
        {
            Left = 1,
            Right,
            Top,
            TopLeft,
            TopRight,
            Bottom,
            BottomLeft,
            BottomRight
        }


        /// <summary>
        /// WindowType has a change callback that swaps the window's Style, and AffectsRender
        /// requests a re-render when it changes.
        /// </summary>
        static Torritix_Window()
        {
            GripBrushProperty = DependencyProperty.Register("GripBrush", typeof(Brush), typeof(Torritix_Window), new FrameworkPropertyMetadata(null));
            AutoShrinkToDisplaySizeProperty = DependencyProperty.Register("AutoShrinkToDisplaySize", typeof(Boolean), typeof(Torritix_Window), new FrameworkPropertyMetadata(true));
            WindowTypeProperty = DependencyProperty.Register("WindowType", typeof(TorritixWindowType), typeof(Torritix_Window),
                                                               new FrameworkPropertyMetadata(TorritixWindowType.Standard, FrameworkPropertyMetadataOptions.AffectsRender, WindowTypeChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Torritix_Window), new FrameworkPropertyMetadata(typeof(Torritix_Window)));
            // When this static flag is true, a dialog whose owner has a native handle is hidden
            // from the taskbar; callers can turn it off before showing dialogs.
            ApplyWin10TabletModeDialogBehaviorFix = true;            
        }

        public static Boolean ApplyWin10TabletModeDialogBehaviorFix { get; set; }
        #endregion

        #region Public Dependency Properties
        
        public static readonly DependencyProperty GripBrushProperty;

        public Brush GripBrush
        {
            get { return (Brush)GetValue(GripBrushProperty); }
            set { SetValue(GripBrushProperty, value); }
        }
        
        public static readonly DependencyProperty AutoShrinkToDisplaySizeProperty;

        public Boolean AutoShrinkToDisplaySize
        {
            get { return (Boolean)GetValue(AutoShrinkToDisplaySizeProperty); }
            set { SetValue(AutoShrinkToDisplaySizeProperty, value); }
        }

        public static readonly DependencyProperty WindowTypeProperty;

        public TorritixWindowType WindowType
        {
            get { return (TorritixWindowType)GetValue(WindowTypeProperty); }
            set { SetValue(WindowTypeProperty, value); }
        }

        #endregion Public Dependency Properties

        #region Property Change Event Handlers

        /// <summary>
        /// Maps the window type to a named application style; an unmatched value falls back to the
        /// light style. If the resource is not found, TryFindResource returns null and the Style is
        /// cleared.
        /// </summary>
        private static void WindowTypeChanged(DependencyObject instance, DependencyPropertyChangedEventArgs args)
        {
            Torritix_Window w = instance as Torritix_Window;
            if (w != null)
            {
                switch (w.WindowType)
                {
                case TorritixWindowType.Standard:
                    w.Style = Application.Current.TryFindResource("ClarityLightWindow") as Style;
                    break;
                case TorritixWindowType.Blue:
                    w.Style = Application.Current.TryFindResource("ClarityBlueWindow") as Style;
                    break;
                default:
                    w.Style = Application.Current.TryFindResource("ClarityLightWindow") as Style;
                    break;
                }
            }
        }

        #endregion Property Change Event Handlers

        /// <summary>
        /// Filled in OnSourceInitialized, when the native window first exists; resize commands and
        /// the min/max hook use it afterwards.
        /// </summary>
        private IntPtr _hwnd = IntPtr.Zero;
        private string RegPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        /// <summary>
        /// The minimum OS build number at which the rounded-corner attribute is requested.
        /// </summary>
        private int SupportedVersion = 22000;

        /// <summary>
        /// Each instance gets its own GUID as a stack id, so every non-modal window that becomes
        /// visible starts a separate stack.
        /// </summary>
        public Torritix_Window()
        {
            this.ShowInTaskbar = true;
            this.WindowStackId = Guid.NewGuid().ToString();
            this.SizeChanged += new SizeChangedEventHandler(HandleSizeChanged);
            this.IsClosing = false;
            this.IsModal = false;
            Style = Application.Current.TryFindResource("ClarityLightWindow") as Style;
            IsVisibleChanged += HandleIsVisibleChanged;
            // A missing, non-numeric or unreadable registry value leaves OSBuildVersion at 0,
            // which keeps the rounded-corner request below the threshold.
            this.OSBuildVersion = int.TryParse(GetOSBuildVersion(RegPath, "CurrentBuild"), out int build) ? build : 0;
        }

        #region Public Properties
        
        public String WindowStackId { get; protected set; }

        public Boolean IsClosing { get; protected set; }

        public Boolean IsModal { get; protected set; }

        public int OSBuildVersion { get; protected set; }
        
        #endregion Public Properties

        #region Private Methods
        
        /// <summary>
        /// Idempotent for a given window: once _windowStack is set, later calls do nothing, so a
        /// window is pushed onto its stack only once.
        /// </summary>
        private void SetupWindowStack()
        {
            if (String.IsNullOrEmpty(this.WindowStackId))
            {
                return;
            }

            if (this._windowStack == null)
            {
                // Reuses an existing stack under this id, which lets several windows share a stack
                // when they share an id.
                if (__windowStacks.ContainsKey(this.WindowStackId))
                {
                    this._windowStack = __windowStacks[this.WindowStackId];
                }
                else
                {
                    this._windowStack = new Stack<Torritix_Window>();
                    __windowStacks.Add(this.WindowStackId, this._windowStack);

                    // The first stack created in the process becomes the default owner source for
                    // ShowDialog without an id.
                    if (__defaultWindowStack == null)
                    {
                        __defaultWindowStack = this._windowStack;
                    }
                }
                this._windowStack.Push(this);
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Hides Window.Close, so the stack bookkeeping runs only when the call is made through a
        /// Torritix_Window reference.
        /// </summary>
        public new void Close()
        {
            this.IsClosing = true;

            // A non-modal window owns a stack keyed by its own id, so closing it drops that stack
            // from the shared dictionary.
            if (this.IsModal == false)
            {
                if (this._windowStack != null)
                {
                    __windowStacks.Remove(this.WindowStackId);
                }
            }
            else
            {
                if (this._owner != null)
                {
                    // Pops only when this dialog is on top, so the Peek check in ShowDialog after
                    // base.ShowDialog returns does not pop a second time.
                    if (this._windowStack.Peek() == this)
                    {
                        this._owner.ShadeUp();
                        this._windowStack.Pop();
                    }
                }
            }
            base.Close();
        }

        /// <summary>
        /// Hides Window.ShowDialog and routes to the default stack through the empty id.
        /// </summary>
        public new Boolean? ShowDialog()
        {
            return ShowDialog(String.Empty);
        }

        /// <summary>
        /// An empty id picks the top window of the default stack as owner; any other id picks the
        /// top of that stack. No match leaves the owner null, and the dialog then opens without a
        /// native owner, shading or stack entry.
        /// </summary>
        public Boolean? ShowDialog(String windowStackId)
        {
            Torritix_Window owner = null;
            if (String.IsNullOrEmpty(windowStackId) && Torritix_Window.__defaultWindowStack != null)
            {
                owner = Torritix_Window.__defaultWindowStack.Count > 0 ? Torritix_Window.__defaultWindowStack.Peek() : null;
            }
            else
            {
                if (Torritix_Window.__windowStacks.ContainsKey(windowStackId))
                {
                    owner = Torritix_Window.__windowStacks[windowStackId].Count > 0 ? Torritix_Window.__windowStacks[windowStackId].Peek() : null;
                }
            }
            return ShowDialog(owner);
        }

        private Stack<Torritix_Window> _windowStack;
        private Torritix_Window _owner;
        private FrameworkElement _shade;

        /// <summary>
        /// With an owner, the dialog shares the owner's stack, shades the owner and is pushed on
        /// top, so further dialogs without an explicit owner can chain from it.
        /// </summary>
        public Boolean? ShowDialog(Torritix_Window owner)
        {
            this.IsModal = true;

            if (owner != null)
            {
                this._owner = owner;
                // Makes sure the owner has a stack before the dialog takes a reference to it; for
                // an owner already in a stack this does nothing.
                owner.SetupWindowStack();
                this._windowStack = owner._windowStack;

                try
                {
                    // Sets the native owner only when the owner's handle exists; exceptions here
                    // are swallowed, so the dialog still opens without a native owner.
                    WindowInteropHelper w = new WindowInteropHelper(this);
                    IntPtr ownerHandle = new WindowInteropHelper(owner).Handle;
                    if (ownerHandle != IntPtr.Zero)
                    {
                        w.Owner = ownerHandle;
                        if (ApplyWin10TabletModeDialogBehaviorFix == true)
                        {
                            this.ShowInTaskbar = false;
                        }
                    }
                }
                catch (Exception) { }
                // The shade must be down before the blocking base.ShowDialog call; it stays
                // visible until ShadeUp runs in Close or after that call returns.
                owner.ShadeDown();
                this._windowStack.Push(this);

                // Applies only to dialogs centered on their owner, so they fit inside it. Example:
                // owner 1000 wide and Width NaN give 850, unless MinWidth is larger (say 900), in
                // which case MinWidth wins.
                if (this.WindowStartupLocation == WindowStartupLocation.CenterOwner)
                {
                    try
                    {
                        // If window width or height is NaN (width/height not manualy set and no default width/height from style etc) or
                        // width/height is greater than parent windows width/height, then shrinks it down to
                        // parent window width/height allowing it be slightly smaller (-150 each dimenention)
                        if (double.IsNaN(this.Width) || this.Width >= this._owner.ActualWidth)
                        {
                            double calulatedwidth = this._owner.ActualWidth - 150;

                            // Ensure resized width is above minwidth threshold
                            if (calulatedwidth >= this.MinWidth)
                            {
                                this.Width = calulatedwidth;
                            }
                            else
                            {
                                this.Width = this.MinWidth;
                            }
                        }

                        if (double.IsNaN(this.Height) || this.Height >= this._owner.ActualHeight)
                        {
                            double calculatedheight = this._owner.ActualHeight - 150;

                            // Ensure resized height is above minheight threshold
                            if (calculatedheight >= this.MinHeight)
                            {
                                this.Height = calculatedheight;
                            }
                            else
                            {
                                this.Height = this.MinHeight;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            // Blocks until the dialog closes.
            Boolean? test = base.ShowDialog();
            if (owner != null)
            {
                // Also covers a dialog that was closed some way other than this class's Close,
                // such as the title bar: the owner is unshaded and the dialog popped, but only
                // when it is still on top.
                if (this._windowStack.Count > 0)
                {
                    if (this._windowStack.Peek() == this)
                    {
                        owner.ShadeUp();
                        this._windowStack.Pop();
                    }
                }
            }
            return test;
        }

        /// <summary>
        /// Hooks mouse-down on each resize part the template provides; any part not found is
        /// skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this._shade = GetTemplateChild("PART_ContentShade") as FrameworkElement;

            List<FrameworkElement> frameworkElements = new List<FrameworkElement>();
            frameworkElements.Add(GetTemplateChild("PART_ResizeTopEdge") as FrameworkElement);
            frameworkElements.Add(GetTemplateChild("PART_ResizeBottomEdge") as FrameworkElement);
            frameworkElements.Add(GetTemplateChild("PART_ResizeLeftEdge") as FrameworkElement);
            frameworkElements.Add(GetTemplateChild("PART_ResizeRightEdge") as FrameworkElement);
            frameworkElements.Add(GetTemplateChild("PART_ResizeTopLeftCorner") as FrameworkElement);
            frameworkElements.Add(GetTemplateChild("PART_ResizeTopRightCorner") as FrameworkElement);
            frameworkElements.Add(GetTemplateChild("PART_ResizeBottomLeftCorner") as FrameworkElement);
            frameworkElements.Add(GetTemplateChild("PART_ResizeBottomRightCorner") as FrameworkElement);
            foreach (FrameworkElement item in frameworkElements)
            {
                if (item != null)
                {
                    item.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(HandleResizeWindow);
                }
            }
        }

        /// <summary>
        /// The native handle exists only from this point on, so both the message hook and the DWM
        /// call are set up here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this._hwnd = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(this._hwnd);
            source.AddHook(WndProc);

            if(this.OSBuildVersion >= this.SupportedVersion)
            {
                var dwndcpAttribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
                var dwndcp = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
                // Requests rounded corners only on builds at or above SupportedVersion;
                // sizeof(uint) is passed as the size of the preference value.
                WinAPI.DwmSetWindowAttribute(this._hwnd, dwndcpAttribute, ref dwndcp, sizeof(uint));
            }
        }

        /// <summary>
        /// When AutoShrinkToDisplaySize is on, any size change that exceeds the display is clamped
        /// right away, and the window is moved to the display's left or top edge.
        /// </summary>
        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (AutoShrinkToDisplaySize == false)
            {
                return;
            }

            // Equal primary and virtual screen sizes mean a single display, so the clamp uses the
            // work area, which leaves out the taskbar. Example: work area 1366 wide and Width 1500
            // give Width 1366, with Left set to the work area's left.
            if (SystemParameters.PrimaryScreenHeight == SystemParameters.VirtualScreenHeight &&
                SystemParameters.PrimaryScreenWidth == SystemParameters.VirtualScreenWidth)
            {
                if (SystemParameters.WorkArea.Width < this.Width)
                {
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
                // With several displays, the clamp uses the bounding box of all monitors instead.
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

        /// <summary>
        /// Non-modal windows join a stack when they become visible; dialogs are placed on a stack
        /// by ShowDialog instead.
        /// </summary>
        private void HandleIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible && this.IsModal == false)
            {
                SetupWindowStack();
            }
        }

        /// <summary>
        /// Only a left-button press starts a resize; the sender's Name selects the edge or corner.
        /// </summary>
        private void HandleResizeWindow(object sender, System.Windows.Input.MouseButtonEventArgs ea)
        {
            if (ea.ButtonState == System.Windows.Input.MouseButtonState.Pressed && ea.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                FrameworkElement element = sender as FrameworkElement;
                if (element != null)
                {
                    switch (element.Name)
                    {
                    case "PART_ResizeTopEdge":
                        SendResizeWindowMessage(ResizeDirectionValue.Top);
                        break;
                    case "PART_ResizeBottomEdge":
                        SendResizeWindowMessage(ResizeDirectionValue.Bottom);
                        break;
                    case "PART_ResizeLeftEdge":
                        SendResizeWindowMessage(ResizeDirectionValue.Left);
                        break;
                    case "PART_ResizeRightEdge":
                        SendResizeWindowMessage(ResizeDirectionValue.Right);
                        break;
                    case "PART_ResizeTopLeftCorner":
                        SendResizeWindowMessage(ResizeDirectionValue.TopLeft);
                        break;
                    case "PART_ResizeTopRightCorner":
                        SendResizeWindowMessage(ResizeDirectionValue.TopRight);
                        break;
                    case "PART_ResizeBottomLeftCorner":
                        SendResizeWindowMessage(ResizeDirectionValue.BottomLeft);
                        break;
                    case "PART_ResizeBottomRightCorner":
                        SendResizeWindowMessage(ResizeDirectionValue.BottomRight);
                        break;
                    default:
                        break;

                    }
                }
            }
        }

        /// <summary>
        /// Sends a system size command whose value is the base plus the direction; Top (3), for
        /// example, gives 61443, and the system then runs its own resize loop in that direction.
        /// </summary>
        private void SendResizeWindowMessage(ResizeDirectionValue resizeDirection)
        {
            WinAPI.SendMessage(this._hwnd, (uint)WM.SYSCOMMAND, (IntPtr)(61440 + (int)resizeDirection), IntPtr.Zero); // 61440 = SC_SIZE
        }

        /// <summary>
        /// Only messages for this window's own handle are inspected, and the hook always returns
        /// zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (hwnd == this._hwnd)
            {
                switch ((WM)msg)
                {
                case WM.GETMINMAXINFO:
                { 
                    HandleGetMinMaxInfo(wParam, lParam);
                    // Leaves handled false, so the message continues to default processing with
                    // the MINMAXINFO that was just modified.
                    handled = false;
                }
                break;
                case WM.DISPLAYCHANGE:
                    // Toggling Normal and then Maximized makes the window maximize again, which
                    // re-sends GETMINMAXINFO with the new display's work area.
                    if (WindowState == WindowState.Maximized)
                    {
                        {
                            WindowState = WindowState.Normal;
                            WindowState = WindowState.Maximized;
                        }
                    }
                    break;
                default:
                    break;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Fits the maximized window to the nearest monitor's work area. Example: a 1920-wide
        /// monitor with a 40-pixel bar on its left gives ptMaxPosition.x 40 and ptMaxSize.x 1880.
        /// </summary>
        private IntPtr HandleGetMinMaxInfo(IntPtr wParam, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            const uint monitor_defaulttonearest = 0x00000002;
            IntPtr monitor = WinAPI.MonitorFromWindow(this._hwnd, monitor_defaulttonearest);

            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = WinAPI.GetMonitorInfo(monitor);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.Left - rcMonitorArea.Left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
            }
            // Writes the changed structure back into the message's buffer, which is how the new
            // limits reach the system.
            Marshal.StructureToPtr(mmi, lParam, true);

            return IntPtr.Zero;
        }

        // Shades the user interface (whether modal or not) based on using an empty element on top in the z stacking order of the ContentPresenter
        public void ShadeDown()
        {
            // A template without PART_ContentShade makes shading a no-op.
            if (this._shade != null)
            {
                this._shade.Visibility = Visibility.Visible;
            }
        }

        public void ShadeUp()
        {
            if (this._shade != null)
            {
                this._shade.Visibility = Visibility.Collapsed;
            }
        }

        // Closes all windows known to the window system
        public static void CloseAll()
        {
            // The keys are copied first because Close on a non-modal window removes its stack from
            // the dictionary, which would break a live enumeration.
            if (Torritix_Window.__windowStacks.Count > 0)
            {
                List<String> stackKeys = new List<string>(Torritix_Window.__windowStacks.Keys);
                foreach (String key in stackKeys)
                {
                    Stack<Torritix_Window> windowStack = Torritix_Window.__windowStacks[key];
                    // Pops each window before closing it, so the whole stack is emptied from the
                    // top down.
                    while (windowStack.Count > 0)
                    {
                        Torritix_Window w = windowStack.Pop();
                        w.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string on blank arguments, a missing key or any exception. A value that
        /// is present but not a string fails the cast, is caught and also gives an empty string.
        /// </summary>
        private string GetOSBuildVersion(string path, string key)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(key))
                {
                    RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path);

                    if (registryKey == null)
                    {
                        return string.Empty;
                    }

                    string str = (string)registryKey.GetValue(key);

                    return str;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
