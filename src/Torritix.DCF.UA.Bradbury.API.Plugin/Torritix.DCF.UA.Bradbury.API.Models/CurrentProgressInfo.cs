using Torritix.Obviria.Configuration;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// Answer of CheckServiceStateAsync: the service's version and state, the progress of the operation it runs, or the error.
    /// </summary>
    public class CurrentProgressInfo
    {
        public bool IsSuccess { get; set; }

        public string serviceVersion { get; set; }

        public ServiceStateMonitor.ServiceStates ServiceState { get; set; }

        public OperationProgressChangedEventArgs OperationProgressInfo { get; set; }

        public ErrorInfo ErrorDetails { get; set; }
    }
}
