using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Torritix.Obviria.FrameworkCore.Xml
{
    /// <summary>
    /// An XmlReader that tolerates what appended logs and vendor files hold: characters XML forbids, a DTD, schema
    /// violations (tolerated, not thrown) and a document cut short (e.g. an
    /// activity log whose root element is not closed yet): at a read error it closes the elements still open and ends.
    /// </summary>
    public class TolerantXmlTextReader : XmlReader
    {
        #region Fields

        private readonly XmlReader _Inner;
        private readonly Stream _OwnedStream;
        private readonly Stack<KeyValuePair<string, string>> _Open = new Stack<KeyValuePair<string, string>>();
        private bool _Closing;
        private bool _Ended;
        private KeyValuePair<string, string> _Current;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the reader over the XML stream of a file.
        /// </summary>
        /// <param name="xmlStream">the stream read as XML</param>
        /// <param name="plainStream">the same file opened as a plain stream (the caller reads it itself)</param>
        /// <param name="schemaPathFile">an XSD the document is checked against when the file exists; null for none</param>
        public TolerantXmlTextReader(Stream xmlStream, Stream plainStream, string schemaPathFile)
        {
            _Inner = XmlReader.Create(xmlStream, CreateSettings(schemaPathFile));
        }

        private TolerantXmlTextReader(string path)
        {
            _OwnedStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _Inner = XmlReader.Create(_OwnedStream, CreateSettings(null), path);
        }

        /// <summary>
        /// Creates the reader over a file.
        /// </summary>
        public static new TolerantXmlTextReader Create(string path)
        {
            return new TolerantXmlTextReader(path);
        }

        #endregion

        #region XmlReader

        /// <inheritdoc />
        public override bool Read()
        {
            if (_Ended)
            {
                return false;
            }

            if (!_Closing)
            {
                try
                {
                    if (_Inner.Read())
                    {
                        if (_Inner.NodeType == XmlNodeType.Element && !_Inner.IsEmptyElement)
                        {
                            _Open.Push(new KeyValuePair<string, string>(_Inner.Name, _Inner.LocalName));
                        }
                        else if (_Inner.NodeType == XmlNodeType.EndElement && _Open.Count > 0)
                        {
                            _Open.Pop();
                        }

                        return true;
                    }
                }
                catch (XmlException)
                {
                    // The document ends here (e.g. a log still being appended to): close what is open.
                }

                _Closing = true;
            }

            if (_Open.Count == 0)
            {
                _Ended = true;
                return false;
            }

            _Current = _Open.Pop();
            return true;
        }

        /// <inheritdoc />
        public override XmlNodeType NodeType
        {
            get { return _Ended ? XmlNodeType.None : _Closing ? XmlNodeType.EndElement : _Inner.NodeType; }
        }

        /// <inheritdoc />
        public override string Name
        {
            get { return _Ended ? string.Empty : _Closing ? _Current.Key : _Inner.Name; }
        }

        /// <inheritdoc />
        public override string LocalName
        {
            get { return _Ended ? string.Empty : _Closing ? _Current.Value : _Inner.LocalName; }
        }

        /// <inheritdoc />
        public override string NamespaceURI
        {
            get { return _Closing || _Ended ? string.Empty : _Inner.NamespaceURI; }
        }

        /// <inheritdoc />
        public override string Prefix
        {
            get { return _Closing || _Ended ? string.Empty : _Inner.Prefix; }
        }

        /// <inheritdoc />
        public override string Value
        {
            get { return _Closing || _Ended ? string.Empty : _Inner.Value; }
        }

        /// <inheritdoc />
        public override int Depth
        {
            get { return _Ended ? 0 : _Closing ? _Open.Count : _Inner.Depth; }
        }

        /// <inheritdoc />
        public override string BaseURI
        {
            get { return _Inner.BaseURI; }
        }

        /// <inheritdoc />
        public override bool IsEmptyElement
        {
            get { return !_Closing && !_Ended && _Inner.IsEmptyElement; }
        }

        /// <inheritdoc />
        public override int AttributeCount
        {
            get { return _Closing || _Ended ? 0 : _Inner.AttributeCount; }
        }

        /// <inheritdoc />
        public override bool EOF
        {
            get { return _Ended; }
        }

        /// <inheritdoc />
        public override ReadState ReadState
        {
            get { return _Ended ? ReadState.EndOfFile : _Closing ? ReadState.Interactive : _Inner.ReadState; }
        }

        /// <inheritdoc />
        public override XmlNameTable NameTable
        {
            get { return _Inner.NameTable; }
        }

        /// <inheritdoc />
        public override string GetAttribute(int i)
        {
            return _Inner.GetAttribute(i);
        }

        /// <inheritdoc />
        public override string GetAttribute(string name)
        {
            return _Closing || _Ended ? null : _Inner.GetAttribute(name);
        }

        /// <inheritdoc />
        public override string GetAttribute(string name, string namespaceURI)
        {
            return _Closing || _Ended ? null : _Inner.GetAttribute(name, namespaceURI);
        }

        /// <inheritdoc />
        public override string LookupNamespace(string prefix)
        {
            return _Inner.LookupNamespace(prefix);
        }

        /// <inheritdoc />
        public override bool MoveToAttribute(string name)
        {
            return !_Closing && !_Ended && _Inner.MoveToAttribute(name);
        }

        /// <inheritdoc />
        public override bool MoveToAttribute(string name, string ns)
        {
            return !_Closing && !_Ended && _Inner.MoveToAttribute(name, ns);
        }

        /// <inheritdoc />
        public override void MoveToAttribute(int i)
        {
            _Inner.MoveToAttribute(i);
        }

        /// <inheritdoc />
        public override bool MoveToElement()
        {
            return !_Closing && !_Ended && _Inner.MoveToElement();
        }

        /// <inheritdoc />
        public override bool MoveToFirstAttribute()
        {
            return !_Closing && !_Ended && _Inner.MoveToFirstAttribute();
        }

        /// <inheritdoc />
        public override bool MoveToNextAttribute()
        {
            return !_Closing && !_Ended && _Inner.MoveToNextAttribute();
        }

        /// <inheritdoc />
        public override bool ReadAttributeValue()
        {
            return !_Closing && !_Ended && _Inner.ReadAttributeValue();
        }

        /// <inheritdoc />
        public override void ResolveEntity()
        {
            _Inner.ResolveEntity();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Inner.Dispose();
                _OwnedStream?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Helpers

        private XmlReaderSettings CreateSettings(string schemaPathFile)
        {
            var settings = new XmlReaderSettings
            {
                CheckCharacters = false,
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                CloseInput = false
            };

            if (!string.IsNullOrEmpty(schemaPathFile) && File.Exists(schemaPathFile))
            {
                settings.Schemas.Add(null, schemaPathFile);
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationEventHandler += (sender, e) => { /* tolerated: the entries are read as they are */ };
            }

            return settings;
        }

        #endregion
    }
}
