/*
 * Converts a T into a new U by a JSON round trip, matching members by their serialized names.
 */
using Newtonsoft.Json;

namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    public static class Extensions<T, U>
    {
        public static U Cast(T sourceModel)
        {
            return JsonConvert.DeserializeObject<U>(JsonConvert.SerializeObject(sourceModel));
        }
    }
}
