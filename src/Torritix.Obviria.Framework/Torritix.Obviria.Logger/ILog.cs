using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A named logger: writes messages at the standard levels to the appenders of its repository.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Name of the logger (the full name of the type it was created for).
        /// </summary>
        string Name { get; }

        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
    }

    /// <summary>
    /// A logger that accepts a prepared logging event (custom levels and properties, e.g. activity log entries).
    /// </summary>
    public interface ILogCustom
    {
        /// <summary>
        /// Sends the event to the appenders of the logger's repository.
        /// </summary>
        void Custom(LoggingEvent loggingEvent);
    }
}
