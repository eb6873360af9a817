/*
 * Holds the page key strings and, for most pages, a matching help identifier in a constant named
 * after the key plus "_Help". GetHelp pairs a key with its help constant through reflection, so
 * adding a page only needs another pair of constants following that naming pattern.
 */
namespace Torritix.RALTARIO
{
    using System.Reflection;

    /// <summary>
    /// Application page keys
    /// </summary>
    public static class PageKeys
    {
        public const string Update = "Update";
        public const string Update_Help = "GUID-3C3E5007-CCCC-43B3-BDA2-1DC2BD1308C9";

        public const string Customize = "Customize";
        public const string Customize_Help = "GUID-23E886B7-7C40-42E3-95FE-16DF5361F73F";

        public const string ReadyForInstall = "ReadyForInstall";
        public const string ReadyForInstall_Help = "GUID-76125AF3-FCF2-4256-AFB8-E80838259D40";

        public const string UpdateHistory = "UpdateHistory";
        public const string UpdateHistory_Help = "GUID-EDBE1D55-BB0B-4A60-B572-0AD8D5884E57";

        public const string Settings = "Settings";
        public const string Settings_Help = "GUID-5BE11E09-F784-4501-9AB2-41823FF6F93D";

        public const string ActivityLog = "ActivityLog";
        public const string ActivityLog_Help = "GUID-6BA6E47F-B5D9-4F77-89B8-D2093B51905B";

        public const string ActivityLogInfo = "LogDetailedInfo";
        public const string ActivityLogInfo_Help = "";

        public const string SystemDetails = "SystemDetails";
        public const string SystemDetails_Help = "GUID-18D17015-F58B-4505-A112-B04769096455";

        public const string SetupPopup = "SetupPopup";
        public const string SetupPopup_Help = "GUID-22099047-7F59-4443-9DD6-36BE12B90611";

        public static string GetHelp(string pagekey)
        {
            // Builds the field name from the key, e.g. "Settings" becomes "Settings_Help".
            // GetField(string) finds public static fields, which includes these constants, and the
            // match is case-sensitive. A null key is formatted as empty, giving "_Help", which
            // matches nothing.
            FieldInfo fi = typeof(PageKeys).GetField(string.Format("{0}_Help", pagekey));

            if (fi != null)
            {
                // Constants are static fields, so no instance is passed to GetValue.
                return fi.GetValue(null) as string;
            }
            else
            {
                // Any key without a matching "_Help" constant falls back to this fixed value.
                return "index";
            }

        }
    }
}
