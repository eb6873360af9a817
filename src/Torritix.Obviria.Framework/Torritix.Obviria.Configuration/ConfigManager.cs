using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Binds configuration classes (static classes whose properties read and write <see cref="ConfigValue{T}"/>s
    /// through a <see cref="ConfigHandler"/>) to their providers. A nested class uses the provider of the nearest
    /// configured class that encloses it, its values kept under the path of the nested class names.
    /// </summary>
    public static class ConfigManager
    {
        #region Nested

        /// <summary>
        /// The providers of a configured class.
        /// </summary>
        internal sealed class Registration
        {
            internal ConfigProvider Provider;
            internal Dictionary<Type, ConfigProvider> AttributeProviders;
            internal Dictionary<string, object> WritableView;
            internal readonly HashSet<string> CacheContexts = new HashSet<string>();
        }

        #endregion

        #region Fields

        private static readonly ConcurrentDictionary<Type, Registration> _Registrations = new ConcurrentDictionary<Type, Registration>();
        private static readonly ConcurrentDictionary<Type, ConfigHandler> _Handlers = new ConcurrentDictionary<Type, ConfigHandler>();

        #endregion

        #region Configure

        /// <summary>
        /// Binds a configuration class (and the classes nested in it) to a provider.
        /// </summary>
        /// <param name="type">the configuration class</param>
        /// <param name="provider">the provider of its values</param>
        /// <param name="refresh">drops what the provider has cached</param>
        /// <param name="providers">providers that take precedence for the properties marked with the attribute type of the key
        /// (e.g. <c>ADMXSupportedAttribute</c> for the values an administrative template sets)</param>
        public static void Configure(Type type, ConfigProvider provider, bool refresh = false, Dictionary<Type, ConfigProvider> providers = null)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (refresh)
            {
                provider.Refresh();
                foreach (var attributeProvider in providers?.Values ?? Enumerable.Empty<ConfigProvider>())
                {
                    attributeProvider.Refresh();
                }
            }

            _Registrations[type] = new Registration
            {
                Provider = provider,
                AttributeProviders = providers == null ? new Dictionary<Type, ConfigProvider>() : new Dictionary<Type, ConfigProvider>(providers)
            };
        }

        /// <summary>
        /// The handler through which the properties of a configuration class read and write their values.
        /// </summary>
        public static ConfigHandler GetHandler(Type type)
        {
            return _Handlers.GetOrAdd(type, t => new ConfigHandler(t));
        }

        #endregion

        #region Writable view and caches

        /// <summary>
        /// Starts keeping the values written to the class in memory until <see cref="PersistWritableView"/>.
        /// </summary>
        public static void CreateWritableView(Type type)
        {
            var registration = RequireRegistration(type);
            lock (registration)
            {
                if (registration.WritableView == null)
                {
                    registration.WritableView = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Whether values were written to the writable view and not yet persisted.
        /// </summary>
        public static bool HasWritableViewChanges(Type type)
        {
            var registration = Resolve(type, out _, out _);
            if (registration == null)
            {
                return false;
            }

            lock (registration)
            {
                return registration.WritableView != null && registration.WritableView.Count > 0;
            }
        }

        /// <summary>
        /// Writes the values kept in the writable view to the provider and empties the view (it stays open).
        /// </summary>
        public static void PersistWritableView(Type type)
        {
            var registration = RequireRegistration(type);
            KeyValuePair<string, object>[] items;
            lock (registration)
            {
                if (registration.WritableView == null)
                {
                    return;
                }

                items = registration.WritableView.ToArray();
                registration.WritableView.Clear();
            }

            foreach (var item in items)
            {
                SplitKey(item.Key, out string path, out string name);
                registration.Provider.Set(path, name, item.Value);
            }
        }

        /// <summary>
        /// Drops the writable view and what it holds.
        /// </summary>
        public static void DeleteWritableView(Type type)
        {
            var registration = Resolve(type, out _, out _);
            if (registration == null)
            {
                return;
            }

            lock (registration)
            {
                registration.WritableView = null;
            }
        }

        /// <summary>
        /// Opens a cache context (e.g. for one operation); with refresh the provider reads the storage again.
        /// </summary>
        public static void CreateCache(Type type, bool refresh, string contextId)
        {
            var registration = Resolve(type, out _, out _);
            if (registration == null)
            {
                return;
            }

            if (refresh)
            {
                registration.Provider.Refresh();
                foreach (var provider in registration.AttributeProviders.Values)
                {
                    provider.Refresh();
                }
            }

            lock (registration)
            {
                registration.CacheContexts.Add(contextId ?? string.Empty);
            }
        }

        /// <summary>
        /// Closes a cache context opened by <see cref="CreateCache"/>.
        /// </summary>
        public static void DeleteCache(Type type, string contextId)
        {
            var registration = Resolve(type, out _, out _);
            if (registration == null)
            {
                return;
            }

            lock (registration)
            {
                registration.CacheContexts.Remove(contextId ?? string.Empty);
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Finds the registration of the class or of the nearest class enclosing it.
        /// </summary>
        /// <param name="type">configuration class</param>
        /// <param name="root">the configured class</param>
        /// <param name="path">the nested class names between the configured class and type, joined by '\'</param>
        internal static Registration Resolve(Type type, out Type root, out string path)
        {
            var names = new List<string>();
            for (var current = type; current != null; current = current.DeclaringType)
            {
                if (_Registrations.TryGetValue(current, out Registration registration))
                {
                    names.Reverse();
                    root = current;
                    path = string.Join("\\", names);
                    return registration;
                }

                names.Add(current.Name);
            }

            root = null;
            path = null;
            return null;
        }

        internal static Registration RequireRegistration(Type type)
        {
            var registration = Resolve(type, out _, out _);
            if (registration == null)
            {
                // An unconfigured class keeps its values in memory.
                var outermost = type;
                while (outermost.DeclaringType != null)
                {
                    outermost = outermost.DeclaringType;
                }

                Configure(outermost, new CacheProvider(new MemoryStorage()));
                registration = Resolve(type, out _, out _);
            }

            return registration;
        }

        internal static string MakeKey(string path, string name)
        {
            return string.IsNullOrEmpty(path) ? name : path + "\\" + name;
        }

        internal static void SplitKey(string key, out string path, out string name)
        {
            int index = key.LastIndexOf('\\');
            path = index < 0 ? string.Empty : key.Substring(0, index);
            name = index < 0 ? key : key.Substring(index + 1);
        }

        #endregion
    }
}
