using System.Collections.Generic;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Keeps the events in memory.
    /// </summary>
    public class MemoryAppender : LogAppender
    {
        private readonly List<LoggingEvent> _Events = new List<LoggingEvent>();

        protected override void Append(LoggingEvent loggingEvent)
        {
            lock (_Events)
            {
                _Events.Add(loggingEvent);
            }
        }
    }
}
