using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;


namespace Torritix.Obviria.User
{
    /// <summary>
    /// Provides functionality related to launching processes as the logged on user. 
    /// </summary>
    public static class LogonUser
    {
        /// <summary>
        /// This value is returned by
        /// WTSGetActiveConsoleSessionId which
        /// indicates that currently no session is
        /// attached to the physical console.
        /// </summary>
        private const UInt32 INVALID_SESSION_ID = unchecked((UInt32)(-1));

        private const int CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LogonUser));

        /// <summary>
        /// This is stored at the member variable level to detect
        /// when there is a change in User
        /// </summary>
        private static WindowsIdentity _LastUserIdentity = null;

        /// <summary>
        /// Fires when a new logon user is discovered
        /// </summary>
        public static event EventHandler<WindowsIdentity> UserChangedEvent = null;

        /// <summary>
        /// Checks to see if the active session should correspond
        /// to the physical console
        /// </summary>
        public static bool AnyActiveConsoleSession
        {
            get
            {
                UInt32 activeSessionId = GetActiveConsoleSession(false);
                return !((activeSessionId == INVALID_SESSION_ID) );
            }
        }

        /// <summary>
        /// Launches the process itself as the LogonUser. Requires that the service be running on the local system account.
        /// </summary>
        /// <param name="appPath">The EXE path.</param>
        /// <param name="args">The command line arguments.</param>
        public static void LaunchProcess(string appPath, string args)
        {
            IntPtr impersonationToken = IntPtr.Zero;
            // environment block of the current user   
            IntPtr pEnv = IntPtr.Zero;
            try
            {
                var SAB = new Global.SECURITY_ATTRIBUTES();
                //our WinLogon impersonation token
                impersonationToken = GetLogonUserImpersonationToken(MiscSettings.Test.EnableUserDebug);

                if (!UserEnv.CreateEnvironmentBlock(ref pEnv, impersonationToken, false))
                {
                    int error = Marshal.GetLastWin32Error();
                    _Logger.Error(string.Format("Unable to get the environment block for the current user. Last Error = {0}", error));
                }


                var si = new Global.STARTUPINFO();
                si.cb = Marshal.SizeOf(si);
                si.dwFlags = Global.STARTF_USESHOWWINDOW;
                si.wShowWindow = 0;
                string appToRun = (appPath.StartsWith("\"") ? appPath : "\"" + appPath + "\"") + " " + args;

                var processInfo = new Global.PROCESS_INFORMATION();

                //init the create process from session zero service we have a valid process token - we're going to use it as
                //a template to spawn a new process tree as the user

                bool rlt = AdvAPI.CreateProcessAsUser(
                   impersonationToken,
                   null,
                   appToRun,
                   ref SAB,
                   ref SAB,
                   false,
                   CREATE_UNICODE_ENVIRONMENT,
                   pEnv,
                   null,
                   ref si,
                   ref processInfo);

                //  close handles  
                if (!rlt)
                {
                    int error = Marshal.GetLastWin32Error();
                    _Logger.Error("CreateProcessAsUser failed with error");
                    throw new Win32Exception(error);
                }

                Kernel.CloseHandle(processInfo.hProcess);
                Kernel.CloseHandle(processInfo.hThread);

            }
            finally
            {
                CloseUserToken(impersonationToken);
                if (pEnv != IntPtr.Zero)
                {
                    UserEnv.DestroyEnvironmentBlock(pEnv);
                }
            }
        }

        /// <summary>
        /// Gets the user identity.
        /// </summary>
        /// <returns>WindowsIdentity</returns>
        public static WindowsIdentity GetUserIdentity()
        {
            WindowsIdentity _identity = null;
            IntPtr impersonationToken = IntPtr.Zero;
            var enableLogging = MiscSettings.Test.EnableUserDebug;
            try
            {
                impersonationToken = GetLogonUserImpersonationToken(enableLogging);
                if (impersonationToken != IntPtr.Zero)
                {
                    _identity = new WindowsIdentity(impersonationToken);
                }

                //Determines when the current user has changed.
                if ((_LastUserIdentity == null && _identity == null))
                {
                    return _identity;
                }

                if (_LastUserIdentity == null || _identity == null || !_LastUserIdentity.User.ToString().Equals(_identity.User.ToString()))
                {
                    UserChangedEvent?.Invoke(_LastUserIdentity, _identity);
                }

            }
            catch (Exception error)
            {
                _Logger.Debug(error.Message, error);
            }
            finally
            {
                CloseUserToken(impersonationToken);
                _LastUserIdentity = _identity;
            }

            return _identity;
        }

        private static IntPtr GetLogonUserImpersonationToken(bool enableLogging)
        {
            IntPtr impersonationToken = IntPtr.Zero;
            IntPtr userToken = IntPtr.Zero;

            UInt32 activeSessionId = GetActiveConsoleSession(enableLogging);

            if (activeSessionId == INVALID_SESSION_ID)
            {
                if (enableLogging)
                {
                    _Logger.Info("No session attached to the physical console.");
                }
                return impersonationToken;
            }

            if (enableLogging)
            {
                _Logger.Debug(string.Format("Discovered active console session ID = {0}", activeSessionId));
            }

            try
            {

                //Obtain the primary access token of the logged-on user specified by the session ID.
                if (!WtsAPI.WTSQueryUserToken(activeSessionId, ref userToken))
                {
                    int error = Marshal.GetLastWin32Error();
                    _Logger.Error(string.Format("WTSQueryUserToken failed with {0}", error));
                    throw new Win32Exception(error);
                }

                var sa = new Global.SECURITY_ATTRIBUTES();

                //Create an impersonation token that can be used
                if (
                    !AdvAPI.DuplicateTokenEx(userToken,
                        Global.MAXIMUM_ALLOWED,
                        ref sa,
                        Global.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                        Global.TOKEN_TYPE.TokenImpersonation, ref impersonationToken))
                {
                    int error = Marshal.GetLastWin32Error();
                    _Logger.Error(string.Format("DuplicateTokenEx failed with {0}", error));
                    throw new Win32Exception(error);
                }

            }
            finally
            {
                CloseUserToken(userToken);
            }

            if (enableLogging)
            {
                _Logger.Debug("Obtained a user token for the active console session");
            }
            return impersonationToken;
        }

        /// <summary>
        /// Gets the active console session.
        /// </summary>
        /// <param name="enableLogging">if set to <c>true</c> [enable logging].</param>
        /// <returns>UInt32.</returns>
        private static UInt32 GetActiveConsoleSession(bool enableLogging)
        {
            UInt32 activeSessionId = INVALID_SESSION_ID;
            IntPtr pSessionInfo = IntPtr.Zero;

            try
            {
                int count = 0;

                //Enum sessions
                if (WtsAPI.WTSEnumerateSessions(WtsAPI.WTS_CURRENT_SERVER_HANDLE, 0, 1, ref pSessionInfo, ref count) == 0)
                {
                    int error = Marshal.GetLastWin32Error();
                    _Logger.Error(string.Format("WTSEnumerateSessions failed with {0}", error));
                    return activeSessionId;
                }

                int dataSize = Marshal.SizeOf(typeof(WtsAPI.WTS_SESSION_INFO));
                IntPtr offset = pSessionInfo;

                //Going through each session and finding the active one

                for (int i = 0; i < count; i++)
                {
                    var si = (WtsAPI.WTS_SESSION_INFO)Marshal.PtrToStructure(offset, typeof(WtsAPI.WTS_SESSION_INFO));
                    offset += dataSize;

                    if (enableLogging)
                    {
                        _Logger.Info(string.Format("Console session {0}  {1}  {2}", si.SessionID, si.State, si.pWinStationName));
                    }

                    if (activeSessionId == INVALID_SESSION_ID && si.State == WtsAPI.WTS_CONNECTSTATE_CLASS.WTSActive)
                    {
                        //This is typically a user logon session
                        activeSessionId = (UInt32)si.SessionID;
                    }
                }

                WtsAPI.WTSFreeMemory(pSessionInfo);
            }
            catch (Exception error)
            {
                _Logger.Error(error.Message, error);
            }

            return activeSessionId;
        }

        /// <summary>
        /// Closes the token.
        /// </summary>
        /// <param name="token">The token.</param>
        private static void CloseUserToken(IntPtr token)
        {
            if (token != IntPtr.Zero)
            {
                Kernel.CloseHandle(token);
                token = IntPtr.Zero;
            }
        }
    }
}
