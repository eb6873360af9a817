using Torritix.Obviria.Update;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.InterruptOperations
{
    [Serializable]
    [DataContract(Name = "InterruptedOperationsInfo")]
    public class InterruptedOperationsInfo
    {
        [DataMember(Name = "Operation")]
        public InterruptedOperationsTypes Operation { get; set; }
        [DataMember(Name = "Type")]
        public InterruptionTypes Type { get; set; }
        [DataMember(Name = "InterruptedUpdates")]
        public List<TorritixUpdatePackageInfo> InterruptedUpdates { get; set; }
        [DataMember(Name = "CatalogSource")]
        public string CatalogSource { get; set; }

    }

    [DataContract(Name = "InterruptedOperationsTypes")]
    [Serializable]
    public enum InterruptedOperationsTypes
    {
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
    }

    [DataContract(Name = "InterruptionTypes")]
    [Serializable]
    public enum InterruptionTypes
    {

        [EnumMember(Value = "ServiceNotReady")]
        ServiceNotReady = 0,
        [EnumMember(Value = "ServiceRestartedOrCrashed")]
        ServiceRestartedOrCrashed = 1
    }
}
