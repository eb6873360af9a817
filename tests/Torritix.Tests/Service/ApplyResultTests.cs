using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Update;
using Xunit;

namespace Torritix.Tests.Service
{
    /// <summary>
    /// What an apply result code means for the package and the system (ApplyResultCodeUnit decides the reboot
    /// notification and the installed counts of the apply operation), and the legacy result a client gets when it
    /// does not ask for extended results.
    /// </summary>
    public class ApplyResultTests
    {
        [Theory]
        [InlineData(ExtensibleApplyResultCode.Success, true, false, false)]
        [InlineData(ExtensibleApplyResultCode.SuccessReboot, true, true, false)]
        [InlineData(ExtensibleApplyResultCode.RebootPending, true, true, false)]
        [InlineData(ExtensibleApplyResultCode.SUCCESS_IN_PRE_OS, true, true, false)]
        [InlineData(ExtensibleApplyResultCode.NeedsReboot, false, true, false)]
        [InlineData(ExtensibleApplyResultCode.Failed, false, false, false)]
        [InlineData(ExtensibleApplyResultCode.BiosPasswordIncorrect, false, false, false)]
        [InlineData(ExtensibleApplyResultCode.SuspendedDueToUserActivity, false, false, true)]
        public void CodeTellsInstalledRebootAndUserActivity(ExtensibleApplyResultCode code, bool installed, bool reboot, bool interrupted)
        {
            var unit = new ApplyResultCodeUnit(code);

            Assert.Equal(installed, unit.IsPackageInstalled);
            Assert.Equal(reboot, unit.IsRebootRequired);
            Assert.Equal(interrupted, unit.IsInterruptedByUserActivity);
        }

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
