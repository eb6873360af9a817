using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.Collections
{
    /// <summary>
    /// A dictionary that enumerates its entries in the order they were added.
    /// </summary>
    public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _Values;
        private readonly List<TKey> _Order = new List<TKey>();

        /// <summary>Creates an empty dictionary.</summary>
        public OrderedDictionary() : this(null)
        {
        }

        /// <summary>Creates an empty dictionary with a key comparer.</summary>
        public OrderedDictionary(IEqualityComparer<TKey> comparer)
        {
            _Values = new Dictionary<TKey, TValue>(comparer);
        }

        /// <inheritdoc />
        public TValue this[TKey key]
        {
            get { return _Values[key]; }
            set
            {
                if (!_Values.ContainsKey(key))
                {
                    _Order.Add(key);
                }

                _Values[key] = value;
            }
        }

        /// <inheritdoc />
        public ICollection<TKey> Keys
        {
            get { return _Order.ToList(); }
        }

        /// <inheritdoc />
        public ICollection<TValue> Values
        {
            get { return _Order.Select(k => _Values[k]).ToList(); }
        }

        /// <inheritdoc />
        public int Count
        {
            get { return _Order.Count; }
        }

        /// <inheritdoc />
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <inheritdoc />
        public void Add(TKey key, TValue value)
        {
            _Values.Add(key, value);
            _Order.Add(key);
        }

        /// <inheritdoc />
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <inheritdoc />
        public void Clear()
        {
            _Values.Clear();
            _Order.Clear();
        }

        /// <inheritdoc />
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return _Values.TryGetValue(item.Key, out TValue value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        /// <inheritdoc />
        public bool ContainsKey(TKey key)
        {
            return _Values.ContainsKey(key);
        }

        /// <inheritdoc />
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            this.ToList().CopyTo(array, arrayIndex);
        }

        /// <inheritdoc />
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _Order.Select(k => new KeyValuePair<TKey, TValue>(k, _Values[k])).ToList().GetEnumerator();
        }

        /// <inheritdoc />
        public bool Remove(TKey key)
        {
            if (!_Values.Remove(key))
            {
                return false;
            }

            _Order.RemoveAt(_Order.FindIndex(k => _Values.Comparer.Equals(k, key)));
            return true;
        }

        /// <inheritdoc />
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        /// <inheritdoc />
        public bool TryGetValue(TKey key, out TValue value)
        {
            return _Values.TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Array helpers.
    /// </summary>
    public static class ArrayEx
    {
        /// <summary>
        /// Compares two arrays element by element, then by length: 0 when equal, negative when left sorts first.
        /// </summary>
        public static int Compare<T>(T[] left, T[] right) where T : IComparable<T>
        {
            if (ReferenceEquals(left, right))
            {
                return 0;
            }

            if (left == null)
            {
                return -1;
            }

            if (right == null)
            {
                return 1;
            }

            for (int index = 0; index < Math.Min(left.Length, right.Length); index++)
            {
                int result = left[index].CompareTo(right[index]);
                if (result != 0)
                {
                    return result;
                }
            }

            return left.Length.CompareTo(right.Length);
        }
    }
}
