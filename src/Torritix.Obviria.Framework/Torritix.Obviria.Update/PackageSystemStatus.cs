using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Whether a BIOS (admin) password is set, for BIOS and firmware packages.
    /// </summary>
    [DataContract(Name = "BiosPasswordStatus")]
    public enum BiosPasswordStatus
    {
        [EnumMember] NotDetermined = 0,
        [EnumMember] NotApplicable = 1,
        [EnumMember] NotSet = 2,
        [EnumMember] Yes = 3,
        [EnumMember] NO_PASSWORD = 4
    }

    /// <summary>
    /// BitLocker protection of the OS volumes, for BIOS and firmware packages.
    /// </summary>
    [DataContract(Name = "BitLockerProtection")]
    public enum BitLockerProtection
    {
        [EnumMember] NotDetermined = 0,
        [EnumMember] NotApplicable = 1,
        [EnumMember] Off = 2,
        [EnumMember] On = 3,
        [EnumMember] State_undetermined = 4
    }

    /// <summary>
    /// Whether the platform accepts UEFI capsule firmware updates.
    /// </summary>
    [DataContract(Name = "CapsuleUpdate")]
    public enum CapsuleUpdate
    {
        [EnumMember] NotDetermined = 0,
        [EnumMember] Disabled = 1,
        [EnumMember] Enabled = 2
    }

    /// <summary>
    /// Whether the platform lets an update bypass the BIOS admin password.
    /// </summary>
    [DataContract(Name = "BypassPassword")]
    public enum BypassPassword
    {
        [EnumMember] NotDetermined = 0,
        [EnumMember] Disabled = 1,
        [EnumMember] Enabled = 2
    }
}
