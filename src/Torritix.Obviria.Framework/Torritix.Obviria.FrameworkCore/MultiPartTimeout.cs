using System;
using System.Diagnostics;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// One timeout shared by the steps of a sequence: each step waits at most what is left of it.
    /// </summary>
    public class MultiPartTimeout
    {
        private readonly TimeSpan _Total;
        private readonly Stopwatch _Elapsed = Stopwatch.StartNew();

        /// <summary>Starts the timeout.</summary>
        public MultiPartTimeout(TimeSpan total)
        {
            _Total = total;
        }

        /// <summary>What is left of the timeout (zero when it is spent).</summary>
        public TimeSpan Next()
        {
            var left = _Total - _Elapsed.Elapsed;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Size units.
    /// </summary>
    public enum SizeExtension
    {
        /// <summary>Bytes.</summary>
        Bytes = 0,

        /// <summary>Kilobytes (1024 bytes).</summary>
        Kilobytes
    }

    /// <summary>
    /// Conversions of <see cref="SizeExtension"/>.
    /// </summary>
    public static class SizeExtensionConversion
    {
        /// <summary>Number of bytes of one unit.</summary>
        public static long ToByteMultiplier(this SizeExtension unit)
        {
            return 1L << (10 * (int)unit);
        }
    }
}
