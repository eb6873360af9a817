using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Result of installing one driver of the driver library (Advanced Driver Restore).
    /// </summary>
    [DataContract]
    [Serializable]
    public class DriverInstallResult
    {
        public DriverInstallResult()
        {
        }

        public DriverInstallResult(string deviceName, bool isCompleted, bool isRebootRequired, bool isInstalled)
        {
            DeviceName = deviceName;
            IsCompleted = isCompleted;
            IsRebootRequired = isRebootRequired;
            IsInstalled = isInstalled;
        }

        [DataMember] public string DeviceName { get; set; }

        [DataMember] public bool IsCompleted { get; set; }

        [DataMember] public bool IsInstalled { get; set; }

        [DataMember] public bool IsRebootRequired { get; set; }
    }

    /// <summary>
    /// Result of the ApplyDriverRestore operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DriverRestoreApplyResult : ApplyOperationResult
    {
        public DriverRestoreApplyResult()
        {
        }

        public DriverRestoreApplyResult(DateTime createDate, List<DriverInstallResult> updatedDriverList, bool isRebootRequired)
            : base(isRebootRequired)
        {
            CreateDate = createDate;
            UpdatedDriverList = updatedDriverList;
        }

        /// <summary>
        /// Creation date of the driver library that was installed.
        /// </summary>
        [DataMember] public DateTime CreateDate { get; protected set; }

        [DataMember] public List<DriverInstallResult> UpdatedDriverList { get; protected set; }
    }
}
