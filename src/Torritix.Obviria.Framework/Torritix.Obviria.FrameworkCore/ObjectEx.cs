using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Extensions of any value.
    /// </summary>
    public static class ObjectEx
    {
        /// <summary>
        /// Hands the value to a function and answers its result, so that conversions read left to right
        /// (e.g. <c>ServiceCfg.X.Pipe(v => (string[])v).Pipe(a => new HashSet&lt;string&gt;(a))</c>).
        /// </summary>
        public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> function)
        {
            return function(value);
        }

        /// <summary>
        /// Whether the value equals one of the candidates.
        /// </summary>
        public static bool In<T>(this T value, params T[] candidates)
        {
            return candidates != null && candidates.Contains(value, EqualityComparer<T>.Default);
        }
    }
}
