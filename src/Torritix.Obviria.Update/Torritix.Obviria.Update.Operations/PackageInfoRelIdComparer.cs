/*
 * Treats two package records as equal when their ReleaseId, HashAlgorithm and HashValue combine to
 * the same hash; null on either side is never equal.
 */
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Custom comparer that compares TorritixUpdatePackageInfo objects based on Release Ids.
    /// </summary>
    public class PackageInfoRelIdComparer : IEqualityComparer<TorritixUpdatePackageInfo>
    {
        public bool Equals(TorritixUpdatePackageInfo x, TorritixUpdatePackageInfo y)
        {
            if (x == null || y == null)
            {
                return false;
            }

            var xHashCode = TorritixUpdatePackageInfo.CombineHashCode(x.ReleaseId, x.HashAlgorithm, x.HashValue);
            var yHashCode = TorritixUpdatePackageInfo.CombineHashCode(y.ReleaseId, y.HashAlgorithm, y.HashValue);
            return xHashCode.Equals(yHashCode);
        }

        /// <summary>
        /// Buckets by ReleaseId alone, leaving hash value and algorithm to Equals.
        /// </summary>
        public int GetHashCode(TorritixUpdatePackageInfo packageInfo)
        {
            return packageInfo.ReleaseId.GetHashCode();
        }
    }
}
