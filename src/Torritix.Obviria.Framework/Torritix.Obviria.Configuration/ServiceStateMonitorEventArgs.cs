using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// A change of the service's state.
    /// </summary>
    public class ServiceStateChangedEventArgs : EventArgs
    {
        /// <summary>Creates the event data.</summary>
        public ServiceStateChangedEventArgs(long sequence, ServiceStateMonitor.ServiceStates priorState, ServiceStateMonitor.ServiceStates newState, DateTime transitionTime, bool scheduledAction)
        {
            Sequence = sequence;
            PriorState = priorState;
            NewState = newState;
            TransitionTime = transitionTime;
            ScheduledAction = scheduledAction;
        }

        /// <summary>Number of the state change (grows with each change).</summary>
        public long Sequence { get; }

        /// <summary>The state before.</summary>
        public ServiceStateMonitor.ServiceStates PriorState { get; }

        /// <summary>The state now.</summary>
        public ServiceStateMonitor.ServiceStates NewState { get; }

        /// <summary>When the state changed.</summary>
        public DateTime TransitionTime { get; }

        /// <summary>Whether a scheduled action holds the service.</summary>
        public bool ScheduledAction { get; }
    }

    /// <summary>
    /// The progress of the service's current operation.
    /// </summary>
    public class OperationProgressChangedEventArgs : EventArgs
    {
        /// <summary>Number of the progress report (grows with each report).</summary>
        public long ProgressSequence { get; set; }

        /// <summary>Id of the operation.</summary>
        public string OperationId { get; set; }

        /// <summary>Name of the operation.</summary>
        public string OperationName { get; set; }

        /// <summary>Category of the operation.</summary>
        public ServiceStateMonitor.OperationCategory OperationCategory { get; set; }

        /// <summary>Name of the item in work.</summary>
        public string ProgressItemName { get; set; }

        /// <summary>Id of the item in work.</summary>
        public string ProgressItemId { get; set; }

        /// <summary>Bytes downloaded.</summary>
        public long BytesDownloaded { get; set; }

        /// <summary>Bytes to download.</summary>
        public long TotalBytesToDownload { get; set; }

        /// <summary>Number of the item in work.</summary>
        public int CurrentItem { get; set; }

        /// <summary>Number of items.</summary>
        public int TotalItems { get; set; }

        /// <summary>Stage of the operation.</summary>
        public string Stage { get; set; }

        /// <summary>Completion of the stage (0..1).</summary>
        public float StageCompletion { get; set; }

        /// <summary>Completion of the operation (0..1).</summary>
        public float Completion { get; set; }

        /// <summary>Whether the operation completed.</summary>
        public bool Completed { get; set; }

        /// <summary>Whether the operation failed.</summary>
        public bool Faulted { get; set; }

        /// <summary>Whether the operation was cancelled.</summary>
        public bool Canceled { get; set; }

        /// <summary>Whether a cancel was requested.</summary>
        public bool CancelRequested { get; set; }
    }

    /// <summary>
    /// A notification the service broadcast to its clients ("Type;payload").
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>Creates the event data.</summary>
        public NotificationEventArgs(string content)
        {
            Content = content;
        }

        /// <summary>The notification.</summary>
        public string Content { get; }
    }

    /// <summary>
    /// A heartbeat of the running service.
    /// </summary>
    public class HeartbeatEventArgs : EventArgs
    {
        /// <summary>Creates the event data.</summary>
        public HeartbeatEventArgs(long heartbeatCount)
        {
            HeartbeatCount = heartbeatCount;
        }

        /// <summary>Number of heartbeats the service sent.</summary>
        public long HeartbeatCount { get; }
    }
}
