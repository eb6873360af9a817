using System;
using System.Collections;
using System.Collections.Generic;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// Read access to the properties of a logging event, in the order they were added.
    /// </summary>
    public interface ILogPropertyDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// The value of the property, or null when it is not set.
        /// </summary>
        object this[string key] { get; }

        int Count { get; }

        bool ContainsKey(string key);
    }

    /// <summary>
    /// Named properties of a logging event (e.g. ApplicationName, MemberName, Data of an activity entry).
    /// </summary>
    [Serializable]
    public class LogPropertyDictionary : ILogPropertyDictionary
    {
        private readonly List<KeyValuePair<string, object>> _Items = new List<KeyValuePair<string, object>>();

        public object this[string key]
        {
            get
            {
                var index = IndexOf(key);
                return index < 0 ? null : _Items[index].Value;
            }

            set
            {
                var index = IndexOf(key);
                if (index < 0)
                {
                    _Items.Add(new KeyValuePair<string, object>(key, value));
                }
                else
                {
                    _Items[index] = new KeyValuePair<string, object>(key, value);
                }
            }
        }

        public int Count => _Items.Count;

        public void Add(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (IndexOf(key) >= 0)
            {
                throw new ArgumentException("An item with the same key has already been added: " + key, nameof(key));
            }

            _Items.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return IndexOf(key) >= 0;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int IndexOf(string key)
        {
            for (var i = 0; i < _Items.Count; i++)
            {
                if (string.Equals(_Items[i].Key, key, StringComparison.Ordinal))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
