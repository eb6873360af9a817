namespace Torritix.Obviria.Logger.Filter
{
    /// <summary>
    /// Accepts events whose level lies between LogLevelMin and LogLevelMax (both included; an unset bound is open).
    /// </summary>
    public class LevelRangeFilter : LogFilter
    {
        public LogLevel LogLevelMin { get; set; }

        public LogLevel LogLevelMax { get; set; }

        public override bool Accept(LoggingEvent loggingEvent)
        {
            var value = loggingEvent.Level.Value;
            return (LogLevelMin == null || value >= LogLevelMin.Value) &&
                   (LogLevelMax == null || value <= LogLevelMax.Value);
        }
    }
}
