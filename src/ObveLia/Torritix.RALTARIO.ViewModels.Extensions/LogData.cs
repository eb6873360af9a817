/*
 * Declares two callback delegates for the end of an internal update run, one taking the results
 * and one taking a fatal exception. Also holds two sets of string constants: log entry type names
 * and XML field names for log data.
 */
using System.Xml.Linq;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public delegate void InternalUpdateCompletedCallback(InternalUpdateResults results);

    public delegate void InternalUpdateFatalErrorCallback(System.Exception ex);

    public static class LogDataType
    {
        public const string Install = "Install";
        public const string Download = "Download";
        public const string Log = "Log";
        public const string Error = "Error";
        public const string Hidden = "Hidden";
    }

    public static class LogDataXmlFields
    {
        public const string Type = "Type";
        public const string Reboot = "Reboot";
        public const string ReleaseID = "ReleaseID";
        public const string Description = "Description";
        /// <summary>
        /// The member is named Version but supplies the field name VendorVersion, so lookups
        /// through it match VendorVersion.
        /// </summary>
        public const string Version = "VendorVersion";
        public const string Criticality = "Criticality";
        public const string Date = "Date";
        public const string UpdateType = "UpdateType";
        public const string Category = "Category";
        public const string Status = "Status";
        public const string Data = "Data";
        public const string ExitCode = "ExitCode";
        public const string Name = "Name";
        /// <summary>
        /// Has the same text as LogDataType.Error. Because these are const, their values are
        /// compiled into callers, so changing one means rebuilding those callers.
        /// </summary>
        public const string Error = "Error";
        public const string Framework = "Framework";
        public const string Size = "Size";
        public const string ErrorCode = "ErrorCode";
        public const string Process = "Process";
    }
}
