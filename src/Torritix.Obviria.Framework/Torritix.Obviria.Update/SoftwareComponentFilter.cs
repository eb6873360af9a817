using System;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The view of an update package a client's scan filter (Expression&lt;Predicate&lt;SoftwareComponentFilter&gt;&gt;,
    /// sent as a Serialize.Linq ExpressionNode) is evaluated against.
    /// </summary>
    public class SoftwareComponentFilter
    {
        public SoftwareComponentFilter() { }

        public SoftwareComponentFilter(TorritixUpdatePackageInfo update)
        {
            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }
            ReleaseId = update.ReleaseId;
            Name = update.Name;
            ComponentType = update.ComponentType?.Value;
            Category = update.Category?.Value;
            Criticality = update.Criticality;
            IsIsvLocked = update.IsIsvLocked;
            IsInventoryComponent = update.IsInventoryComponent;
            IsDockUpdate = update.IsDockUpdate;
            IsRebootRequiredToContinue = update.IsRebootRequiredToContinue;
            VendorVersion = update.VendorVersion;
        }

        public string ReleaseId { get; set; }
        public string Name { get; set; }
        /// <summary>The catalog value of the component type (e.g. "BIOS", "DRVR").</summary>
        public string ComponentType { get; set; }
        /// <summary>The catalog value of the category (e.g. "BI", "AU").</summary>
        public string Category { get; set; }
        public Criticality Criticality { get; set; }
        public bool IsIsvLocked { get; set; }
        public bool IsInventoryComponent { get; set; }
        public bool IsDockUpdate { get; set; }
        public bool IsRebootRequiredToContinue { get; set; }
        public string VendorVersion { get; set; }
    }
}
