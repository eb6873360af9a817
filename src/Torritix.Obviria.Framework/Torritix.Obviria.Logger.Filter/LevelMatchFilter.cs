namespace Torritix.Obviria.Logger.Filter
{
    /// <summary>
    /// Accepts only events of one level.
    /// </summary>
    public class LevelMatchFilter : LogFilter
    {
        public LogLevel LogLevelToMatch { get; set; }

        public override bool Accept(LoggingEvent loggingEvent)
        {
            return LogLevelToMatch == null || loggingEvent.Level == LogLevelToMatch;
        }
    }
}
