using System;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Obviria.Verification
{
    /// <summary>
    /// Hash algorithms a catalog or manifest names, in ascending strength (code picks the strongest by value).
    /// Md5 and Sha256 are the names some callers use (they stand where Enum.ToString still gives MD5 and SHA256).
    /// </summary>
    public enum HashType
    {
        Md5 = MD5,
        MD5 = 0,
        SHA1 = 1,
        SHA256 = 2,
        Sha256 = SHA256,
        SHA384 = 3,
        SHA512 = 4
    }

    /// <summary>
    /// File hash verification (the signature checks are in the shell's part of this class).
    /// </summary>
    public static partial class VerificationProvider
    {
        /// <summary>
        /// True when the file exists and its hash with <paramref name="hashType"/> equals <paramref name="expectedHash"/>
        /// (hexadecimal, case and separators ignored, or Base64).
        /// </summary>
        public static bool VerifyHash(string filePath, string expectedHash, HashType hashType)
        {
            if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrWhiteSpace(expectedHash) || !File.Exists(filePath))
            {
                return false;
            }

            byte[] actual;
            using (var algorithm = CreateAlgorithm(hashType))
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                actual = algorithm.ComputeHash(stream);
            }

            var hex = BitConverter.ToString(actual).Replace("-", string.Empty);
            var expected = expectedHash.Trim().Replace("-", string.Empty).Replace(" ", string.Empty);
            if (string.Equals(hex, expected, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return string.Equals(Convert.ToBase64String(actual), expectedHash.Trim(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Verifies with the package's hash algorithm (same values as <see cref="HashType"/>).
        /// </summary>
        public static bool VerifyHash(string filePath, string expectedHash, Torritix.Obviria.Update.HashAlgorithm hashAlgorithm)
        {
            return VerifyHash(filePath, expectedHash, (HashType)(int)hashAlgorithm);
        }

        private static System.Security.Cryptography.HashAlgorithm CreateAlgorithm(HashType hashType)
        {
            switch (hashType)
            {
                case HashType.MD5: return MD5.Create();
                case HashType.SHA1: return SHA1.Create();
                case HashType.SHA256: return SHA256.Create();
                case HashType.SHA384: return SHA384.Create();
                case HashType.SHA512: return SHA512.Create();
                default: throw new ArgumentOutOfRangeException(nameof(hashType), hashType, "Unknown hash type");
            }
        }
    }
}
