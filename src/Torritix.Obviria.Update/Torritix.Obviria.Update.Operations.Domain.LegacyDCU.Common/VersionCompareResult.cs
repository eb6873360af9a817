/*
 * Three-way version comparison result, numbered 0, 1, 2 for lesser, equal, greater.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public enum VersionCompareResult
    {
        VersionLesser   = 0,
        VersionEqual    = 1,
        /// <summary>
        /// Alias that shares the value 1 with VersionEqual.
        /// </summary>
        VersionMatch    = VersionEqual,
        VersionGreater  = 2
    }
}
