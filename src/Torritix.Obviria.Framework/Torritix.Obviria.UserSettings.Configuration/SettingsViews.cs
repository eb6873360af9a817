using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration.Security;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// Caches, writable views, reset, export and import of the settings.
    /// </summary>
    public static partial class Settings
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Settings));

        /// <summary>Values not exported: secrets protected for this machine's user, and the flag an import sets.</summary>
        private static readonly HashSet<string> _NotExported = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            @"General\BIOSCredential",
            @"General\CustomProxySettings\ProxyAuthentication\Credential",
            @"General\SettingsModifiedTimeChanged"
        };

        #endregion

        #region Caches and views

        /// <summary>
        /// Opens a cache context (e.g. for an operation); with refresh the settings are read again from their storage.
        /// </summary>
        public static void CreateCache(bool refresh, string contextId)
        {
            ConfigManager.CreateCache(typeof(Settings), refresh, contextId);
        }

        /// <summary>
        /// Closes a cache context.
        /// </summary>
        public static void DeleteCache(string contextId)
        {
            ConfigManager.DeleteCache(typeof(Settings), contextId);
        }

        /// <summary>
        /// Keeps the settings written from now on in memory until <see cref="PersistDirtyViewItems"/>.
        /// </summary>
        public static void CreateWritableView()
        {
            ConfigManager.CreateWritableView(typeof(Settings));
        }

        /// <summary>
        /// Whether settings were changed in the writable view and not yet saved.
        /// </summary>
        public static bool HasUnsavedChanges()
        {
            return ConfigManager.HasWritableViewChanges(typeof(Settings));
        }

        /// <summary>
        /// Saves the settings changed in the writable view.
        /// </summary>
        public static void PersistDirtyViewItems()
        {
            ConfigManager.PersistWritableView(typeof(Settings));
        }

        /// <summary>
        /// Drops the writable view and its unsaved changes.
        /// </summary>
        public static void DeleteWritableView()
        {
            ConfigManager.DeleteWritableView(typeof(Settings));
        }

        /// <summary>
        /// Sets every setting back to its default (in the writable view when one is open).
        /// </summary>
        public static void ResetAll()
        {
            foreach (var item in EnumerateValues())
            {
                ConfigManager.GetHandler(item.Property.DeclaringType).Reset(item.Property.Name);
            }
        }

        /// <summary>
        /// Moves the retired single custom catalog setting (General\CustomCatalogPath) into CustomCatalogPaths.
        /// </summary>
        public static void RetireOldCatalogsPathSetting()
        {
            var handler = ConfigManager.GetHandler(typeof(General));
            var oldPath = (string)handler.Get<string>(null, "CustomCatalogPath");
            if (string.IsNullOrWhiteSpace(oldPath))
            {
                return;
            }

            var paths = (string[])General.CustomCatalogPaths ?? new string[0];
            if (!paths.Contains(oldPath, StringComparer.OrdinalIgnoreCase))
            {
                General.CustomCatalogPaths = paths.Concat(new[] { oldPath }).ToArray();
            }

            handler.Reset("CustomCatalogPath");
        }

        /// <summary>
        /// Protects a secret (a password typed by the user) for storing in the settings.
        /// </summary>
        public static string EncyptSecureString(SecureString secret)
        {
            return RemoteSafeguard.Protect(secret, true);
        }

        #endregion

        #region Export / Import

        /// <summary>
        /// Writes the settings (their current values, secrets left out) to an XML file that <see cref="Import"/> reads back.
        /// </summary>
        /// <param name="fileName">the file to write</param>
        /// <param name="version">version of the exporting application</param>
        /// <returns>false when the file could not be written</returns>
        public static bool Export(string fileName, string version)
        {
            try
            {
                var root = new XElement(XmlImporter.RootName,
                    new XAttribute(XmlImporter.VersionAttribute, version ?? string.Empty),
                    new XAttribute("exported", DateTime.Now.ToString("o", CultureInfo.InvariantCulture)));
                foreach (var group in EnumerateValues().Where(v => !_NotExported.Contains(v.Key)).GroupBy(v => v.Path))
                {
                    var groupElement = new XElement(XmlImporter.GroupName, new XAttribute(XmlImporter.NameAttribute, group.Key));
                    foreach (var item in group)
                    {
                        var value = item.Property.GetValue(null);
                        var stored = ConfigConvert.ToStorage(value?.GetType().GetProperty("Value")?.GetValue(value));
                        var propertyElement = new XElement(XmlImporter.PropertyName, new XAttribute(XmlImporter.NameAttribute, item.Property.Name));
                        if (stored is string[] lines)
                        {
                            propertyElement.Add(lines.Select(line => new XElement(XmlImporter.ValueName, line)));
                        }
                        else if (stored != null)
                        {
                            propertyElement.Add(new XElement(XmlImporter.ValueName, Convert.ToString(stored, CultureInfo.InvariantCulture)));
                        }

                        groupElement.Add(propertyElement);
                    }

                    root.Add(groupElement);
                }

                new XDocument(root).Save(fileName);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is NotSupportedException)
            {
                _Logger.Error($"Failed to export the settings to {fileName}", exception);
                return false;
            }
        }

        /// <summary>
        /// Sets the settings read by an importer (in the writable view when one is open). Values the file does not
        /// hold are left as they are; values that cannot be read are skipped. Sets
        /// General.SettingsModifiedTimeChanged when the imported SettingsModifiedTime differs from the current one.
        /// </summary>
        /// <returns>false when the file is not a settings export</returns>
        public static bool Import(XmlImporter importer)
        {
            if (importer == null)
            {
                throw new ArgumentNullException(nameof(importer));
            }

            var values = importer.Read();
            if (values == null)
            {
                return false;
            }

            string previousModified = General.SettingsModifiedTime;
            foreach (var item in EnumerateValues().Where(v => !_NotExported.Contains(v.Key)))
            {
                if (!values.TryGetValue(item.Key, out object stored))
                {
                    continue;
                }

                var valueType = item.Property.PropertyType.GetGenericArguments()[0];
                try
                {
                    var value = ConfigConvert.FromStorage(stored, valueType);
                    item.Property.SetValue(null, Activator.CreateInstance(item.Property.PropertyType, value, false));
                }
                catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException
                                                   || exception is ArgumentException || exception is Newtonsoft.Json.JsonException)
                {
                    _Logger.Warn($"Imported setting {item.Key} '{stored}' is not a {valueType.Name}: {exception.Message}");
                }
            }

            if (!string.Equals((string)General.SettingsModifiedTime, previousModified, StringComparison.Ordinal))
            {
                General.SettingsModifiedTimeChanged = true;
            }

            return true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A setting: the path of its class below Settings, its property and the key "path\name".
        /// </summary>
        internal sealed class SettingItem
        {
            internal string Path;
            internal PropertyInfo Property;

            internal string Key
            {
                get { return string.IsNullOrEmpty(Path) ? Property.Name : Path + "\\" + Property.Name; }
            }
        }

        /// <summary>
        /// Every ConfigValue property of Settings and its nested classes.
        /// </summary>
        internal static IEnumerable<SettingItem> EnumerateValues()
        {
            return EnumerateValues(typeof(Settings), string.Empty);
        }

        private static IEnumerable<SettingItem> EnumerateValues(Type type, string path)
        {
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(ConfigValue<>)
                    && property.CanRead && property.CanWrite)
                {
                    yield return new SettingItem { Path = path, Property = property };
                }
            }

            foreach (var nested in type.GetNestedTypes(BindingFlags.Public))
            {
                foreach (var item in EnumerateValues(nested, string.IsNullOrEmpty(path) ? nested.Name : path + "\\" + nested.Name))
                {
                    yield return item;
                }
            }
        }

        #endregion
    }
}
