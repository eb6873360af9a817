using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Obviria.FrameworkCore.Utility;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// What the service publishes to its clients: its state, its busy information, the progress of its operation,
    /// its last notifications and its heartbeat.
    /// </summary>
    internal sealed class ServiceStateSnapshot
    {
        public long StateSequence;
        public ServiceStateMonitor.ServiceStates State = ServiceStateMonitor.ServiceStates.Stopped;
        public ServiceStateMonitor.ServiceStates PriorState = ServiceStateMonitor.ServiceStates.Stopped;
        public DateTime TransitionTime;
        public bool ScheduledAction;
        public string BusyStateInfo = string.Empty;
        public ServiceStateMonitor.OperationCategory BusyCategory;
        public ServiceStateMonitor.EstimatedDuration RemainingDuration;
        public string ServiceVersion;
        public string[] UserNames = new string[0];

        public long ProgressSequence;
        public string OperationId;
        public string OperationName;
        public string ProgressItemName;
        public string ProgressItemId;
        public long ProgressBytesDownloaded;
        public long ProgressTotalBytesToDownload;
        public int ProgressCurrentItem;
        public int ProgressTotalItems;
        public string ProgressStage;
        public float ProgressStageCompletion;
        public float ProgressCompletion;
        public bool ProgressCompleted;
        public bool ProgressFaulted;
        public bool ProgressCanceled;
        public bool ProgressCancelRequested;

        public long NotificationSequence;
        public List<KeyValuePair<long, string>> Notifications = new List<KeyValuePair<long, string>>();

        public long HeartbeatCount;
        public DateTime HeartbeatTime;
    }

    /// <summary>
    /// Keeps the <see cref="ServiceStateSnapshot"/> in a JSON file of the service's data folder
    /// (UpdateServiceFullPath/StateMonitor/ServiceState.json): the service's application domains change it under a
    /// named mutex and replace the file at once; client processes read it.
    /// </summary>
    internal static class ServiceStateStore
    {
        private const int NotificationsKept = 32;
        private static readonly Mutex _Mutex = new Mutex(false, "Torritix.Obviria.ServiceStateMonitor");

        /// <summary>The file.</summary>
        internal static string FilePath
        {
            get { return Path.Combine(FilePathUtility.UpdateServiceFullPath, "StateMonitor", "ServiceState.json"); }
        }

        /// <summary>Reads the snapshot (a default one, Stopped, when there is none or it cannot be read).</summary>
        internal static ServiceStateSnapshot Read()
        {
            var path = FilePath;
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    if (!File.Exists(path))
                    {
                        return new ServiceStateSnapshot();
                    }

                    return JsonConvert.DeserializeObject<ServiceStateSnapshot>(File.ReadAllText(path)) ?? new ServiceStateSnapshot();
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is JsonException)
                {
                    Thread.Sleep(10);
                }
            }

            return new ServiceStateSnapshot();
        }

        /// <summary>Takes the lock (re-entrant for the thread holding it).</summary>
        internal static void Enter()
        {
            try
            {
                _Mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The previous owner ended without releasing: the lock is ours now.
            }
        }

        /// <summary>Releases the lock taken by <see cref="Enter"/>.</summary>
        internal static void Exit()
        {
            _Mutex.ReleaseMutex();
        }

        /// <summary>Changes the snapshot under the lock and writes it; answers the snapshot before and after.</summary>
        internal static ServiceStateSnapshot Change(Action<ServiceStateSnapshot> change, out ServiceStateSnapshot before)
        {
            Enter();
            try
            {
                before = Read();
                var after = Read();
                change(after);
                if (after.Notifications.Count > NotificationsKept)
                {
                    after.Notifications.RemoveRange(0, after.Notifications.Count - NotificationsKept);
                }

                Write(after);
                return after;
            }
            finally
            {
                Exit();
            }
        }

        private static void Write(ServiceStateSnapshot snapshot)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(snapshot));
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Replace(temporary, path, null);
                    }
                    else
                    {
                        File.Move(temporary, path);
                    }

                    return;
                }
                catch (IOException) when (attempt < 10)
                {
                    // A reader holds the file (Windows): try again shortly.
                    Thread.Sleep(10);
                }
            }
        }
    }
}
