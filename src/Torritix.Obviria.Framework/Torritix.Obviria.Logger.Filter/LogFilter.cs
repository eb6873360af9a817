namespace Torritix.Obviria.Logger.Filter
{
    /// <summary>
    /// Decides whether an appender takes an event; an appender takes it only when all its filters accept it.
    /// </summary>
    public abstract class LogFilter
    {
        public abstract bool Accept(LoggingEvent loggingEvent);
    }
}
