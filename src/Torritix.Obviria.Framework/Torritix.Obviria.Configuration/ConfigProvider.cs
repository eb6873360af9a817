using System.Collections.Generic;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Gives a configuration class its values: reads and writes them in one or more <see cref="ConfigStorage"/>s,
    /// with or without a cache.
    /// </summary>
    public abstract class ConfigProvider
    {
        /// <summary>
        /// Reads a value in its stored form; false when no storage holds it.
        /// </summary>
        public abstract bool TryGet(string path, string name, out object value);

        /// <summary>
        /// Writes a value in its stored form (null deletes it).
        /// </summary>
        public abstract void Set(string path, string name, object value);

        /// <summary>
        /// The names of the values held under a path.
        /// </summary>
        public abstract IEnumerable<string> GetNames(string path);

        /// <summary>
        /// Drops what is cached so that the next read goes to the storage.
        /// </summary>
        public virtual void Refresh()
        {
        }
    }
}
