using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Extensions of sequences.
    /// </summary>
    public static class System_Collections_IEnumerable
    {
        /// <summary>
        /// The items' texts joined by the separator (empty for a null sequence).
        /// </summary>
        public static string ToListString<T>(this IEnumerable<T> items, string separator)
        {
            return items == null ? string.Empty : string.Join(separator, items.Select(item => item?.ToString()));
        }
    }
}
