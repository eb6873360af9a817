using System.Diagnostics;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Writes to the Windows event log (Application log, source ApplicationName).
    /// </summary>
    public class EventLogAppender : LogAppender
    {
        private const int MAX_MESSAGE_LENGTH = 31839;

        public string LogName { get; set; } = "Application";

        public string ApplicationName { get; set; } = "Torritix Service Shell";

        protected override void Append(LoggingEvent loggingEvent)
        {
            var text = RenderEvent(loggingEvent);
            if (text.Length > MAX_MESSAGE_LENGTH)
            {
                text = text.Substring(0, MAX_MESSAGE_LENGTH);
            }

            if (!EventLog.SourceExists(ApplicationName))
            {
                EventLog.CreateEventSource(ApplicationName, LogName);
            }

            EventLog.WriteEntry(ApplicationName, text, GetEntryType(loggingEvent.Level));
        }

        private static EventLogEntryType GetEntryType(LogLevel level)
        {
            if (level >= LogLevel.Error)
            {
                return EventLogEntryType.Error;
            }

            return level >= LogLevel.Warn ? EventLogEntryType.Warning : EventLogEntryType.Information;
        }
    }
}
