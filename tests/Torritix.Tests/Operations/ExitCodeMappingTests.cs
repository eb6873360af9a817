using System.IO;
using Torritix.Obviria.Update;
using Xunit;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// The mapping of a DUP installer's exit code to the apply result (UpdateOperation.GetApplyResultCode):
    /// 0 installed (a Thunderbolt driver then needs a reboot), 2 reboot needed, 6 rebooting, 7 BIOS password wrong,
    /// 9 reboot needed for a 3.x DUP only, anything else failed.
    /// </summary>
    public class ExitCodeMappingTests
    {
        private static ExtensibleApplyResultCode Map(TorritixUpdatePackageInfo package, int exitCode)
        {
            var operation = OperationsTestKit.BareOperation("Torritix.Obviria.Update.Operations.GetPdkUpdates");
            return (ExtensibleApplyResultCode)OperationsTestKit.CallPrivate(operation, "GetApplyResultCode", package, exitCode);
        }

        [Theory]
        [InlineData(0, ExtensibleApplyResultCode.Success)]
        [InlineData(2, ExtensibleApplyResultCode.SuccessReboot)]
        [InlineData(6, ExtensibleApplyResultCode.RebootPending)]
        [InlineData(7, ExtensibleApplyResultCode.Failed)]
        [InlineData(9, ExtensibleApplyResultCode.Failed)]
        public void LegacyDriverPackage(int exitCode, ExtensibleApplyResultCode expected)
        {
            Assert.Equal(expected, Map(OperationsTestKit.Package("DRV01", ComponentType.Driver), exitCode));
        }

        [Fact]
        public void BiosPasswordAndThunderboltAndThreeXReboot()
        {
            Assert.Equal(ExtensibleApplyResultCode.BiosPasswordIncorrect, Map(OperationsTestKit.Package("BIOS01", ComponentType.Bios), 7));
            Assert.Equal(ExtensibleApplyResultCode.SuccessReboot,
                Map(OperationsTestKit.Package("TB01", ComponentType.Driver, componentId: "103992"), 0));

            // a 3.x DUP is a package whose file version is 3 or more: exit code 9 then asks for a reboot
            var threeX = OperationsTestKit.Package("DUP3X", ComponentType.Driver, file: typeof(object).Assembly.Location);
            Assert.Equal(ExtensibleApplyResultCode.SuccessReboot, Map(threeX, 9));
        }
    }
}
