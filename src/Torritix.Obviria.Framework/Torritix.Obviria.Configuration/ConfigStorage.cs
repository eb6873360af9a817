using System.Collections.Generic;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// A place where configuration values are kept: names grouped by a relative path ("" for the root,
    /// "General\Proxy" for nested groups). Values are kept in the plain forms of <see cref="ConfigConvert"/>.
    /// </summary>
    public abstract class ConfigStorage
    {
        /// <summary>
        /// Reads a value; false when it is not stored.
        /// </summary>
        public abstract bool TryRead(string path, string name, out object value);

        /// <summary>
        /// Writes a value (null deletes it).
        /// </summary>
        public abstract void Write(string path, string name, object value);

        /// <summary>
        /// Deletes a value when present.
        /// </summary>
        public abstract void Delete(string path, string name);

        /// <summary>
        /// The names of the values stored under a path.
        /// </summary>
        public abstract IEnumerable<string> GetNames(string path);
    }
}
