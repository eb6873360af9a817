/*
 * Shared literal values for the proxy: messages placed in error responses, timeouts in seconds,
 * operation names, and the parts of the System event log query that finds when the service was
 * last disabled.
 */
namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    public static class Constants
    {
        public const string CancelMessage = "The request was cancelled.";
        public const string FailureMessage = "The request failed to complete.";
        public const string ServiceUnavailableMessage = "Service currently not available.";
        public const string ServiceBusyMessage = "Service currently busy.";
        public const string InvalidInputMessage = "Incorrect input for app info or client request ID.";
        public const string NoUpdatesMessage = "There are no updates to be processed.";
        public const string RebootPendingMessage = "A reboot is pending to apply the previous update.";
        public const string ServiceStartFailedMessage = "Attempt to start service failed.";
        public const string ServiceBlockedMessage = "Service is blocked for OOBE or Starting or Stopping or ShuttingDown.";
        public const string SelfUpdateMessage = "Service is blocked for applying self update.";
        public const string ChainedUpdateMessage = "Service is blocked for applying chained update.";
        public const string ServiceDisabledMessage = "Service is disabled";

        /// <summary>
        /// Seconds; ServiceManager turns this into the total time budget for bringing the service
        /// to Running.
        /// </summary>
        public const int ServiceTriggerTimeout = 30;
        /// <summary>
        /// Seconds the start check waits for the state monitor to report that the service is
        /// available.
        /// </summary>
        public const int SSMAvailableTimeout = 5;

        public const string GetApplicableUpdatesDataAsync = "GetApplicableUpdatesDataAsync";
        public const string GetApplicableUpdatesDataAsyncPrecheck = "GetApplicableUpdatesDataAsyncPrecheck";
        public const string ApplyUpdatesAsync = "ApplyUpdatesAsync";
        public const string ApplyUpdatesAsyncPrecheck = "ApplyUpdatesAsyncPrecheck";
        public const string DownloadUpdatesAsync = "DownloadUpdatesAsync";
        public const string DownloadUpdatesAsyncPrecheck = "DownloadUpdatesAsyncPrecheck";
        public const string CheckServiceStateAsync = "CheckServiceStateAsync";
        public const string ServiceControlManagerProvider = "Service Control Manager";
        /// <summary>
        /// GetLastServiceDisabledTime matches this together with the provider name and the service
        /// name.
        /// </summary>
        public const int ServiceStatusChangeEventId = 7040;
        public const string System = "System";
        /// <summary>
        /// Compared, ignoring case, with the third data value of the matched event.
        /// </summary>
        public const string Disabled = "Disabled";
    }
}
