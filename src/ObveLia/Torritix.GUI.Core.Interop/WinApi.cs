using System;
using System.Runtime.InteropServices;

namespace Torritix.GUI.Core.Interop
{
    /// <summary>The user32 calls of the client.</summary>
    public static class WinApi
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
