using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Update;
using Xunit;

namespace Torritix.Tests.Service
{
    /// <summary>
    /// The legacy result a client of the apply gets when it does not ask for extended results.
    /// </summary>
    public class ApplyResultTests
    {
        [Fact]
        public void LegacyResultKeepsEachPackageAsInstalledRebootOrFailed()
        {
            var packages = Enumerable.Range(1, 4).Select(i => new TorritixUpdatePackageInfo()).ToList();
            var result = new ExtendedUpdatesApplyResult(
                new List<ExtensibleUpdateComponentApplyResult>
                {
                    new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.Success, packages[0]),
                    new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.RebootPending, packages[1]),
                    new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.NotApplicable, packages[2]),
                    new ExtensibleUpdateComponentApplyResult(ExtensibleApplyResultCode.SuspendedDueToUserActivity, packages[3]),
                },
                null,
                true);

            var legacy = result.ConvertToLegacyResults();

            Assert.True(legacy.IsRebootRequired);
            Assert.Equal(packages, legacy.UpdateComponentApplyResultList.Select(item => item.UpdateComponent));
            Assert.Equal(
                "Success SuccessReboot Failed Failed",
                string.Join(" ", legacy.UpdateComponentApplyResultList.Select(item => item.Code)));
        }
    }
}
