using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// How a self-update package was run (kept over the service restart it causes, for telemetry).
    /// </summary>
    [DataContract(Name = "SelfUpdateInfo")]
    public class SelfUpdateInfo
    {
        public SelfUpdateInfo() { }

        public SelfUpdateInfo(string releaseId, string executionArguments, string cyclesTakenInCurrentInstallAttempt, string currentInstallAttemptNumber)
        {
            ReleaseId = releaseId;
            ExecutionArguments = executionArguments;
            CyclesTakenInCurrentInstallAttempt = cyclesTakenInCurrentInstallAttempt;
            CurrentInstallAttemptNumber = currentInstallAttemptNumber;
        }

        [DataMember] public string ReleaseId { get; set; }
        [DataMember] public string ExecutionArguments { get; set; }
        [DataMember] public string CyclesTakenInCurrentInstallAttempt { get; set; }
        [DataMember] public string CurrentInstallAttemptNumber { get; set; }
    }

    /// <summary>
    /// The self-update packages in progress (ServiceCfg.Eventing.SelfUpdateInfo, as JSON).
    /// </summary>
    [DataContract(Name = "SelfUpdateInfoList")]
    public class SelfUpdateInfoList
    {
        public SelfUpdateInfoList() { SelfUpdatePackages = new List<SelfUpdateInfo>(); }

        public SelfUpdateInfoList(List<SelfUpdateInfo> selfUpdatePackages)
        {
            SelfUpdatePackages = selfUpdatePackages ?? new List<SelfUpdateInfo>();
        }

        [DataMember] public List<SelfUpdateInfo> SelfUpdatePackages { get; set; }
    }
}
