using System;
using System.Diagnostics;
using System.Reflection;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// One message sent to a logger: level, message, exception, logger name, properties and time (UTC).
    /// </summary>
    public class LoggingEvent
    {
        private static string _ServiceVersion;

        /// <summary>
        /// Creates the event.
        /// </summary>
        public LoggingEvent(LogLevel level, object message, Exception exception, string loggerName, LogPropertyDictionary properties)
        {
            Level = level ?? throw new ArgumentNullException(nameof(level));
            MessageObject = message;
            ExceptionObject = exception;
            LoggerName = loggerName;
            Properties = properties ?? new LogPropertyDictionary();
            Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Version of the product (the product version of the framework assembly, the same in every AppDomain and host),
        /// written into activity entries.
        /// </summary>
        public static string ServiceVersion
        {
            get
            {
                if (_ServiceVersion == null)
                {
                    var assembly = typeof(LoggingEvent).Assembly;
                    string version = null;
                    try
                    {
                        version = FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
                    }
                    catch (Exception)
                    {
                        // no file version resource: fall back to the assembly version
                    }

                    _ServiceVersion = string.IsNullOrWhiteSpace(version) ? assembly.GetName().Version.ToString() : version;
                }

                return _ServiceVersion;
            }
        }

        public LogLevel Level { get; }

        public object MessageObject { get; }

        /// <summary>
        /// The message as text.
        /// </summary>
        public string Message => MessageObject?.ToString();

        public Exception ExceptionObject { get; }

        public string LoggerName { get; }

        public LogPropertyDictionary Properties { get; }

        /// <summary>
        /// Time of the event in UTC.
        /// </summary>
        public DateTime Timestamp { get; }
    }
}
