using System;
using System.Globalization;
using System.IO;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// The time (UTC, whole seconds) the system last started. An apply that needs a reboot records it
    /// (ServiceCfg.RequiredRebootPending): a later, different boot time means the reboot happened.
    /// </summary>
    internal static class BootTime
    {
        private static DateTime? _Cached;

        /// <summary>
        /// The boot time; computed once per process unless <paramref name="useCache"/> is false.
        /// </summary>
        public static DateTime GetUtcBootTime(bool useCache = true)
        {
            if (useCache && _Cached.HasValue)
            {
                return _Cached.Value;
            }

            var now = DateTime.UtcNow;
            var bootTime = now - GetUptime();
            bootTime = new DateTime(bootTime.Ticks - bootTime.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            _Cached = bootTime;
            return bootTime;
        }

        private static TimeSpan GetUptime()
        {
            // Linux: /proc/uptime holds the seconds since boot; elsewhere the tick count does (it wraps after 49 days).
            try
            {
                if (File.Exists("/proc/uptime"))
                {
                    var first = File.ReadAllText("/proc/uptime").Split(' ')[0];
                    return TimeSpan.FromSeconds(double.Parse(first, CultureInfo.InvariantCulture));
                }
            }
            catch (IOException)
            {
            }
            catch (FormatException)
            {
            }
            return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount));
        }
    }
}
