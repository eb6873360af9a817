using System.Diagnostics;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Writes to the trace listeners (the debugger's output on Windows).
    /// </summary>
    public class DebugAppender : LogAppender
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            Trace.WriteLine(RenderEvent(loggingEvent));
            Trace.Flush();
        }
    }
}
