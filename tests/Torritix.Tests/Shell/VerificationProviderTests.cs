using System.IO;
using System.Linq;
using Torritix.Obviria.Verification;
using Xunit;

namespace Torritix.Tests.Shell
{
    /// <summary>
    /// The signature rules modules and packages rest on: only a valid, unaltered signature chaining to a trusted
    /// root passes, and IsTorritixSigned also wants the maker as signer.
    /// </summary>
    public class VerificationProviderTests
    {
        [Fact]
        public void SignedByMakerPassesAndUnsignedAlteredOrOtherSignerAreRefused()
        {
            var folder = ShellTestFiles.NewFolder();
            var unsigned = ShellTestFiles.CompileTestModule(folder);
            var signed = Path.Combine(folder, "signed.dll");
            var other = Path.Combine(folder, "other.dll");
            var altered = Path.Combine(folder, "altered.dll");
            ShellTestFiles.Sign(unsigned, signed);
            ShellTestFiles.Sign(unsigned, other, byMaker: false);
            var bytes = File.ReadAllBytes(signed);
            bytes[bytes.Length / 3] ^= 0x5A;
            File.WriteAllBytes(altered, bytes);

            Assert.True(VerificationProvider.IsTorritixSigned(signed));
            Assert.True(VerificationProvider.IsSignedByValidCA(signed));

            Assert.False(VerificationProvider.IsTorritixSigned(unsigned));
            Assert.False(VerificationProvider.IsSignedByValidCA(unsigned));

            Assert.False(VerificationProvider.IsTorritixSigned(altered));
            Assert.False(VerificationProvider.IsSignedByValidCA(altered));

            Assert.False(VerificationProvider.IsTorritixSigned(other));
            Assert.True(VerificationProvider.IsSignedByValidCA(other));
        }

        [Fact]
        public void SignedCabinetPassesAndUnsignedAlteredOrExtendedCabinetsAreRefused()
        {
            var folder = ShellTestFiles.NewFolder();
            File.WriteAllText(Path.Combine(folder, "catalog.xml"), "<Manifest version=\"1\" />");
            var unsigned = Path.Combine(folder, "catalog.cab");
            ShellTestFiles.Run("gcab", $"-c -n \"{unsigned}\" \"{Path.Combine(folder, "catalog.xml")}\"");
            var signed = Path.Combine(folder, "signed.cab");
            var other = Path.Combine(folder, "other.cab");
            ShellTestFiles.Sign(unsigned, signed);
            ShellTestFiles.Sign(unsigned, other, byMaker: false);
            var bytes = File.ReadAllBytes(signed);
            var altered = Path.Combine(folder, "altered.cab");
            bytes[System.BitConverter.ToInt32(bytes, 8) - 1] ^= 0x01; // last byte of the cabinet's data
            File.WriteAllBytes(altered, bytes);
            var extended = Path.Combine(folder, "extended.cab");
            File.WriteAllBytes(extended, File.ReadAllBytes(signed).Concat(new byte[] { 1, 2, 3 }).ToArray());

            Assert.True(VerificationProvider.IsTorritixSigned(signed));
            Assert.False(VerificationProvider.IsTorritixSigned(unsigned));
            Assert.False(VerificationProvider.IsSignedByValidCA(unsigned));
            Assert.False(VerificationProvider.IsSignedByValidCA(altered));
            Assert.False(VerificationProvider.IsSignedByValidCA(extended));
            Assert.False(VerificationProvider.IsTorritixSigned(other));
            Assert.True(VerificationProvider.IsSignedByValidCA(other));
        }
    }
}
