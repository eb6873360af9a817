using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// History of installed and failed updates (by release ID) and of ISV-locked components. Scans leave out what
    /// was installed or failed before; a failed update is offered again for retry until it failed
    /// Settings.General.MaxRetryAttempts times. Kept in ServiceCfg (UpdateHistory, IsvLockList).
    /// </summary>
    public static class IgnoreList
    {
        private static readonly object _Sync = new object();

        /// <summary>One release ID's install history.</summary>
        public class Entry
        {
            public string ReleaseId { get; set; }
            public bool Succeeded { get; set; }
            public DateTime LastAttempt { get; set; }
            public int ExitCode { get; set; }
            /// <summary>Number of install attempts (sessions) completed.</summary>
            public int Sessions { get; set; }
            /// <summary>Number of failed attempts.</summary>
            public int Failures { get; set; }
        }

        #region Install history

        /// <summary>
        /// Records the outcome of an install attempt of a release.
        /// </summary>
        public static void RememberInstalledUpdate(string releaseId, bool succeeded, DateTime time, int exitCode = 0)
        {
            if (string.IsNullOrWhiteSpace(releaseId))
            {
                return;
            }
            lock (_Sync)
            {
                var entries = LoadEntries();
                var entry = Find(entries, releaseId);
                if (entry == null)
                {
                    entry = new Entry { ReleaseId = releaseId };
                    entries.Add(entry);
                }
                entry.Succeeded = succeeded;
                entry.LastAttempt = time;
                entry.ExitCode = exitCode;
                entry.Sessions++;
                if (!succeeded)
                {
                    entry.Failures++;
                }
                ServiceCfg.UpdateHistory = JsonConvert.SerializeObject(entries);
            }
        }

        public static bool CheckIfUpdatePreviouslySucceeded(string releaseId)
        {
            return Find(LoadEntries(), releaseId)?.Succeeded == true;
        }

        public static bool CheckIfUpdatePreviouslyFailed(string releaseId)
        {
            var entry = Find(LoadEntries(), releaseId);
            return entry != null && !entry.Succeeded;
        }

        /// <summary>Number of install attempts completed for the release.</summary>
        public static int GetSessionsCompleted(string releaseId)
        {
            return Find(LoadEntries(), releaseId)?.Sessions ?? 0;
        }

        /// <summary>Release IDs installed successfully.</summary>
        public static List<string> GetInstalledUpdatePackageList()
        {
            return LoadEntries().Where(entry => entry.Succeeded).Select(entry => entry.ReleaseId).ToList();
        }

        /// <summary>
        /// The failed updates that may be tried again: failed fewer than Settings.General.MaxRetryAttempts times
        /// (and, when <paramref name="excludeDependencies"/>, not part of a dependency chain).
        /// </summary>
        public static List<TorritixUpdatePackageInfo> GetUpdatesApplicableForRetry(List<TorritixUpdatePackageInfo> failedUpdates, bool excludeDependencies)
        {
            if (failedUpdates == null)
            {
                return new List<TorritixUpdatePackageInfo>();
            }
            int maxRetry = Settings.General.MaxRetryAttempts;
            var entries = LoadEntries();
            return failedUpdates.Where(update => update != null
                    && (!excludeDependencies || (!update.HasDependency && !update.IsDependency))
                    && (Find(entries, update.ReleaseId)?.Failures ?? 0) < maxRetry)
                .ToList();
        }

        #endregion

        #region ISV locks

        /// <summary>The ISV-locked components.</summary>
        public static List<ISVComponent> IsvLocks
        {
            get
            {
                string json = ServiceCfg.IsvLockList;
                return string.IsNullOrWhiteSpace(json) ? new List<ISVComponent>() : JsonConvert.DeserializeObject<List<ISVComponent>>(json) ?? new List<ISVComponent>();
            }
        }

        public static void AddIsvLock(string id, string name)
        {
            lock (_Sync)
            {
                var locks = IsvLocks;
                if (!locks.Any(item => string.Equals(item.Id, id, StringComparison.OrdinalIgnoreCase)))
                {
                    locks.Add(new ISVComponent(id, name));
                    ServiceCfg.IsvLockList = JsonConvert.SerializeObject(locks);
                }
            }
        }

        public static void RemoveIsvLock(string id)
        {
            lock (_Sync)
            {
                var locks = IsvLocks;
                locks.RemoveAll(item => string.Equals(item.Id, id, StringComparison.OrdinalIgnoreCase));
                ServiceCfg.IsvLockList = JsonConvert.SerializeObject(locks);
            }
        }

        public static void RemoveAllIsvLocks()
        {
            lock (_Sync)
            {
                ServiceCfg.IsvLockList = JsonConvert.SerializeObject(new List<ISVComponent>());
            }
        }

        #endregion

        private static List<Entry> LoadEntries()
        {
            string json = ServiceCfg.UpdateHistory;
            return string.IsNullOrWhiteSpace(json) ? new List<Entry>() : JsonConvert.DeserializeObject<List<Entry>>(json) ?? new List<Entry>();
        }

        private static Entry Find(List<Entry> entries, string releaseId)
        {
            return entries.FirstOrDefault(entry => string.Equals(entry.ReleaseId, releaseId, StringComparison.OrdinalIgnoreCase));
        }
    }
}
