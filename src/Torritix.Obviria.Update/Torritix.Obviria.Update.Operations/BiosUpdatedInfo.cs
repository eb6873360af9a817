using Newtonsoft.Json;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// What an installed BIOS update leaves for the telemetry sent after the reboot (kept as JSON in
    /// ServiceCfg.Eventing.BiosUpdatedInfo).
    /// </summary>
    internal sealed class BiosUpdatedInfo
    {
        public BiosUpdatedInfo(string applicationName, string applicationVersion, string biosVersion, string releaseId, int exitCode,
            string executionArguments, string systemId, string cyclesTakenInCurrentInstallAttempt, string currentInstallAttemptNumber)
        {
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
            BiosVersion = biosVersion;
            ReleaseId = releaseId;
            ExitCode = exitCode;
            ExecutionArguments = executionArguments;
            SystemId = systemId;
            CyclesTakenInCurrentInstallAttempt = cyclesTakenInCurrentInstallAttempt;
            CurrentInstallAttemptNumber = currentInstallAttemptNumber;
        }

        public string ApplicationName { get; }
        public string ApplicationVersion { get; }
        public string BiosVersion { get; }
        public string ReleaseId { get; }
        public int ExitCode { get; }
        public string ExecutionArguments { get; }
        public string SystemId { get; }
        public string CyclesTakenInCurrentInstallAttempt { get; }
        public string CurrentInstallAttemptNumber { get; }

        /// <summary>The JSON form kept in the settings.</summary>
        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
