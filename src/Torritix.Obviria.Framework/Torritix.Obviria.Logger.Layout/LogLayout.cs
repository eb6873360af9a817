using System.Text;

namespace Torritix.Obviria.Logger.Layout
{
    /// <summary>
    /// Turns an event into text. A layout that does not write the exception itself (IgnoresException)
    /// gets it appended by the appender.
    /// </summary>
    public abstract class LogLayout
    {
        /// <summary>
        /// True when the layout leaves the exception out of its text.
        /// </summary>
        public bool IgnoresException { get; set; } = true;

        public abstract string Format(LoggingEvent loggingEvent);

        /// <summary>
        /// Text that starts a new file, or null.
        /// </summary>
        public virtual string GetHeader(Encoding encoding)
        {
            return null;
        }

        /// <summary>
        /// Text that must stay at the end of the file, after the last entry, or null.
        /// </summary>
        public virtual string Footer => null;
    }
}
