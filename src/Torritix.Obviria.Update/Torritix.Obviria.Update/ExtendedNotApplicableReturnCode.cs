/*
 * Extra status detail codes from None (0) to ScanError (7), including install outcomes.
 */
namespace Torritix.Obviria.Update
{
   public enum ExtendedNotApplicableReturnCode
    {
        None = 0,
        HigherVersionAvailable = 1,
        NotApplicableAsObselete=2,
        BlockListed=3,
        MetaDataChange=4,
        InstallationFailed=5,
        InstallationSuccess=6,    
        ScanError=7
    }

}
