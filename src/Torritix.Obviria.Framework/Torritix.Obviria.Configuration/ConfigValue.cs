using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// A configuration value as read from or written to a configuration class property.
    /// Converts implicitly from and to its value type, so a property reads and assigns as a plain value.
    /// </summary>
    /// <typeparam name="T">type of the value</typeparam>
    public sealed class ConfigValue<T> : IEquatable<ConfigValue<T>>
    {
        #region Constructors

        /// <summary>
        /// Creates a value.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="force">when true the value is written to the storage even when it equals the stored one</param>
        public ConfigValue(T value, bool force = false)
        {
            Value = value;
            Force = force;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The value of the type's default (default(T)).
        /// </summary>
        public static ConfigValue<T> Default
        {
            get { return new ConfigValue<T>(default(T)); }
        }

        /// <summary>
        /// The value.
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// Whether the value is written even when unchanged.
        /// </summary>
        public bool Force { get; }

        #endregion

        #region Conversions

        /// <summary>Wraps a plain value.</summary>
        public static implicit operator ConfigValue<T>(T value)
        {
            return new ConfigValue<T>(value);
        }

        /// <summary>Unwraps the value (default(T) for a null reference).</summary>
        public static implicit operator T(ConfigValue<T> value)
        {
            return value == null ? default(T) : value.Value;
        }

        #endregion

        #region Equality

        /// <inheritdoc />
        public bool Equals(ConfigValue<T> other)
        {
            return !ReferenceEquals(other, null) && EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is ConfigValue<T> other)
            {
                return Equals(other);
            }

            return obj is T plain && EqualityComparer<T>.Default.Equals(Value, plain);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return Value == null ? 0 : EqualityComparer<T>.Default.GetHashCode(Value);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            if (Value is Array array)
            {
                var items = new List<string>();
                foreach (var item in array)
                {
                    items.Add(Convert.ToString(item));
                }

                return string.Join(",", items);
            }

            return Value == null ? string.Empty : Value.ToString();
        }

        #endregion
    }
}
