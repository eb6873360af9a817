using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Converts configuration values to the plain forms storages keep (int, long, string, string[], byte[])
    /// and back to the type a property declares.
    /// </summary>
    public static class ConfigConvert
    {
        /// <summary>
        /// The form a storage keeps for a value.
        /// </summary>
        public static object ToStorage(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case bool b:
                    return b ? 1 : 0;
                case Enum e:
                    return Convert.ToInt32(e, CultureInfo.InvariantCulture);
                case int _:
                case long _:
                case string _:
                case string[] _:
                case byte[] _:
                    return value;
                case short _:
                case byte _:
                case uint _:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture) <= int.MaxValue ? (object)Convert.ToInt32(value, CultureInfo.InvariantCulture) : Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case ulong u:
                    return (long)u;
                case DateTime d:
                    return d.ToString("o", CultureInfo.InvariantCulture);
                case TimeSpan t:
                    return t.ToString("c", CultureInfo.InvariantCulture);
                case double _:
                case float _:
                case decimal _:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                case Version _:
                case Uri _:
                case Guid _:
                    return value.ToString();
                default:
                    return JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Converts a stored value to the type asked for; throws FormatException/InvalidCastException when it cannot.
        /// </summary>
        public static object FromStorage(object stored, Type type)
        {
            if (stored == null)
            {
                return null;
            }

            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(stored))
            {
                return stored;
            }

            var text = stored as string;
            if (target == typeof(bool))
            {
                if (text != null)
                {
                    if (bool.TryParse(text, out bool parsed))
                    {
                        return parsed;
                    }

                    return long.Parse(text, CultureInfo.InvariantCulture) != 0;
                }

                return Convert.ToInt64(stored, CultureInfo.InvariantCulture) != 0;
            }

            if (target.IsEnum)
            {
                if (text != null && !long.TryParse(text, out _))
                {
                    return Enum.Parse(target, text, true);
                }

                return Enum.ToObject(target, Convert.ToInt64(stored, CultureInfo.InvariantCulture));
            }

            if (target == typeof(string))
            {
                return stored is string[] lines ? string.Join(Environment.NewLine, lines) : Convert.ToString(stored, CultureInfo.InvariantCulture);
            }

            if (target == typeof(string[]))
            {
                return text == null ? new[] { Convert.ToString(stored, CultureInfo.InvariantCulture) }
                    : text.StartsWith("[") ? JsonConvert.DeserializeObject<string[]>(text)
                    : text.Length == 0 ? new string[0] : text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            if (target == typeof(DateTime))
            {
                return text != null ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : DateTime.FromBinary(Convert.ToInt64(stored, CultureInfo.InvariantCulture));
            }

            if (target == typeof(TimeSpan))
            {
                return text != null ? TimeSpan.Parse(text, CultureInfo.InvariantCulture) : TimeSpan.FromSeconds(Convert.ToDouble(stored, CultureInfo.InvariantCulture));
            }

            if (target == typeof(Version))
            {
                return Version.Parse(text ?? stored.ToString());
            }

            if (target == typeof(Uri))
            {
                return new Uri(text ?? stored.ToString(), UriKind.RelativeOrAbsolute);
            }

            if (target == typeof(Guid))
            {
                return Guid.Parse(text ?? stored.ToString());
            }

            if (target.IsPrimitive || target == typeof(decimal))
            {
                return Convert.ChangeType(stored, target, CultureInfo.InvariantCulture);
            }

            return JsonConvert.DeserializeObject(text ?? stored.ToString(), target);
        }
    }
}
