using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A log level: a value for ordering (filters compare values) and a name written to the logs.
    /// </summary>
    [Serializable]
    public sealed class LogLevel : IComparable<LogLevel>, IEquatable<LogLevel>
    {
        #region Standard levels

        public static readonly LogLevel Debug = new LogLevel(30000, "DEBUG");
        public static readonly LogLevel Info = new LogLevel(40000, "INFO");
        public static readonly LogLevel Warn = new LogLevel(60000, "WARN");
        public static readonly LogLevel Error = new LogLevel(70000, "ERROR");
        public static readonly LogLevel Fatal = new LogLevel(110000, "FATAL");

        #endregion

        /// <summary>
        /// Creates a level.
        /// </summary>
        /// <param name="value">Value used for ordering</param>
        /// <param name="name">Name written to the logs</param>
        public LogLevel(int value, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            Value = value;
            Name = name;
        }

        public int Value { get; }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(LogLevel other)
        {
            return other == null ? 1 : Value.CompareTo(other.Value);
        }

        public bool Equals(LogLevel other)
        {
            return !ReferenceEquals(other, null) && other.Value == Value && other.Name == Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LogLevel);
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public static bool operator ==(LogLevel left, LogLevel right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(LogLevel left, LogLevel right)
        {
            return !(left == right);
        }

        public static bool operator <(LogLevel left, LogLevel right)
        {
            return left.Value < right.Value;
        }

        public static bool operator >(LogLevel left, LogLevel right)
        {
            return left.Value > right.Value;
        }

        public static bool operator <=(LogLevel left, LogLevel right)
        {
            return left.Value <= right.Value;
        }

        public static bool operator >=(LogLevel left, LogLevel right)
        {
            return left.Value >= right.Value;
        }
    }
}
