using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Result of a scan: the applicable update packages.
    /// </summary>
    [DataContract(Name = "ApplicableUpdatesData")]
    [Serializable]
    public class ApplicableUpdatesData : OperationResult
    {
        public ApplicableUpdatesData() { }

        public ApplicableUpdatesData(List<TorritixUpdatePackageInfo> pdkUpdates)
        {
            PdkUpdates = pdkUpdates;
        }

        [DataMember(Name = "PdkUpdates")]
        public List<TorritixUpdatePackageInfo> PdkUpdates { get; set; }
    }

    /// <summary>
    /// Result of an ISV scan: the devices with ISV-certified updates.
    /// </summary>
    [DataContract(Name = "ApplicableIsvUpdatesData")]
    [Serializable]
    public class ApplicableIsvUpdatesData : OperationResult
    {
        public ApplicableIsvUpdatesData() { }

        public ApplicableIsvUpdatesData(List<IsvDevice> isvUpdates)
        {
            IsvUpdates = isvUpdates;
        }

        [DataMember(Name = "IsvUpdates")]
        public List<IsvDevice> IsvUpdates { get; set; }
    }

    /// <summary>
    /// Result of IsTorritixCatalogSupported.
    /// </summary>
    [DataContract(Name = "IsTorritixCatalogSupportedResult")]
    [Serializable]
    public class IsTorritixCatalogSupportedResult : OperationResult
    {
        public IsTorritixCatalogSupportedResult() { }

        public IsTorritixCatalogSupportedResult(bool isSupported)
        {
            IsSupported = isSupported;
        }

        [DataMember(Name = "IsSupported")]
        public bool IsSupported { get; set; }
    }

    /// <summary>
    /// Result of GetInventoryData: the system inventory.
    /// </summary>
    [DataContract(Name = "InventoryData")]
    [Serializable]
    public class InventoryData : OperationResult
    {
        public InventoryData() { }

        public InventoryData(Inventory inventory)
        {
            Inventory = inventory;
        }

        [DataMember(Name = "Inventory")]
        public Inventory Inventory { get; set; }
    }
}
