using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// The service's scheduler storage (ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath): a list of
    /// one-time events, each an application id, an event id and the time it is due. One line per event:
    /// "eventId|due time (round-trip format, UTC)|appId" (the application id last: it may hold "|").
    /// </summary>
    public class Scheduler : IDisposable
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Scheduler));

        /// <summary>Serialises the access of all instances to the storage files.</summary>
        private static readonly object _StorageSync = new object();

        private readonly string _StoragePath;
        private readonly List<OneTimeEvent> _Events;
        private bool _IsDirty;

        #endregion

        #region Nested types

        /// <summary>
        /// One registered one-time event.
        /// </summary>
        public sealed class OneTimeEvent
        {
            public OneTimeEvent(string appId, int eventId, DateTime dueTime)
            {
                AppId = appId;
                EventId = eventId;
                DueTime = dueTime;
            }

            public string AppId { get; }
            public int EventId { get; }
            public DateTime DueTime { get; }
        }

        #endregion

        #region Construction

        private Scheduler(string storagePath)
        {
            _StoragePath = storagePath;
            _Events = Load(storagePath);
        }

        /// <summary>
        /// Opens the scheduler kept in the given storage file (created when the first event is written).
        /// </summary>
        public static Scheduler CreateScheduler(string storagePath)
        {
            if (string.IsNullOrWhiteSpace(storagePath))
            {
                throw new ArgumentException("The scheduler storage path is empty", nameof(storagePath));
            }
            return new Scheduler(storagePath);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers (or moves) the one-time event of an application. Returns the event, or null when it could not be stored.
        /// </summary>
        public OneTimeEvent RegisterOneTimeEvent(string appId, int eventId, DateTime dueTime)
        {
            var oneTimeEvent = new OneTimeEvent(appId ?? string.Empty, eventId, dueTime);
            _Events.RemoveAll(item => item.AppId == oneTimeEvent.AppId && item.EventId == eventId);
            _Events.Add(oneTimeEvent);
            _IsDirty = true;
            if (!Save())
            {
                _Events.Remove(oneTimeEvent);
                return null;
            }
            _Logger.Debug($"One-time event {eventId} registered for {appId} at {dueTime.ToString(CultureInfo.InvariantCulture)}");
            return oneTimeEvent;
        }

        /// <summary>
        /// True when the application has the event registered.
        /// </summary>
        public bool IsOneTimeEventAlreadyRegistered(string appId, int eventId)
        {
            return _Events.Any(item => item.AppId == (appId ?? string.Empty) && item.EventId == eventId);
        }

        /// <summary>
        /// The application id of each registered event (one entry per event).
        /// </summary>
        public List<string> GetEventsAppIdList()
        {
            return _Events.Select(item => item.AppId).ToList();
        }

        /// <summary>
        /// Writes pending changes.
        /// </summary>
        public void Dispose()
        {
            if (_IsDirty)
            {
                Save();
            }
        }

        private bool Save()
        {
            try
            {
                lock (_StorageSync)
                {
                    var directory = Path.GetDirectoryName(_StoragePath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    File.WriteAllLines(_StoragePath, _Events.Select(item => string.Join("|", item.EventId.ToString(CultureInfo.InvariantCulture),
                        item.DueTime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture), item.AppId)));
                }
                _IsDirty = false;
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Unable to write the scheduler storage {_StoragePath}", ex);
                return false;
            }
        }

        private static List<OneTimeEvent> Load(string storagePath)
        {
            var events = new List<OneTimeEvent>();
            lock (_StorageSync)
            {
                if (!File.Exists(storagePath))
                {
                    return events;
                }
                foreach (var line in File.ReadAllLines(storagePath))
                {
                    var parts = line.Split(new[] { '|' }, 3);
                    if (parts.Length == 3 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int eventId)
                        && DateTime.TryParse(parts[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dueTime))
                    {
                        events.Add(new OneTimeEvent(parts[2], eventId, dueTime.ToLocalTime()));
                    }
                    else if (!string.IsNullOrWhiteSpace(line))
                    {
                        _Logger.Warn($"Skipping an unreadable scheduler entry in {storagePath}");
                    }
                }
            }
            return events;
        }

        #endregion
    }
}
