using System;
using System.Runtime.InteropServices;

namespace Torritix.Clarity.Controls
{
    /// <summary>Window messages handled by the Clarity window.</summary>
    public enum WM : uint
    {
        GETMINMAXINFO = 0x0024,
        DISPLAYCHANGE = 0x007E,
        SYSCOMMAND = 0x0112
    }

    /// <summary>Desktop Window Manager attributes (dwmapi DwmSetWindowAttribute).</summary>
    public enum DWMWINDOWATTRIBUTE
    {
        DWMWA_WINDOW_CORNER_PREFERENCE = 33
    }

    /// <summary>Corner preference of a window on Windows 11.</summary>
    public enum DWM_WINDOW_CORNER_PREFERENCE
    {
        DWMWCP_ROUND = 2
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MONITORINFO
    {
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor = new RECT();
        public RECT rcWork = new RECT();
        public int dwFlags = 0;
    }

    /// <summary>The user32/dwmapi calls of the Clarity window.</summary>
    public static class WinAPI
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll", EntryPoint = "GetMonitorInfo")]
        private static extern bool GetMonitorInfoNative(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);

        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        public static extern void DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute, uint cbAttribute);

        public static MONITORINFO GetMonitorInfo(IntPtr monitor)
        {
            MONITORINFO info = new MONITORINFO();
            GetMonitorInfoNative(monitor, info);
            return info;
        }
    }
}
