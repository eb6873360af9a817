/*
 * Result codes for finding a system's driver library; 0 means success.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public enum DetermineSystemDriverLibraryResult
    {
        Success			 = 0,
		ModelNotFound    = 1,
        OsNotFound       = 2,
		ModelNotSupported = 3
    }
}
