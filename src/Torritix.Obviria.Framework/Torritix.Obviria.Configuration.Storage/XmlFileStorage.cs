using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Keeps configuration values in an XML file:
    /// <c>&lt;Configuration&gt;&lt;Value path="General" name="X" type="Int32"&gt;1&lt;/Value&gt;&lt;/Configuration&gt;</c>.
    /// A relative file name is taken relative to the application's folder.
    /// </summary>
    public class XmlFileStorage : ConfigStorage
    {
        #region Fields

        private readonly object _Sync = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the storage over a file (created on the first write).
        /// </summary>
        public XmlFileStorage(string fileName)
        {
            FileName = Path.IsPathRooted(fileName) ? fileName : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string FileName { get; }

        #endregion

        #region ConfigStorage

        /// <inheritdoc />
        public override bool TryRead(string path, string name, out object value)
        {
            lock (_Sync)
            {
                var element = Find(Load(), path, name);
                value = element == null ? null : Parse(element);
                return value != null;
            }
        }

        /// <inheritdoc />
        public override void Write(string path, string name, object value)
        {
            lock (_Sync)
            {
                var document = Load();
                Find(document, path, name)?.Remove();
                if (value != null)
                {
                    var element = new XElement("Value", new XAttribute("path", path ?? string.Empty), new XAttribute("name", name),
                        new XAttribute("type", value.GetType().Name));
                    if (value is string[] lines)
                    {
                        element.Add(lines.Select(line => new XElement("Item", line)));
                    }
                    else if (value is byte[] bytes)
                    {
                        element.Value = Convert.ToBase64String(bytes);
                    }
                    else
                    {
                        element.Value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    document.Root.Add(element);
                }

                var folder = Path.GetDirectoryName(FileName);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                document.Save(FileName);
            }
        }

        /// <inheritdoc />
        public override void Delete(string path, string name)
        {
            Write(path, name, null);
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetNames(string path)
        {
            lock (_Sync)
            {
                return Load().Root.Elements("Value")
                    .Where(e => string.Equals((string)e.Attribute("path") ?? string.Empty, path ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                    .Select(e => (string)e.Attribute("name")).ToList();
            }
        }

        #endregion

        #region Helpers

        private XDocument Load()
        {
            return File.Exists(FileName) ? XDocument.Load(FileName) : new XDocument(new XElement("Configuration"));
        }

        private static XElement Find(XDocument document, string path, string name)
        {
            return document.Root.Elements("Value").FirstOrDefault(e =>
                string.Equals((string)e.Attribute("path") ?? string.Empty, path ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)e.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        private static object Parse(XElement element)
        {
            switch ((string)element.Attribute("type"))
            {
                case nameof(Int32):
                    return int.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
                case nameof(Int64):
                    return long.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
                case "String[]":
                    return element.Elements("Item").Select(e => e.Value).ToArray();
                case "Byte[]":
                    return Convert.FromBase64String(element.Value);
                default:
                    return element.Value;
            }
        }

        #endregion
    }
}
