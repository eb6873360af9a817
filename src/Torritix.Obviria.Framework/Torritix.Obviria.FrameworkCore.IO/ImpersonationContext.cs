using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    /// Runs code as the user of another process (e.g. the logged on user's explorer.exe), through its access token.
    /// Windows only: elsewhere opening the token throws (DllNotFoundException), as the Windows call fails when refused.
    /// </summary>
    public sealed class ImpersonationContext
    {
        private const uint TOKEN_QUERY = 0x0008;
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_IMPERSONATE = 0x0004;

        private readonly Process _Process;

        private ImpersonationContext(Process process)
        {
            _Process = process ?? throw new ArgumentNullException(nameof(process));
        }

        /// <summary>The context of a process's user.</summary>
        public static ImpersonationContext From(Process process)
        {
            return new ImpersonationContext(process);
        }

        /// <summary>
        /// Starts impersonating the process's user; dispose the result to stop.
        /// </summary>
        public IDisposable Impersonate()
        {
            if (!OpenProcessToken(_Process.Handle, TOKEN_QUERY | TOKEN_DUPLICATE | TOKEN_IMPERSONATE, out IntPtr token))
            {
                throw new UnauthorizedAccessException("Unable to open the token of process " + _Process.Id + ", error " + Marshal.GetLastWin32Error());
            }

            try
            {
                using (var identity = new WindowsIdentity(token))
                {
                    return identity.Impersonate();
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
