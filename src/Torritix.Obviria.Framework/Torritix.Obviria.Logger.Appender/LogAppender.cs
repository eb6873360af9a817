using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Writes the events its filters accept, formatted by its layout. A failure of the appender never reaches
    /// the caller of the logger (see <see cref="LogManager.IsExceptionEnabled"/>).
    /// </summary>
    public abstract class LogAppender
    {
        private readonly object _SyncRoot = new object();

        public LogLayout Layout { get; set; }

        public List<LogFilter> FilterList { get; } = new List<LogFilter>();

        /// <summary>
        /// Filters, formats and writes the event.
        /// </summary>
        public void DoAppend(LoggingEvent loggingEvent)
        {
            try
            {
                if (FilterList.Any(filter => filter != null && !filter.Accept(loggingEvent)))
                {
                    return;
                }

                lock (_SyncRoot)
                {
                    Append(loggingEvent);
                }
            }
            catch (Exception ex)
            {
                LogManager.ReportError(GetType().Name + " failed to write an event", ex);
            }
        }

        /// <summary>
        /// Releases what the appender holds.
        /// </summary>
        public virtual void Close()
        {
        }

        protected abstract void Append(LoggingEvent loggingEvent);

        /// <summary>
        /// The event as text: the layout's text (the message when there is none) and, when the layout
        /// leaves it out, the exception.
        /// </summary>
        protected string RenderEvent(LoggingEvent loggingEvent)
        {
            var layout = Layout;
            var text = layout != null ? layout.Format(loggingEvent) : loggingEvent.Message;

            if ((layout == null || layout.IgnoresException) && loggingEvent.ExceptionObject != null)
            {
                text += Environment.NewLine + loggingEvent.ExceptionObject;
            }

            return text;
        }
    }
}
