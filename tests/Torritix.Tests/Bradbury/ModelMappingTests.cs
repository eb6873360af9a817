using System.Collections.Generic;
using Newtonsoft.Json;
using Torritix.DCF.UA.Bradbury.API.Interfaces.Enums;
using Torritix.DCF.UA.Bradbury.API.Plugin.Proxy;
using Xunit;
using Models = Torritix.DCF.UA.Bradbury.API.Models;
using Update = Torritix.Obviria.Update;

namespace Torritix.Tests.Bradbury
{
    /// <summary>
    /// The plugin hands the service's results to its callers, and the callers' packages back to the service, through
    /// the JSON mapping Extensions.Cast between Torritix.Obviria.Update's classes and the Bradbury models.
    /// </summary>
    public class ModelMappingTests
    {
        [Fact]
        public void ApplyResultAndPackagesKeepTheirValuesAcrossTheMapping()
        {
            var package = JsonConvert.DeserializeObject<Update.TorritixUpdatePackageInfo>(
                "{\"ReleaseId\":\"REL-1\",\"Name\":\"System BIOS\",\"HashValue\":\"ab12\",\"HashAlgorithm\":2,\"File\":\"bios.exe\"}");
            var serviceResult = new Update.ExtendedUpdatesApplyResult(
                new List<Update.ExtensibleUpdateComponentApplyResult>
                {
                    new Update.ExtensibleUpdateComponentApplyResult(Update.ExtensibleApplyResultCode.SuccessReboot, package)
                },
                null,
                true);

            var model = Extensions<Update.ExtendedUpdatesApplyResult, Models.ExtendedUpdatesApplyResult>.Cast(serviceResult);

            var component = Assert.Single(model.UpdateComponentApplyResultList);
            Assert.Equal(ExtensibleApplyResultCode.SuccessReboot, component.Code);
            Assert.Equal("REL-1", component.UpdateComponent.ReleaseId);
            Assert.True(model.IsRebootRequired);

            var back = Extensions<List<Models.TorritixUpdatePackageInfo>, List<Update.TorritixUpdatePackageInfo>>.Cast(
                new List<Models.TorritixUpdatePackageInfo> { component.UpdateComponent });
            Assert.Equal(package, Assert.Single(back));
            Assert.Equal(Update.HashAlgorithm.SHA256, back[0].HashAlgorithm);
        }
    }
}
