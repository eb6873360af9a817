/*
 * Holds string keys for event data: application name and version, penetration rate and the NC
 * update list.
 */
namespace UpdateTelemetry.Principal
{
    public class Constants
    {
        public const string APP_NAME = "AppName";
        public const string APP_VERSION = "AppVersion";
        public const string PENETRATION_RATE = "PenetrationRate";
        public const string NCUPDATES_LIST = "NCUpdateList";

    }
}
