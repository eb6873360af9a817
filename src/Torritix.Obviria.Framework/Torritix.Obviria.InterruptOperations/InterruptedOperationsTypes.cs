/*
 * Defines the record stored for each interrupted operation and the enums it uses.
 * InterruptedOperations serializes these records with Json.NET, which honours the DataContract and
 * DataMember names. Under Json.NET's default settings, enums are written as numbers, so changing a
 * member's number would change how stored entries read back.
 */
using Torritix.Obviria.Update;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.InterruptOperations
{
    /// <summary>
    /// Every property is a DataMember, so all of them are written under the names given here.
    /// </summary>
    [Serializable]
    [DataContract(Name = "InterruptedOperationsInfo")]
    public class InterruptedOperationsInfo
    {
        [DataMember(Name = "Operation")]
        public InterruptedOperationsTypes Operation { get; set; }
        [DataMember(Name = "Type")]
        public InterruptionTypes Type { get; set; }
        /// <summary>
        /// Null on update keeps the stored list.
        /// </summary>
        [DataMember(Name = "InterruptedUpdates")]
        public List<TorritixUpdatePackageInfo> InterruptedUpdates { get; set; }
        /// <summary>
        /// An empty value passed on update does not overwrite the stored one.
        /// </summary>
        [DataMember(Name = "CatalogSource")]
        public string CatalogSource { get; set; }
        [DataMember(Name = "ApplicationInfo")]
        public ApplicationInfo ApplicationInfo { get; set; }
        /// <summary>
        /// Nullable, because entries added without a request type store null here.
        /// </summary>
        [DataMember(Name = "SuspendedRequestType")]
        public SuspendedRequestType? SuspendedRequestType { get; set; }

    }

    [DataContract(Name = "InterruptedOperationsTypes")]
    [Serializable]
    public enum InterruptedOperationsTypes
    {
        /// <summary>
        /// Used as the placeholder that GetFirstInterruptedOperation returns when there is nothing
        /// to resume.
        /// </summary>
        [EnumMember(Value = "NoOperation")]
        NoOperation = -1,
        [EnumMember(Value = "AutoUpdate")]
        AutoUpdate = 0,
        [EnumMember(Value = "RemindMeLater")]
        RemindMeLater = 1,
        [EnumMember(Value = "DeferAutoUpdate")]
        DeferAutoUpdate = 2,
        [EnumMember(Value = "ManualUpdate")]
        ManualUpdate = 3,
        [EnumMember(Value = "CliScan")]
        CliScan = 4,
        [EnumMember(Value = "Update")]
        Update = 5,
        [EnumMember(Value = "UpdateScan")]
        UpdateScan = 6,
        [EnumMember(Value = "Download")]
        Download = 7,
    }

    /// <summary>
    /// Stored in the Type property, and overwritten whenever an existing operation is reported
    /// again.
    /// </summary>
    [DataContract(Name = "InterruptionTypes")]
    [Serializable]
    public enum InterruptionTypes
    {

        [EnumMember(Value = "ServiceNotReady")]
        ServiceNotReady = 0,
        [EnumMember(Value = "ServiceRestartedOrCrashed")]
        ServiceRestartedOrCrashed = 1,
        [EnumMember(Value = "UserActivity")]
        UserActivity = 2,
        [EnumMember(Value = "SignificantActivity")]
        SignificantActivity = 3,
        [EnumMember(Value = "SystemInitiated")]
        SystemInitiated = 4
    }

    /// <summary>
    /// The request a suspended operation was started with, so that it can be resumed.
    /// </summary>
    [DataContract(Name = "SuspendedRequestType")]
    [Serializable]
    public enum SuspendedRequestType
    {
        [EnumMember(Value = "GetPdkUpdates")]
        GetPdkUpdates = 0,
        [EnumMember(Value = "DownloadUpdates")]
        DownloadUpdates = 1,
        [EnumMember(Value = "ApplyUpdates")]
        ApplyUpdates = 2,
        /// <summary>
        /// Apply is an alias with the same value as ApplyUpdates, so the two compare equal and a
        /// stored value cannot tell them apart. It has no EnumMember attribute of its own.
        /// </summary>
        Apply = ApplyUpdates,
        [EnumMember(Value = "UpdateOperation")]
        UpdateOperation = 3
    }
}
