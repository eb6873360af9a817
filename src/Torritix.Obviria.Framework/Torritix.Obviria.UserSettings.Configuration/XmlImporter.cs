using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// Reads a settings file written by <see cref="Settings.Export"/>:
    /// <c>&lt;Configuration version=".."&gt;&lt;Group Name="General"&gt;&lt;Property Name="DownloadPath"&gt;&lt;Value&gt;..&lt;/Value&gt;</c>.
    /// </summary>
    public class XmlImporter
    {
        #region Constants

        internal const string RootName = "Configuration";
        internal const string GroupName = "Group";
        internal const string PropertyName = "Property";
        internal const string ValueName = "Value";
        internal const string NameAttribute = "Name";
        internal const string VersionAttribute = "version";

        #endregion

        #region Fields

        private readonly Stream _Stream;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an importer over a stream holding the settings file.
        /// </summary>
        public XmlImporter(Stream stream)
        {
            _Stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the values by key ("General\DownloadPath"): a string, or a string array for a multi-value setting.
        /// </summary>
        /// <returns>null when the stream is not a settings file</returns>
        public Dictionary<string, object> Read()
        {
            XDocument document;
            try
            {
                document = XDocument.Load(_Stream);
            }
            catch (XmlException)
            {
                return null;
            }

            if (document.Root == null || document.Root.Name.LocalName != RootName)
            {
                return null;
            }

            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var group in document.Root.Elements(GroupName))
            {
                var path = (string)group.Attribute(NameAttribute) ?? string.Empty;
                foreach (var property in group.Elements(PropertyName))
                {
                    var name = (string)property.Attribute(NameAttribute);
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    var items = property.Elements(ValueName).Select(e => e.Value).ToArray();
                    var key = path.Length == 0 ? name : path + "\\" + name;
                    values[key] = items.Length == 1 ? (object)items[0] : items;
                }
            }

            return values;
        }

        #endregion
    }
}
