using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Reads and writes the values of one configuration class through the provider bound to it by
    /// <see cref="ConfigManager.Configure"/>. A property marked with an attribute for which a precedence provider
    /// was configured is read from that provider first.
    /// </summary>
    public sealed class ConfigHandler
    {
        #region Fields

        private readonly Type _Type;
        private readonly ConcurrentDictionary<string, Type[]> _AttributeTypes = new ConcurrentDictionary<string, Type[]>();

        #endregion

        #region Constructors

        internal ConfigHandler(Type type)
        {
            _Type = type;
        }

        #endregion

        #region Get / Set

        /// <summary>
        /// Reads a value.
        /// </summary>
        /// <param name="defaultValue">value when nothing is stored (or the stored value cannot be read as T)</param>
        /// <param name="name">name of the value (the property name)</param>
        /// <param name="rootId">when given, the value is kept under this name at the root of the storage rather than under the class path</param>
        public ConfigValue<T> Get<T>(T defaultValue, string name, string rootId = null)
        {
            string propertyName = name;
            var registration = ConfigManager.RequireRegistration(_Type);
            ConfigManager.Resolve(_Type, out _, out string path);
            if (rootId != null)
            {
                path = string.Empty;
                name = rootId;
            }

            object stored = null;
            bool found = false;
            lock (registration)
            {
                var view = registration.WritableView;
                if (view != null && view.TryGetValue(ConfigManager.MakeKey(path, name), out stored))
                {
                    if (stored == null)
                    {
                        // Reset in the view: the default until the view is persisted.
                        return new ConfigValue<T>(defaultValue);
                    }

                    found = true;
                }
            }

            if (!found)
            {
                foreach (var attributeType in GetAttributeTypes(propertyName))
                {
                    if (registration.AttributeProviders.TryGetValue(attributeType, out ConfigProvider precedence)
                        && precedence.TryGet(path, name, out stored) && stored != null)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (!found)
            {
                found = registration.Provider.TryGet(path, name, out stored) && stored != null;
            }

            if (found)
            {
                try
                {
                    return new ConfigValue<T>((T)ConfigConvert.FromStorage(stored, typeof(T)));
                }
                catch (Exception exception) when (exception is FormatException || exception is InvalidCastException
                                                   || exception is OverflowException || exception is ArgumentException
                                                   || exception is Newtonsoft.Json.JsonException)
                {
                    System.Diagnostics.Trace.TraceWarning($"Configuration value {_Type.Name}.{name} '{stored}' is not a {typeof(T).Name}: {exception.Message}");
                }
            }

            return new ConfigValue<T>(defaultValue);
        }

        /// <summary>
        /// Writes a value; a null value (or a value whose Value is null) deletes it. Unless forced, a value equal to the
        /// stored one is not written again.
        /// </summary>
        public void Set<T>(ConfigValue<T> value, string name, string rootId = null)
        {
            var registration = ConfigManager.RequireRegistration(_Type);
            ConfigManager.Resolve(_Type, out _, out string path);
            if (rootId != null)
            {
                path = string.Empty;
                name = rootId;
            }

            object stored = value == null ? null : ConfigConvert.ToStorage(value.Value);
            lock (registration)
            {
                if (registration.WritableView != null)
                {
                    registration.WritableView[ConfigManager.MakeKey(path, name)] = stored;
                    return;
                }
            }

            if (value == null || !value.Force)
            {
                if (registration.Provider.TryGet(path, name, out object current) && StoredEquals(current, stored))
                {
                    return;
                }
            }

            registration.Provider.Set(path, name, stored);
        }

        /// <summary>
        /// Deletes a stored value (in the writable view when one is open), so that its default is read again.
        /// </summary>
        public void Reset(string name, string rootId = null)
        {
            var registration = ConfigManager.RequireRegistration(_Type);
            ConfigManager.Resolve(_Type, out _, out string path);
            if (rootId != null)
            {
                path = string.Empty;
                name = rootId;
            }

            lock (registration)
            {
                if (registration.WritableView != null)
                {
                    registration.WritableView[ConfigManager.MakeKey(path, name)] = null;
                    return;
                }
            }

            registration.Provider.Set(path, name, null);
        }

        #endregion

        #region Helpers

        private static bool StoredEquals(object left, object right)
        {
            if (left is string[] leftLines && right is string[] rightLines)
            {
                return leftLines.SequenceEqual(rightLines);
            }

            if (left is byte[] leftBytes && right is byte[] rightBytes)
            {
                return leftBytes.SequenceEqual(rightBytes);
            }

            return Equals(left, right);
        }

        private Type[] GetAttributeTypes(string name)
        {
            return _AttributeTypes.GetOrAdd(name, n =>
            {
                var property = _Type.GetProperty(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
                return property == null ? new Type[0] : property.GetCustomAttributes(true).Select(a => a.GetType()).ToArray();
            });
        }

        #endregion
    }
}
