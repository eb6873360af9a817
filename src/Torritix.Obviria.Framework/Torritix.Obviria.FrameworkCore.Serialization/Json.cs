using Newtonsoft.Json;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    /// <summary>
    /// JSON serialization (Newtonsoft.Json, which also honours DataContract/DataMember attributes).
    /// </summary>
    public static class Json
    {
        /// <summary>The object as JSON.</summary>
        public static string SerializeJSON<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>The object read from JSON.</summary>
        public static T DeserializeJSON<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>The object as JSON.</summary>
        public static string Serialize<T>(T value)
        {
            return SerializeJSON(value);
        }

        /// <summary>The object read from JSON.</summary>
        public static T Deserialize<T>(string json)
        {
            return DeserializeJSON<T>(json);
        }
    }
}
