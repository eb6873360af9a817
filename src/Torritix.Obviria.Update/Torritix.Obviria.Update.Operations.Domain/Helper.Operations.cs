using System;
using System.Collections.Generic;
using System.Globalization;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Restart-deferral helpers of <see cref="Helper"/> used by the update operations (restart scheduling).
    /// </summary>
    internal static partial class Helper
    {
        /// <summary>
        /// True when the restart-deferral settings are usable: an interval (hours) of MIN_DEFERRAL..MAX_DEFERRAL_INTERVAL
        /// and a count of MIN_DEFERRAL..MAX_DEFERRAL_COUNT (a count of 0 also when <paramref name="allowNoDeferral"/>).
        /// </summary>
        public static bool IsValidDeferrals(string deferInterval, string deferCount, bool allowNoDeferral)
        {
            if (!int.TryParse(deferInterval, NumberStyles.Integer, CultureInfo.InvariantCulture, out int interval)
                || !int.TryParse(deferCount, NumberStyles.Integer, CultureInfo.InvariantCulture, out int count))
            {
                return false;
            }
            bool countValid = (count >= UpdateDomainConstants.MIN_DEFERRAL && count <= UpdateDomainConstants.MAX_DEFERRAL_COUNT)
                || (allowNoDeferral && count == UpdateDomainConstants.COUNT_ZERO);
            return countValid && interval >= UpdateDomainConstants.MIN_DEFERRAL && interval <= UpdateDomainConstants.MAX_DEFERRAL_INTERVAL;
        }

        /// <summary>
        /// The times of the restart-deferral reminders: one per deferral, every <paramref name="deferInterval"/> hours
        /// from now; null when there is none.
        /// </summary>
        public static List<DateTime> CreateNotificationIntervals(int deferInterval, int deferCount)
        {
            if (deferInterval <= 0 || deferCount <= 0)
            {
                return null;
            }
            var now = DateTime.Now;
            var times = new List<DateTime>();
            for (int index = 1; index <= deferCount; index++)
            {
                times.Add(now.AddHours(deferInterval * index));
            }
            return times;
        }
    }
}
