using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The extended parameters a client may pass with an operation: only the known names, each with its value type.
    /// A known boolean may also come as the text "true"/"false" (e.g. from the command line).
    /// </summary>
    public static class ExtendedParameters
    {
        private static readonly Dictionary<string, Type> _KnownParameters = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "APP_COMPONENT_ID", typeof(string) },
            { "AUTO_RESUME", typeof(bool) },
            { "BASE_DOWNLOAD_LOCATION", typeof(string) },
            { "BIOS_PASSWORD_BLOB", typeof(string) },
            { "BIOS_PASSWORD_BLOB_SECURESTRING", typeof(string) },
            { "BIOS_PASSWORD_ENCRYPTION_KEY", typeof(string) },
            { "DEFAULT_SOURCELOCATION", typeof(bool) },
            { "DRIVER_IMAGE_PATH", typeof(string) },
            { "DRIVER_IMAGE_VERSION", typeof(string) },
            { "FORCE", typeof(bool) },
            { "FORCEUPDATE", typeof(bool) },
            { "HONOR_USER_ACTIVITY", typeof(bool) },
            { "IS_SCHEDULED_ACTION", typeof(bool) },
            { "PROXY_FALLBACK_TO_DIRECT_CONNECTION", typeof(bool) },
            { "RETRYFAILED", typeof(bool) },
            { "RING_ENABLED", typeof(bool) },
            { "RING_VERSION", typeof(string) },
            { "SUPPRESS_NOTIFICATION", typeof(bool) },
            { "SUSPEND_BITLOCKER", typeof(bool) },
            { "SYSTEM_BIOSPASSWORD", typeof(string) },
            { "SYSTEM_BIOSPASSWORD_SECURESTRING", typeof(string) },
        };

        /// <summary>
        /// The value of a known parameter when present and of its type, else null (dynamic: callers compare a flag
        /// with true as it is).
        /// </summary>
        public static dynamic GetValidExtendedParameter(string name, Dictionary<string, object> extendedParameters)
        {
            if (name == null || extendedParameters == null || !_KnownParameters.TryGetValue(name, out var type))
            {
                return null;
            }
            var entry = extendedParameters.FirstOrDefault(item => string.Equals(item.Key, name, StringComparison.OrdinalIgnoreCase));
            var value = entry.Value;
            if (value == null)
            {
                return null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(bool) && value is string text && bool.TryParse(text.Trim(), out var flag))
            {
                return flag;
            }
            return null;
        }

        /// <summary>True when the dictionary holds at least one parameter.</summary>
        public static bool CheckExtendedParamsExists(Dictionary<string, object> extendedParameters)
        {
            return extendedParameters != null && extendedParameters.Count > 0;
        }

        /// <summary>True when the known parameter is present with a valid, non-empty value.</summary>
        public static bool CheckIfValidExtendedParamAndValueExists(string name, Dictionary<string, object> extendedParameters)
        {
            object value = GetValidExtendedParameter(name, extendedParameters);
            return value != null && !(value is string text && string.IsNullOrWhiteSpace(text));
        }

        /// <summary>The known parameters of the dictionary (unknown names are left out).</summary>
        public static IEnumerable<KeyValuePair<string, object>> EnumerateExtendedParameters(Dictionary<string, object> extendedParameters)
        {
            return (extendedParameters ?? new Dictionary<string, object>()).Where(item => item.Key != null && _KnownParameters.ContainsKey(item.Key));
        }
    }
}
