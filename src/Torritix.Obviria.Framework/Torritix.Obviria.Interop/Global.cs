using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.Interop
{
    /// <summary>
    /// Win32 constants and structures shared by the API declarations.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// NAMED_PIPE_EVENT_GUID: trigger subtype of a service started when a client connects to a named pipe.
        /// </summary>
        public static readonly Guid NAMED_PIPE_EVENT_GUID = new Guid("1F81D131-3FAC-4537-9E0C-7E7B0C2F4B55");

        public const uint MAXIMUM_ALLOWED = 0x02000000;

        public const int STARTF_USESHOWWINDOW = 0x00000001;

        public enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3,
        }

        public enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation = 2,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }
    }

    /// <summary>
    /// SERVICE_TRIGGER_INFO (winsvc.h): the triggers of a service.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_TRIGGER_INFO
    {
        public uint cTriggers;
        public IntPtr pTriggers;
        public IntPtr pReserved;
    }

    /// <summary>
    /// SERVICE_TRIGGER (winsvc.h): one event that starts or stops a service.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_TRIGGER
    {
        public TriggerType dwTriggerType;
        public AggregateType dwAction;
        public IntPtr pTriggerSubtype;
        public uint cDataItems;
        public IntPtr pDataItems;

        public enum TriggerType : uint
        {
            Device_Interface_Arrival = 1,
            IP_Address_Availability = 2,
            Domain_Join = 3,
            Firewall_Port_Event = 4,
            Group_Policy = 5,
            Named_Pipe_Event = 6, // SERVICE_TRIGGER_TYPE_NETWORK_ENDPOINT, with the named-pipe subtype
            Custom = 20,
        }

        public enum AggregateType : uint
        {
            ACTIVE = 1,
            INACTIVE = 2,
        }
    }

    /// <summary>
    /// SERVICE_TRIGGER_SPECIFIC_DATA_ITEM (winsvc.h): data of a trigger (here the pipe name).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SERVICE_TRIGGER_SPECIFIC_DATA_ITEM
    {
        public DataType dwDataType;
        public uint cbData;
        public IntPtr pData;

        public enum DataType : uint
        {
            Binary = 1,
            String = 2,
            Level = 3,
            KeywordAny = 4,
            KeywordAll = 5,
        }
    }

    /// <summary>
    /// Win32 error codes.
    /// </summary>
    public enum WinError : uint
    {
        ERROR_SUCCESS = 0,
        ERROR_INSUFFICIENT_BUFFER = 122,
    }
}
