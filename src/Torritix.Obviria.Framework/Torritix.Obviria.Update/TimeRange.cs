using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A span of time, in UTC, over which the activity log is queried (IUpdate.GetActivityLog).
    /// </summary>
    [DataContract]
    [Serializable]
    public struct TimeRange
    {
        public TimeRange(DateTime from, DateTime to)
        {
            From = from.Kind == DateTimeKind.Local ? from.ToUniversalTime() : from;
            To = to.Kind == DateTimeKind.Local ? to.ToUniversalTime() : to;
        }

        /// <summary>Start of the range (included).</summary>
        [DataMember] public DateTime From { get; private set; }

        /// <summary>End of the range (excluded).</summary>
        [DataMember] public DateTime To { get; private set; }

        /// <summary>
        /// The range that ends now and lasts <paramref name="duration"/>.
        /// </summary>
        public static TimeRange Last(TimeSpan duration)
        {
            var now = DateTime.UtcNow;
            return new TimeRange(now - duration, now);
        }
    }

    /// <summary>
    /// Language of the activity log entries.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class Language : IEquatable<Language>
    {
        public static readonly Language English = new Language("en-US");

        public Language(string name)
        {
            Name = name;
        }

        [DataMember] public string Name { get; private set; }

        public bool Equals(Language other)
        {
            return !ReferenceEquals(other, null) && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Language);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(Language left, Language right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Language left, Language right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Form in which the activity log is returned.
    /// </summary>
    [DataContract]
    public enum LogFormat
    {
        [EnumMember] Plain = 0,

        /// <summary>The client's name for the one form served (the log's XML as it stands).</summary>
        Xml = Plain
    }

    /// <summary>
    /// Kind of package the activity log is returned in.
    /// </summary>
    [DataContract]
    public enum PackageType
    {
        [EnumMember] Any = 0,

        /// <summary>The client's name for the one kind served.</summary>
        Application = Any
    }
}
