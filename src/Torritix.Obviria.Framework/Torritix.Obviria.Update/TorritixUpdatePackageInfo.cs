using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// An applicable update package as the scan reports it and download/apply take it back: identity, catalog
    /// metadata, where it is downloaded from and to, its hash, its dependencies and the system state it needs.
    /// Serialized by WCF (DataContract) and by Json.NET (the DataMember properties).
    /// </summary>
    [DataContract(Name = "TorritixUpdatePackageInfo")]
    [Serializable]
    public class TorritixUpdatePackageInfo
    {
        #region Constructors

        public TorritixUpdatePackageInfo() { }

        /// <summary>
        /// Creates the package info; the parameters after <paramref name="isvCertification"/> are optional.
        /// </summary>
        public TorritixUpdatePackageInfo(Guid packageGuid, string releaseId, string name, string vendorVersion, string torritixVersion,
            string releaseDate, Criticality criticality, ComponentType componentType, Category category,
            bool isInventoryComponent, bool isIsvLocked, Uri packageUri, string packagePath, long sizeOfExecutable,
            string hashValue, HashAlgorithm algorithmType, string description, UpdateDependency dependencies,
            bool hasDependency, bool isDependency, bool isDockUpdate, bool requiresReboot, Uri supportUrl,
            string matchedIcComponentId, string inventoryVersion, List<string> sharedModules, List<ISVCertification> isvCertification,
            Guid? pluginId = null, bool requiresPowerAdapter = false, BiosPasswordStatus hasBiosPassword = BiosPasswordStatus.NotDetermined,
            bool diagnostics = false, BitLockerProtection bitLockerStatus = BitLockerProtection.NotDetermined,
            CapsuleUpdate capsuleUpdate = CapsuleUpdate.NotDetermined, BypassPassword bypassPassword = BypassPassword.NotDetermined)
        {
            Identifier = packageGuid;
            ReleaseId = releaseId;
            Name = name;
            VendorVersion = vendorVersion;
            TorritixVersion = torritixVersion;
            ReleaseDate = releaseDate;
            Criticality = criticality;
            ComponentType = componentType;
            Category = category;
            IsInventoryComponent = isInventoryComponent;
            IsIsvLocked = isIsvLocked;
            DownloadUri = packageUri;
            File = packagePath;
            FileSize = sizeOfExecutable;
            HashValue = hashValue;
            HashAlgorithm = algorithmType;
            Description = description;
            Dependencies = dependencies;
            HasDependency = hasDependency;
            IsDependency = isDependency;
            IsDockUpdate = isDockUpdate;
            IsRebootRequiredToContinue = requiresReboot;
            ImportantInfoUrl = supportUrl;
            ComponentIdMatchingInventory = matchedIcComponentId;
            InventoryVersion = inventoryVersion;
            SharedModules = sharedModules;
            Certifications = isvCertification;
            PluginId = pluginId;
            IsPowerAdapterRequired = requiresPowerAdapter;
            HasBiosPassword = hasBiosPassword;
            Diagnostics = diagnostics;
            BitLockerStatus = bitLockerStatus;
            CapsuleUpdate = capsuleUpdate;
            BypassPassword = bypassPassword;
        }

        #endregion

        #region Properties

        [DataMember] public Guid Identifier { get; private set; }
        [DataMember] public string ReleaseId { get; private set; }
        [DataMember] public string Name { get; private set; }
        [DataMember] public string VendorVersion { get; private set; }
        [DataMember] public string TorritixVersion { get; private set; }
        [DataMember] public string ReleaseDate { get; private set; }
        [DataMember] public Criticality Criticality { get; private set; }
        [DataMember] public ComponentType ComponentType { get; private set; }
        [DataMember] public Category Category { get; private set; }
        [DataMember] public bool IsInventoryComponent { get; private set; }
        [DataMember] public bool IsIsvLocked { get; private set; }
        /// <summary>Where the package is downloaded from (base location + catalog path).</summary>
        [DataMember] public Uri DownloadUri { get; private set; }
        /// <summary>The package path: catalog-relative after a scan, the local file after a download.</summary>
        [DataMember] public string File { get; private set; }
        [DataMember] public long FileSize { get; private set; }
        [DataMember] public string HashValue { get; private set; }
        [DataMember] public HashAlgorithm HashAlgorithm { get; private set; }
        [DataMember] public string Description { get; private set; }
        [DataMember] public UpdateDependency Dependencies { get; private set; }
        [DataMember] public bool HasDependency { get; private set; }
        [DataMember] public bool IsDependency { get; private set; }
        [DataMember] public bool IsDockUpdate { get; private set; }
        [DataMember] public bool IsRebootRequiredToContinue { get; private set; }
        [DataMember] public Uri ImportantInfoUrl { get; private set; }
        [DataMember] public string ComponentIdMatchingInventory { get; private set; }
        [DataMember] public string InventoryVersion { get; private set; }
        [DataMember] public List<string> SharedModules { get; private set; }
        [DataMember] public List<ISVCertification> Certifications { get; private set; }
        [DataMember] public Guid? PluginId { get; private set; }
        [DataMember] public bool IsPowerAdapterRequired { get; private set; }
        [DataMember] public BiosPasswordStatus HasBiosPassword { get; private set; }
        [DataMember] public bool Diagnostics { get; private set; }
        [DataMember] public BitLockerProtection BitLockerStatus { get; private set; }
        [DataMember] public CapsuleUpdate CapsuleUpdate { get; private set; }
        [DataMember] public BypassPassword BypassPassword { get; private set; }
        /// <summary>Set by the install when BitLocker was suspended for this (BIOS) package.</summary>
        [DataMember] public bool IsBitLockerSuspended { get; set; }
        /// <summary>Install order among packages installed together (lower first, then by release ID); 0 unless set.</summary>
        [DataMember] public int SortOrder { get; set; }

        #endregion

        #region Equality

        /// <summary>
        /// Combines the hash codes of the values (null counts as 0) in order.
        /// </summary>
        public static int CombineHashCode(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (var value in values ?? new object[0])
                {
                    hash = hash * 31 + (value?.GetHashCode() ?? 0);
                }
                return hash;
            }
        }

        /// <summary>
        /// Two package infos are the same update when identity, version, source, file and hash are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is TorritixUpdatePackageInfo other
                && Identifier == other.Identifier
                && string.Equals(ReleaseId, other.ReleaseId, StringComparison.OrdinalIgnoreCase)
                && VendorVersion == other.VendorVersion
                && Equals(DownloadUri, other.DownloadUri)
                && File == other.File
                && string.Equals(HashValue, other.HashValue, StringComparison.OrdinalIgnoreCase)
                && HashAlgorithm == other.HashAlgorithm
                && PluginId == other.PluginId;
        }

        public override int GetHashCode()
        {
            return CombineHashCode(Identifier, ReleaseId?.ToUpperInvariant(), VendorVersion, File);
        }

        public override string ToString()
        {
            return $"{ReleaseId} {Name} {VendorVersion}";
        }

        #endregion
    }
}
