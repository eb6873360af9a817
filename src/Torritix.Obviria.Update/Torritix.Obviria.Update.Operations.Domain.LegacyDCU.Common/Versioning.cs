using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public static class Versioning
    {
        /// <summary>
        /// The result is relative to baseVersion. VersionGreater means baseVersion is the higher
        /// one. Either argument being null throws when it is split.
        /// </summary>
        public static VersionCompareResult VersionCompare(string baseVersion, string compareVersion)
        {
            var res = VersionStringCompareTo(baseVersion, compareVersion);

            if (res > 0)
                return VersionCompareResult.VersionGreater;

            if (res < 0)
                return VersionCompareResult.VersionLesser;

            return VersionCompareResult.VersionEqual;
        }

        private static int VersionStringCompareTo(string strBaseVersion, string strComparisonVersion)
        {
            // Split both versions into their parts
            var delimiter = new[] { '.', '-' };
            // Both '.' and '-' separate parts, so "1.2-3" and "1.2.3" compare equal. An empty
            // string gives one empty part.
            var baseVersion = strBaseVersion.Split(delimiter);
            var comparisonVersion = strComparisonVersion.Split(delimiter);

            // Obtain the longest length of the two versions
            var versionPartLength = Math.Max(baseVersion.Length, comparisonVersion.Length);

            // Initialize the result as 0 (Equal)
            var result = 0;

            // Initialize the result vector
            var partsBaseVersion = new List<string>();
            var partsComparisonVersion = new List<string>();
            var vesionDetailBaseVersion = string.Empty;
            var vesionDetailcomparisonVersion = string.Empty;
            // Compare each part
            for (var idx = 0; idx < versionPartLength; idx++)
            {
                // Set the default value of the parts
                var part1 = "0";
                // A part missing from the shorter version counts as "0", so "1.2" equals "1.2.0".
                var part2 = "0";

                // take the base version part if the base version has one at this position
                if (baseVersion.Length > idx)
                    part1 = baseVersion[idx];
                // take the comparison version part if the comparison version has one at this position
                if (comparisonVersion.Length > idx)
                    part2 = comparisonVersion[idx];
                
                // Add 0 to do the comparison
                var maxPartwidth = Math.Max(part1.Length, part2.Length);
                // Left-padding to the same width makes string order match numeric order: "9"
                // against "10" becomes "09" against "10".
                if (part1.Length < maxPartwidth)
                    part1 = part1.PadLeft(maxPartwidth, '0');
                if (part2.Length < maxPartwidth)
                    part2 = part2.PadLeft(maxPartwidth, '0');

                // Remove the (any) alphabet char with 0
                part1 = Regex.Replace(part1, "[^0-9]", "0", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                // This runs after padding, so each non-digit becomes a single '0' and the widths
                // stay equal. For example, "2a" and "20" compare equal.
                part2 = Regex.Replace(part2, "[^0-9]", "0", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

                // create the version list with the detail result value
                // we need this list because we aware any difference between base and comapre version
                // very first time with version detail result value
                partsBaseVersion.Add(part1);
                partsComparisonVersion.Add(part2);

                // join the converted detail list again to get the full version details result (part)
                vesionDetailBaseVersion = string.Join(".", partsBaseVersion);
                vesionDetailcomparisonVersion = string.Join(".", partsComparisonVersion);
                // comapre the two values which we added together to obtain with single discrepancy control
                result = part1.CompareTo(part2);
                // Stops at the first differing part. The joined strings in the trace message then
                // hold only the parts up to that one.
                if (result != 0)
                    break;
            }
            if (result < 0)
            {
                Trace.WriteLine("Base Version is lesser than the Comparison version. BaseVersion: " + vesionDetailBaseVersion + " ; ComparisonVersion: " + vesionDetailcomparisonVersion + " ; Result: " + result);
                // The raw CompareTo value is reduced to -1 or 1.
                return -1;
            }
            if (result > 0)
            {
                Trace.WriteLine("Base Version is greater than the Comparison version. BaseVersion: " + vesionDetailBaseVersion + " ; ComparisonVersion: " + vesionDetailcomparisonVersion + " ; Result: " + result);
                return 1;
            }

            return 0;
        }
    }
}
