using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Configuration.Provider
{
    /// <summary>
    /// Reads each value once from its storage and keeps it; a written value is kept and written to the storage.
    /// <see cref="ConfigProvider.Refresh"/> (or a new cache context, see ConfigManager.CreateCache) reads the storage again.
    /// </summary>
    public class CacheProvider : ConfigProvider
    {
        #region Fields

        private readonly Dictionary<string, object> _Cache = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a cache over a storage.
        /// </summary>
        public CacheProvider(ConfigStorage storage)
        {
            Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The storage behind the cache.
        /// </summary>
        public ConfigStorage Storage { get; }

        #endregion

        #region ConfigProvider

        /// <inheritdoc />
        public override bool TryGet(string path, string name, out object value)
        {
            var key = ConfigManager.MakeKey(path, name);
            lock (_Cache)
            {
                if (!_Cache.TryGetValue(key, out value))
                {
                    if (!Storage.TryRead(path, name, out value))
                    {
                        value = null;
                    }

                    _Cache[key] = value;
                }
            }

            return value != null;
        }

        /// <inheritdoc />
        public override void Set(string path, string name, object value)
        {
            lock (_Cache)
            {
                _Cache[ConfigManager.MakeKey(path, name)] = value;
                Storage.Write(path, name, value);
            }
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetNames(string path)
        {
            return Storage.GetNames(path).ToList();
        }

        /// <inheritdoc />
        public override void Refresh()
        {
            lock (_Cache)
            {
                _Cache.Clear();
            }
        }

        #endregion
    }

    /// <summary>
    /// A <see cref="CacheProvider"/> that writes every value through to its storage at once (the form the clients use).
    /// </summary>
    public class WriteThroughCacheProvider : CacheProvider
    {
        /// <summary>
        /// Creates a write-through cache over a storage.
        /// </summary>
        public WriteThroughCacheProvider(ConfigStorage storage) : base(storage)
        {
        }
    }

    /// <summary>
    /// Reads a value from the first storage that holds it and writes to the last storage; keeps nothing in memory,
    /// so each read sees what another process wrote.
    /// </summary>
    public class FirstReadLastWriteSelector : ConfigProvider
    {
        #region Constructors

        /// <summary>
        /// Creates the selector over one or more storages, in reading order.
        /// </summary>
        public FirstReadLastWriteSelector(params ConfigStorage[] storages)
        {
            if (storages == null || storages.Length == 0)
            {
                throw new ArgumentException("At least one storage is needed", nameof(storages));
            }

            Storages = storages;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The storages, in reading order; the last one is written.
        /// </summary>
        public IReadOnlyList<ConfigStorage> Storages { get; }

        #endregion

        #region ConfigProvider

        /// <inheritdoc />
        public override bool TryGet(string path, string name, out object value)
        {
            foreach (var storage in Storages)
            {
                if (storage.TryRead(path, name, out value) && value != null)
                {
                    return true;
                }
            }

            value = null;
            return false;
        }

        /// <inheritdoc />
        public override void Set(string path, string name, object value)
        {
            Storages[Storages.Count - 1].Write(path, name, value);
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetNames(string path)
        {
            return Storages.SelectMany(s => s.GetNames(path)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        #endregion
    }
}
