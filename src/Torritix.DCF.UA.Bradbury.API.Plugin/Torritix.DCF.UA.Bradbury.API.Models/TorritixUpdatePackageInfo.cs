using System;
using System.Collections.Generic;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// One update package (mirror of Torritix.Obviria.Update.TorritixUpdatePackageInfo, mapped by JSON both ways: a package
    /// a scan returned goes back unchanged to download and apply).
    /// </summary>
    public class TorritixUpdatePackageInfo
    {
        public Guid Identifier { get; set; }

        public string ReleaseId { get; set; }

        public string Name { get; set; }

        public string VendorVersion { get; set; }

        public string TorritixVersion { get; set; }

        public string ReleaseDate { get; set; }

        public Criticality Criticality { get; set; }

        public ComponentType ComponentType { get; set; }

        public Category Category { get; set; }

        public bool IsInventoryComponent { get; set; }

        public bool IsIsvLocked { get; set; }

        public Uri DownloadUri { get; set; }

        public string File { get; set; }

        public long FileSize { get; set; }

        public string HashValue { get; set; }

        public HashAlgorithm HashAlgorithm { get; set; }

        public string Description { get; set; }

        public UpdateDependency Dependencies { get; set; }

        public bool HasDependency { get; set; }

        public bool IsDependency { get; set; }

        public bool IsDockUpdate { get; set; }

        public bool IsRebootRequiredToContinue { get; set; }

        public Uri ImportantInfoUrl { get; set; }

        public string ComponentIdMatchingInventory { get; set; }

        public string InventoryVersion { get; set; }

        public List<string> SharedModules { get; set; }

        public List<IsvCertification> Certifications { get; set; }

        public Guid? PluginId { get; set; }

        public bool IsPowerAdapterRequired { get; set; }

        public BiosPasswordStatus HasBiosPassword { get; set; }

        public bool Diagnostics { get; set; }

        public BitLockerProtection BitLockerStatus { get; set; }

        public CapsuleUpdate CapsuleUpdate { get; set; }

        public BypassPassword BypassPassword { get; set; }
    }

    /// <summary>Type of a component: Value is the catalog's code (BIOS, DRVR, FRMW, APAC), Name its display name.</summary>
    public class ComponentType
    {
        public string Value { get; set; }

        public string Name { get; set; }
    }

    /// <summary>Category of a component: Value is the catalog's code, Name its display name.</summary>
    public class Category
    {
        public string Value { get; set; }

        public string Name { get; set; }
    }

    public enum Criticality
    {
        Recommended = 1,
        Urgent = 2,
        Optional = 3,
        Security = 4
    }

    public enum HashAlgorithm
    {
        MD5 = 0,
        SHA1 = 1,
        SHA256 = 2,
        SHA384 = 3,
        SHA512 = 4
    }

    public enum BiosPasswordStatus
    {
        NotDetermined = 0,
        NotApplicable = 1,
        NotSet = 2,
        Yes = 3,
        NO_PASSWORD = 4
    }

    public enum BitLockerProtection
    {
        NotDetermined = 0,
        NotApplicable = 1,
        Off = 2,
        On = 3,
        State_undetermined = 4
    }

    public enum CapsuleUpdate
    {
        NotDetermined = 0,
        Disabled = 1,
        Enabled = 2
    }

    public enum BypassPassword
    {
        NotDetermined = 0,
        Disabled = 1,
        Enabled = 2
    }
}
