/*
 * Serves a filtered copy of an XML activity log file as a read-only, forward-only byte stream
 * encoded as UTF-16. Each Read call drives a state machine through the XML declaration, the
 * LogEntries start tag, one log entry at a time and the closing tag. Text produced by each stage
 * is queued in a StringBuilder and copied into the caller's buffer, and any remainder is kept for
 * the next call. Entries are rebuilt node by node from an XmlReader and passed to a
 * caller-supplied predicate, and only accepted entries are emitted. The reader and both file
 * handles live for the life of the stream and are released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Torritix.Obviria.FrameworkCore.Xml;

using Logger = Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update
{
    public class ActivityLogStream : Stream
    {
        /// <summary>
        /// Checks the arguments and that the file exists before opening anything, so a rejected
        /// call leaves no file handles open.
        /// </summary>
        public ActivityLogStream(
            string activityLogPathName,
            Predicate<XElement> logEntryFilter, 
            Language language,
            LogFormat logFormat = LogFormat.Plain,
            PackageType packageType = PackageType.Any)
        {
            // Validate the inputs

            ValidateActivityLogStreamInputs(activityLogPathName, logEntryFilter, language, logFormat, packageType);

            // Make sure the activity log file exists

            if (!File.Exists(activityLogPathName))
            {
                _Logger.Error("Activity log file not found: " + activityLogPathName);
                throw new FileNotFoundException("Activity log file not found", activityLogPathName);
            }

            // Set the file members

            _ActivityLogPathName = activityLogPathName;
            _LogEntryFilter = logEntryFilter;
            _Language = language;
            _LogFormat = logFormat;
            _PackageType = packageType;

            // Initialize the encoding members

            InitializeEncodingInfo(FileFormat.UTF16);

            // Reading starts at the declaration stage; the first Read call moves the XmlReader
            // onto the declaration before anything is queued.
            _ProcessingState = ProcessingState.XmlDeclarationLine;
            _XmlStringBuilder = new StringBuilder();
            // The file is opened twice, each time with FileShare.ReadWrite so the log can stay
            // open for writing elsewhere while it is read; both handles are passed to the reader
            // below.
            _XmlStream = File.Open(activityLogPathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _PlainStream = File.Open(activityLogPathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);


            // The schema path is built from the folder of the executing assembly, so
            // LogEntries.xsd is looked up in an Assets folder beside that assembly.
            string assetsDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Assets");
            string xsdPathFile = Path.Combine(assetsDir, "LogEntries.xsd");

            _XmlReader = new TolerantXmlTextReader(_XmlStream, _PlainStream, xsdPathFile);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The reader is disposed before the two streams it was built on.
                _XmlReader?.Dispose();
                _PlainStream?.Dispose();
                _XmlStream?.Dispose();
            }

            base.Dispose(disposing);
        }


        //---

        #region Private Constants

        private static readonly Logger.ILog _Logger = Logger.LogManager.GetLogger(typeof(Torritix.Obviria.Update.Update));

        private enum FileFormat { UTF8, UTF16 };

        /// <summary>
        /// Matches the substring overload of Encoding.GetBytes, so either encoding helper can be
        /// plugged in by InitializeEncodingInfo.
        /// </summary>
        private delegate int GetBytesHandler(string s, int charIndex, int charCount, byte[] bytes, int byteIndex);
        /// <summary>
        /// Stages of output in the order Read walks them; the LogEntryElements stage repeats until
        /// the reader reaches the LogEntries end tag.
        /// </summary>
        private enum ProcessingState {
            XmlDeclarationLine,
            LogEntriesElementStartNode,
            LogEntryElements,
            LogEntriesElementStopNode,
            EndOfFile
        };

        #endregion

        #region Private Data Members

        private readonly string _ActivityLogPathName;

        /// <summary>
        /// Decides which rebuilt entries are emitted; a null filter keeps every entry.
        /// </summary>
        private readonly Predicate<XElement> _LogEntryFilter;

        private Language _Language;

        private LogFormat _LogFormat;
        private PackageType _PackageType;

        /// <summary>
        /// These three are set together by InitializeEncodingInfo and must agree, since
        /// CopyToOutputBuffer uses _BytesPerCharacter to turn character counts into byte counts.
        /// </summary>
        private FileFormat _FileFormat;
        private GetBytesHandler _GetBytesHandler;
        private int _BytesPerCharacter;

        private ProcessingState _ProcessingState;
        /// <summary>
        /// Holds generated XML text not yet handed to a caller; it carries over between Read calls
        /// when a buffer fills up.
        /// </summary>
        private readonly StringBuilder _XmlStringBuilder;
        private readonly FileStream _XmlStream;
        private readonly FileStream _PlainStream;
        private readonly XmlReader _XmlReader;

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws an exception if any of the inputs are invalid.
        /// </summary>
        /// <param name="activityLogPathName"></param>
        /// <param name="logEntryFilter"></param>
        /// <param name="language"></param>
        /// <param name="logFormat"></param>
        /// <param name="packageType"></param>
        private void ValidateActivityLogStreamInputs(
            string activityLogPathName, 
            Predicate<XElement> logEntryFilter, 
            Language language, 
            LogFormat logFormat, 
            PackageType packageType)
        {
            // The filter is not checked here; a null filter is allowed and means no filtering.
            if (String.IsNullOrWhiteSpace(activityLogPathName))
            {
                throw new ArgumentException("activityLogPathName");
            }
            
            // Only English, plain format and any package type pass; every other value is rejected
            // before the file is opened.
            if (language != Language.English)
            {
                throw new NotSupportedException("Language name (" + language.Name + ") is not supported");
            }
            if (logFormat != LogFormat.Plain)
            {
                throw new NotSupportedException(String.Format("Log format ({0}) is not supported", logFormat));
            }
            if (packageType != PackageType.Any)
            {
                throw new NotSupportedException(String.Format("Package type ({0}) is not supported", packageType));
            }
        }

        //---

        public override bool CanRead 
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite 
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The output is generated and filtered while it is read, so its length and position are
        /// not known in advance.
        /// </summary>
        public override long Length 
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override long Position 
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        //---

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return ReadActivityLogStream(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        
        #endregion

        #region Private Methods
        
        /// <summary>
        /// The constructor passes UTF16, and CheckFileFormat then requires the file's declared
        /// encoding to match whichever format is set here.
        /// </summary>
        private void InitializeEncodingInfo(FileFormat fileFormat)
        {
            _FileFormat = fileFormat;

            if (fileFormat == FileFormat.UTF16)
            {
                _GetBytesHandler = GetBytesHandlerUTF16;
                _BytesPerCharacter = 2;
            }
            else
            {
                _GetBytesHandler = GetBytesHandlerUTF8;
                _BytesPerCharacter = 1;
            }
        }

        private int GetBytesHandlerUTF8(string s, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return Encoding.UTF8.GetBytes(s, charIndex, charCount, bytes, byteIndex);
        }

        /// <summary>
        /// Encoding.Unicode writes little-endian UTF-16 with no byte order mark, two bytes per
        /// char.
        /// </summary>
        private int GetBytesHandlerUTF16(string s, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return Encoding.Unicode.GetBytes(s, charIndex, charCount, bytes, byteIndex);
        }

        //---

        private int ReadActivityLogStream(byte[] buffer, int offset, int count)
        {
            _Logger.Debug(String.Format("Activity log stream read request: offset = {0}, count = {1}", offset, count));

            ValidateReadActivityLogStreamInputs(buffer, offset, count);

            try
            {
                // Runs once: the declaration stage is left before any other output is produced.
                if (_ProcessingState == ProcessingState.XmlDeclarationLine)
                {
                    FileInfo fileInfo = new FileInfo(_ActivityLogPathName);

                    // An empty file reads as end of stream; the state is not advanced, so every
                    // later call takes this branch again and also returns 0.
                    if (fileInfo.Length == 0)
                    {
                        _Logger.Info("Activity log file ('" + _ActivityLogPathName + "') is empty");
                        _Logger.Debug("Activity log stream read request: Returning count = 0");
                        return 0;
                    }

                    if (!ReadToNextNonWhitespaceNode())
                    {
                        throw new FileFormatException("Activity log file ('" + _ActivityLogPathName + "') contains invalid XML");
                    }

                    _XmlStringBuilder.Append(GetXmlDeclarationLine());
                    _ProcessingState = ProcessingState.LogEntriesElementStartNode;
                }

                int bufferCount = 0;
                int bufferIndex = offset;

                // Alternates between draining queued text into the buffer and producing the next
                // piece of XML until the buffer is full or the output ends. For example, with a
                // 4096-byte request and a 40-char declaration queued, 80 bytes are copied, then
                // the LogEntries start tag is queued and copied, then entries follow until one no
                // longer fits.
                while (true)
                {
                    // Returns as soon as the buffer is full, or once the text queued after the end
                    // tag is copied, which gives a short read whose count is the bytes written.
                    if (_XmlStringBuilder.Length > 0)
                    {
                        if (CopyToOutputBuffer(buffer, count, ref bufferCount, ref bufferIndex) ||
                            _ProcessingState == ProcessingState.EndOfFile)
                        {
                            _Logger.Debug(String.Format("Activity log stream read request: Returning count = {0}", bufferCount));
                            return bufferCount;
                        }
                    }

                    switch (_ProcessingState)
                    {
                        // Reached on the call after the end tag was delivered, with nothing left
                        // queued.
                        case ProcessingState.EndOfFile:
                            _Logger.Debug("Activity log stream read request: Returning count = 0");
                            return 0;

                        case ProcessingState.LogEntriesElementStartNode:
                            _XmlStringBuilder.Append(GetLogEntriesElementStartNode());
                            _ProcessingState = ProcessingState.LogEntryElements;
                            break;

                        // The state is not changed here; GetLogEntryElement switches to the
                        // stop-node stage itself and appends nothing when it meets the LogEntries
                        // end tag.
                        case ProcessingState.LogEntryElements:
                            _XmlStringBuilder.Append(GetLogEntryElement());
                            break;

                        // Relies on the reader still sitting on the end tag where
                        // GetLogEntryElement stopped.
                        case ProcessingState.LogEntriesElementStopNode:
                            _XmlStringBuilder.Append(GetLogEntriesElementStopNode());
                            _ProcessingState = ProcessingState.EndOfFile;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Error while reading the activity log file", ex);
                throw;
            }
        }

        private void ValidateReadActivityLogStreamInputs(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                _Logger.Error("Null argument: buffer");
                throw new ArgumentNullException("buffer");
            }

            if (offset < 0)
            {
                _Logger.Error("Argument out of range: offset");
                throw new ArgumentOutOfRangeException("offset");
            }

            if (count < 0)
            {
                _Logger.Error("Argument out of range: count");
                throw new ArgumentOutOfRangeException("count");
            }

            if (offset + count > buffer.Length)
            {
                _Logger.Error("Sum of offset and count arguments is greater than the buffer length");
                throw new ArgumentOutOfRangeException("Sum of offset and count arguments is greater than the buffer length");
            }
        }

        /// <summary>
        /// Copies as much queued text as fits and returns true when the buffer is full, or false
        /// when the queue was drained with room to spare. With UTF-16, count 10, bufferCount 0 and
        /// 8 queued chars (16 bytes): 10 is not more than 16, so 5 chars (10 bytes) are written and
        /// removed, leaving 3 queued.
        /// </summary>
        private bool CopyToOutputBuffer(byte[] buffer, int count, ref int bufferCount, ref int bufferIndex)
        {
            int numBytesLeftInBuffer = count - bufferCount;
            int numBytesLeftInStringBuilder = _XmlStringBuilder.Length * _BytesPerCharacter;

            if (numBytesLeftInBuffer > numBytesLeftInStringBuilder)
            {
                _GetBytesHandler(_XmlStringBuilder.ToString(), 0, _XmlStringBuilder.Length, buffer, bufferIndex);
                bufferCount += numBytesLeftInStringBuilder;
                bufferIndex += numBytesLeftInStringBuilder;
                _XmlStringBuilder.Clear();
                return false;
            }

            // Integer division drops a trailing odd byte, so a UTF-16 character is never split.
            // With count 9, 4 chars (8 bytes) are written and the last byte stays unused.
            int numCharactersToCopy = numBytesLeftInBuffer / _BytesPerCharacter;
            _GetBytesHandler(_XmlStringBuilder.ToString(), 0, numCharactersToCopy, buffer, bufferIndex);
            bufferCount += numCharactersToCopy * _BytesPerCharacter;

            // Equal sizes mean the whole queue fit exactly, so it is cleared instead of trimmed.
            if (numBytesLeftInBuffer == numBytesLeftInStringBuilder)
            { 
                _XmlStringBuilder.Clear();
            }
            else
            {
                _XmlStringBuilder.Remove(0, numCharactersToCopy);
            }
            
            return true;
        }

        /// <summary>
        /// Advances the reader one node and, if that node is whitespace, one more, so callers land
        /// on the next structural node; returns false at end of input.
        /// </summary>
        private bool ReadToNextNonWhitespaceNode()
        {
            if (!_XmlReader.Read())
            {
                return false;
            }

            if (_XmlReader.NodeType == XmlNodeType.Whitespace && 
                !_XmlReader.Read())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires the reader to be on the declaration, so the declaration must be the first
        /// non-whitespace node of the file.
        /// </summary>
        private string GetXmlDeclarationLine()
        {
            if (_XmlReader.NodeType != XmlNodeType.XmlDeclaration)
            {
                throw new FileFormatException("XML declaration line not found at the start of the activity log file");
            }

            string encoding = _XmlReader.GetAttribute("encoding");

            CheckFileFormat(encoding);
  
            // Rebuilt from the reader's name and the declaration's raw content. For example, Name
            // xml and Value version="1.0" encoding="UTF-16" give <?xml version="1.0"
            // encoding="UTF-16"?>.
            return "<?" + _XmlReader.Name + " " + _XmlReader.Value + "?>";
        }

        private void CheckFileFormat(string encoding)
        {
            if (String.IsNullOrEmpty(encoding))
            {
                throw new FileFormatException("'encoding' attribute is not specified in the XML declaration line of the activity log file");
            }

            // The declared encoding must match the one the output is written in (compared
            // case-insensitively), so the emitted declaration agrees with the bytes.
            if (_FileFormat == FileFormat.UTF16)
            {
                if (!String.Equals(encoding, "UTF-16", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileFormatException("'encoding' attribute value ('" + encoding + "') in the XML declaration line of the activity log file is invalid. Expecting UTF-16");
                }
            }
            else
            {
                if (!String.Equals(encoding, "UTF-8", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileFormatException("'encoding' attribute value ('" + encoding + "') in the XML declaration line of the activity log file is invalid. Expecting UTF-8");
                }
            }
        }

        private string GetLogEntriesElementStartNode()
        {
            ReadToNextNonWhitespaceNode();

            if (_XmlReader.NodeType != XmlNodeType.Element || _XmlReader.Name != "LogEntries")
            {
                throw new FileFormatException("'LogEntries' start node not found where expected in the activity log file");
            }

            StringBuilder startElementNodeString = new StringBuilder("<" + _XmlReader.Name);

            // Copies each attribute of the root element into the rebuilt start tag as
            // name="value".
            for (int attributeIndex = 0; attributeIndex < _XmlReader.AttributeCount; attributeIndex++)
            {
                _XmlReader.MoveToAttribute(attributeIndex);
                startElementNodeString.Append(" " + _XmlReader.Name + "=\"" + _XmlReader.Value + "\"");
            }

            // Moves the reader from the last attribute back to the element, so the next Read
            // continues past the start tag.
            _XmlReader.MoveToElement();

            startElementNodeString.Append(">");

            return startElementNodeString.ToString();
        }

        /// <summary>
        /// Returns the next log entry the filter accepts as XML text, reading and discarding
        /// rejected entries on the way; returns null at the LogEntries end tag.
        /// </summary>
        private string GetLogEntryElement()
        {
            StringBuilder logEntryElement = new StringBuilder();

            while (true)
            {
                if (!ReadToNextNonWhitespaceNode())
                {
                    throw new FileFormatException("Unexpected end of file encountered in the activity log while processing 'LogEntry' element");
                }

                // An end element in place of a new LogEntry is taken as the close of LogEntries;
                // the stop-node stage then checks its name.
                if (_XmlReader.NodeType == XmlNodeType.EndElement)
                {
                    _ProcessingState = ProcessingState.LogEntriesElementStopNode;
                    return null;
                }

                if (_XmlReader.NodeType != XmlNodeType.Element || _XmlReader.Name != "LogEntry")
                {
                    throw new FileFormatException("'LogEntry' start node not found where expected in the activity log file");
                }

                // Entries are rebuilt without attributes: tags are written by name only, text is
                // escaped, and node types other than elements, text and end tags are dropped.
                logEntryElement.Append("<" + _XmlReader.Name + ">");

                bool logEntryStopNodeFound = false;

                while (!logEntryStopNodeFound)
                {
                    if (!_XmlReader.Read())
                    {
                        throw new FileFormatException("'LogEntry' stop node not found where expected in the activity log file");
                    }

                    switch (_XmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (!_XmlReader.IsEmptyElement)
                            {
                                logEntryElement.Append("<" + _XmlReader.Name + ">");
                            }
                            else
                            {
                                logEntryElement.Append("<" + _XmlReader.Name + " />");
                            }
                            break;

                        // Escaping restores characters the reader unescaped, so the rebuilt text
                        // parses again below. For example, a value read as a<b is written as
                        // a&lt;b.
                        case XmlNodeType.Text:
                            string textValue = SecurityElement.Escape(_XmlReader.Value);
                            logEntryElement.Append(textValue);
                            break;

                        case XmlNodeType.EndElement:
                            logEntryElement.Append("</" + _XmlReader.Name + ">");
                            if (_XmlReader.Name == "LogEntry")
                            {
                                logEntryStopNodeFound = true;
                            }
                            break;
                    }
                }

                if (_LogEntryFilter == null)
                {
                    break;
                }
                else
                {
                    // The rebuilt text is parsed into an XElement only for the filter; the text
                    // itself is what gets returned.
                    XElement newLogEntryElement = XElement.Parse(logEntryElement.ToString());

                    if (_LogEntryFilter(newLogEntryElement))
                    { 
                        break;
                    }
                }

                // A rejected entry is cleared, and the loop moves on to the next entry within the
                // same call.
                logEntryElement.Clear();
            }

            return logEntryElement.ToString();
        }

        private string GetLogEntriesElementStopNode()
        {
            if (_XmlReader.NodeType != XmlNodeType.EndElement || _XmlReader.Name != "LogEntries")
            {
                throw new FileFormatException("'LogEntries' end node not found where expected in the activity log file");
            }
            
            return "</" + _XmlReader.Name + ">";
        }
        
        #endregion
    }
}
