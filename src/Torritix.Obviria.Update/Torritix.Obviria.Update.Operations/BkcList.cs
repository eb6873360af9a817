using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The best-known-configuration (BKC) history kept in the service settings: the list of BKC updates not
    /// installed on this system (ServiceCfg.BestKnownCfg.NotInstalledBkcUpdatesJson, a JSON array of
    /// {ReleaseId, ComponentType}) and the penetration rate of the last scan or apply.
    /// </summary>
    internal static class BkcList
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BkcList));
        private static readonly object _Sync = new object();
        private const string EMPTY_LIST = "[]";

        #endregion

        #region Nested types

        /// <summary>
        /// One BKC update not installed.
        /// </summary>
        internal sealed class NotInstalledBkc
        {
            public string ReleaseId { get; set; }
            public string ComponentType { get; set; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds an update to the not-installed list (once).
        /// </summary>
        public static void RememberNotInstalledBkc(string releaseId, ComponentType componentType)
        {
            lock (_Sync)
            {
                var list = Read();
                if (!list.Any(item => string.Equals(item.ReleaseId, releaseId, StringComparison.OrdinalIgnoreCase)))
                {
                    list.Add(new NotInstalledBkc { ReleaseId = releaseId, ComponentType = componentType?.Value });
                    Write(list);
                }
            }
        }

        /// <summary>
        /// Removes an update from the not-installed list; true when it was there.
        /// </summary>
        public static bool RemoveBkcHistory(string releaseId)
        {
            lock (_Sync)
            {
                var list = Read();
                int removed = list.RemoveAll(item => string.Equals(item.ReleaseId, releaseId, StringComparison.OrdinalIgnoreCase));
                if (removed > 0)
                {
                    Write(list);
                }
                return removed > 0;
            }
        }

        /// <summary>
        /// Forgets the whole not-installed list.
        /// </summary>
        public static void RemoveAllBkcHistory()
        {
            lock (_Sync)
            {
                ServiceCfg.BestKnownCfg.NotInstalledBkcUpdatesJson = string.Empty;
            }
        }

        /// <summary>
        /// Forgets the penetration rate.
        /// </summary>
        public static void RemoveBkcPenerationRateHistory()
        {
            ServiceCfg.BestKnownCfg.PenetrationRate = string.Empty;
        }

        /// <summary>
        /// True when no BKC update is recorded as not installed.
        /// </summary>
        public static bool CheckIfEmpty()
        {
            lock (_Sync)
            {
                return Read().Count == 0;
            }
        }

        /// <summary>
        /// Records an empty (but present) not-installed list: the system is known to be BKC compliant.
        /// </summary>
        public static void SetEmptyListInBkcNonCompliant()
        {
            lock (_Sync)
            {
                ServiceCfg.BestKnownCfg.NotInstalledBkcUpdatesJson = EMPTY_LIST;
            }
        }

        private static List<NotInstalledBkc> Read()
        {
            string json = ServiceCfg.BestKnownCfg.NotInstalledBkcUpdatesJson;
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<NotInstalledBkc>();
            }
            try
            {
                return JsonConvert.DeserializeObject<List<NotInstalledBkc>>(json) ?? new List<NotInstalledBkc>();
            }
            catch (JsonException ex)
            {
                _Logger.Warn("The BKC not-installed list is unreadable and is reset: " + ex.Message);
                return new List<NotInstalledBkc>();
            }
        }

        private static void Write(List<NotInstalledBkc> list)
        {
            ServiceCfg.BestKnownCfg.NotInstalledBkcUpdatesJson = JsonConvert.SerializeObject(list);
        }

        #endregion
    }
}
