namespace Torritix.Obviria.Logger.Layout
{
    /// <summary>
    /// "LEVEL - message".
    /// </summary>
    public class SimpleLayout : LogLayout
    {
        public override string Format(LoggingEvent loggingEvent)
        {
            return loggingEvent.Level.Name + " - " + loggingEvent.Message;
        }
    }
}
