using System;

namespace Torritix.Obviria.Logger.Layout
{
    /// <summary>
    /// Text made by the caller's pattern function.
    /// </summary>
    public class PatternLayout : LogLayout
    {
        private readonly Func<LoggingEvent, string> _Pattern;

        public PatternLayout(Func<LoggingEvent, string> pattern)
        {
            _Pattern = pattern ?? throw new ArgumentNullException(nameof(pattern));
        }

        public override string Format(LoggingEvent loggingEvent)
        {
            return _Pattern(loggingEvent);
        }
    }
}
