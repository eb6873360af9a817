using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.Utility
{
    /// <summary>
    /// Finds the processes that hold a file open, through the Windows Restart Manager (rstrtmgr.dll). Where it is
    /// missing (Mono on Linux) the call throws DllNotFoundException, as the Windows call throws when it fails.
    /// </summary>
    public static class RestartManager
    {
        private const int ERROR_MORE_DATA = 234;
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications, IntPtr rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// The processes holding the file open.
        /// </summary>
        public static List<Process> ProcessLockingFile(string path)
        {
            var processes = new List<Process>();
            int result = RmStartSession(out uint handle, 0, Guid.NewGuid().ToString());
            if (result != 0)
            {
                throw new InvalidOperationException("Could not begin a Restart Manager session, error " + result);
            }

            try
            {
                result = RmRegisterResources(handle, 1, new[] { path }, 0, IntPtr.Zero, 0, null);
                if (result != 0)
                {
                    throw new InvalidOperationException("Could not register the file with the Restart Manager, error " + result);
                }

                uint needed;
                uint count = 0;
                uint reasons = 0;
                result = RmGetList(handle, out needed, ref count, null, ref reasons);
                if (result == ERROR_MORE_DATA)
                {
                    var infos = new RM_PROCESS_INFO[needed];
                    count = needed;
                    result = RmGetList(handle, out needed, ref count, infos, ref reasons);
                    if (result != 0)
                    {
                        throw new InvalidOperationException("Could not list the processes locking the file, error " + result);
                    }

                    for (int index = 0; index < count; index++)
                    {
                        try
                        {
                            processes.Add(Process.GetProcessById(infos[index].Process.dwProcessId));
                        }
                        catch (ArgumentException)
                        {
                            // The process ended meanwhile.
                        }
                    }
                }
                else if (result != 0)
                {
                    throw new InvalidOperationException("Could not list the processes locking the file, error " + result);
                }
            }
            finally
            {
                RmEndSession(handle);
            }

            return processes;
        }
    }
}
