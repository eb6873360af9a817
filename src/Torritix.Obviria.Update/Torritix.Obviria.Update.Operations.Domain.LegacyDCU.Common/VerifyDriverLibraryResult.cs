/*
 * Result codes for checking a driver library; 0 means valid for this system.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public enum VerifyDriverLibraryResult
    {
        ValidForSystem		= 0,
        ModelMismatch       = 1,
        OsMismatch			= 2,
		NoDriverDataFound	= 3
    }
}
