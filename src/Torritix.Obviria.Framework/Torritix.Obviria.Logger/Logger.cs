using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// The logger handed out by <see cref="LogManager"/>.
    /// </summary>
    internal sealed class Logger : ILog, ILogCustom
    {
        private readonly LogRepository _Repository;

        public Logger(LogRepository repository, string name)
        {
            _Repository = repository;
            Name = name;
        }

        public string Name { get; }

        public void Debug(object message) => Log(LogLevel.Debug, message, null);

        public void Debug(object message, Exception exception) => Log(LogLevel.Debug, message, exception);

        public void Info(object message) => Log(LogLevel.Info, message, null);

        public void Info(object message, Exception exception) => Log(LogLevel.Info, message, exception);

        public void Warn(object message) => Log(LogLevel.Warn, message, null);

        public void Warn(object message, Exception exception) => Log(LogLevel.Warn, message, exception);

        public void Error(object message) => Log(LogLevel.Error, message, null);

        public void Error(object message, Exception exception) => Log(LogLevel.Error, message, exception);

        public void Fatal(object message) => Log(LogLevel.Fatal, message, null);

        public void Fatal(object message, Exception exception) => Log(LogLevel.Fatal, message, exception);

        public void Custom(LoggingEvent loggingEvent)
        {
            if (loggingEvent != null)
            {
                _Repository.Append(Name, loggingEvent);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        private void Log(LogLevel level, object message, Exception exception)
        {
            _Repository.Append(Name, new LoggingEvent(level, message, exception, Name, null));
        }
    }
}
