namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Hash algorithm of an update package, in ascending strength; the default (MD5) is what a catalog
    /// without a Cryptography node gives. The values are those of Torritix.Obviria.Verification.HashType.
    /// </summary>
    public enum HashAlgorithm
    {
        MD5 = 0,
        SHA1 = 1,
        SHA256 = 2,
        SHA384 = 3,
        SHA512 = 4
    }
}
