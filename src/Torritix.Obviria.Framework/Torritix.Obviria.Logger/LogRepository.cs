using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Logger.Appender;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// Appenders of one repository: those of every logger (key null) and those of single named loggers.
    /// </summary>
    internal sealed class LogRepository
    {
        private readonly object _SyncRoot = new object();

        private List<KeyValuePair<string, LogAppender>> _Appenders = new List<KeyValuePair<string, LogAppender>>();

        public LogRepository(string name = "")
        {
            Name = name;
        }

        public string Name { get; }

        public void Add(string loggerName, LogAppender appender)
        {
            if (appender == null)
            {
                throw new ArgumentNullException(nameof(appender));
            }

            lock (_SyncRoot)
            {
                _Appenders = new List<KeyValuePair<string, LogAppender>>(_Appenders)
                {
                    new KeyValuePair<string, LogAppender>(loggerName, appender)
                };
            }
        }

        public bool Remove(LogAppender appender)
        {
            lock (_SyncRoot)
            {
                var remaining = _Appenders.Where(item => !ReferenceEquals(item.Value, appender)).ToList();
                var removed = remaining.Count != _Appenders.Count;
                _Appenders = remaining;
                return removed;
            }
        }

        public void Append(string loggerName, LoggingEvent loggingEvent)
        {
            // the list is replaced, never changed, so it can be walked without the lock
            foreach (var item in _Appenders)
            {
                if (item.Key == null || string.Equals(item.Key, loggerName, StringComparison.Ordinal))
                {
                    item.Value.DoAppend(loggingEvent);
                }
            }
        }
    }
}
