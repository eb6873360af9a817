using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Keeps configuration values in memory only (the storage of a class that was never configured).
    /// </summary>
    public class MemoryStorage : ConfigStorage
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <inheritdoc />
        public override bool TryRead(string path, string name, out object value)
        {
            lock (_Values)
            {
                return _Values.TryGetValue(ConfigManager.MakeKey(path, name), out value) && value != null;
            }
        }

        /// <inheritdoc />
        public override void Write(string path, string name, object value)
        {
            lock (_Values)
            {
                _Values[ConfigManager.MakeKey(path, name)] = value;
            }
        }

        /// <inheritdoc />
        public override void Delete(string path, string name)
        {
            lock (_Values)
            {
                _Values.Remove(ConfigManager.MakeKey(path, name));
            }
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetNames(string path)
        {
            lock (_Values)
            {
                return _Values.Keys.Select(k => { ConfigManager.SplitKey(k, out string p, out string n); return new { p, n }; })
                    .Where(x => string.Equals(x.p, path ?? string.Empty, StringComparison.OrdinalIgnoreCase)).Select(x => x.n).ToList();
            }
        }
    }
}
