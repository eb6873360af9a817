using System;
using System.Runtime.InteropServices;
using Torritix.Clarity.Controls;

namespace Torritix.GUI.Core.Controls
{
    /// <summary>Window procedure hooks of the client's frameless windows.</summary>
    public static class WinAPIHelper
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>Keeps a maximized frameless window inside the work area of its monitor (not over the task bar).</summary>
        public static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
                IntPtr monitor = WinAPI.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                if (monitor != IntPtr.Zero)
                {
                    MONITORINFO monitorInfo = WinAPI.GetMonitorInfo(monitor);
                    RECT work = monitorInfo.rcWork;
                    RECT area = monitorInfo.rcMonitor;
                    mmi.ptMaxPosition.x = Math.Abs(work.Left - area.Left);
                    mmi.ptMaxPosition.y = Math.Abs(work.Top - area.Top);
                    mmi.ptMaxSize.x = Math.Abs(work.Right - work.Left);
                    mmi.ptMaxSize.y = Math.Abs(work.Bottom - work.Top);
                }
                Marshal.StructureToPtr(mmi, lParam, true);
            }
            return IntPtr.Zero;
        }
    }
}
