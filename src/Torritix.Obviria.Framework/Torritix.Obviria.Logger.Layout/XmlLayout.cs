using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Torritix.Obviria.Logger.Layout
{
    /// <summary>
    /// One XML element an event, made by the caller's function. With a Root, a file is one XML document:
    /// the declaration (in the file's encoding) and the root's start tag open it, every entry goes before the
    /// root's end tag, which stays last.
    /// </summary>
    public class XmlLayout : LogLayout
    {
        private readonly Func<LoggingEvent, XElement> _Element;

        public XmlLayout(Func<LoggingEvent, XElement> element)
        {
            _Element = element ?? throw new ArgumentNullException(nameof(element));
        }

        /// <summary>
        /// Root element of the file (its name and attributes; its content is ignored).
        /// </summary>
        public XElement Root { get; set; }

        public override string Format(LoggingEvent loggingEvent)
        {
            var element = _Element(loggingEvent);
            return element?.ToString(SaveOptions.DisableFormatting) ?? string.Empty;
        }

        public override string GetHeader(Encoding encoding)
        {
            if (Root == null)
            {
                return null;
            }

            var start = new StringBuilder("<").Append(Root.Name.LocalName);
            foreach (var attribute in Root.Attributes())
            {
                start.Append(' ').Append(attribute.ToString());
            }

            start.Append('>');

            return "<?xml version=\"1.0\" encoding=\"" + (encoding ?? Encoding.UTF8).WebName + "\"?>" +
                   Environment.NewLine + start + Environment.NewLine;
        }

        public override string Footer => Root == null ? null : "</" + Root.Name.LocalName + ">" + Environment.NewLine;
    }
}
