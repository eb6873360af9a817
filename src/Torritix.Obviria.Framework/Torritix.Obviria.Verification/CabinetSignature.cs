using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Mono.Security;
using Mono.Security.X509;

namespace Torritix.Obviria.Verification
{
    /// <summary>
    /// Authenticode signature of a cabinet (CAB) file, checked the way the deformatter checks a PE file
    /// (Mono's AuthenticodeDeformatter reads PE files only). A signed cabinet carries a 20 byte header reserve
    /// (00 00 10 00, offset and size of the signature); the signature (PKCS#7 SignedData with an
    /// SpcIndirectDataContent) is appended after the cabinet's data, and the signed digest covers the header but
    /// its reserved fields and the reserve's offset and size, then everything from the first folder entry up to the signature.
    /// Reason: as AuthenticodeDeformatter (0 valid, 1 unsigned, 2 hash mismatch, 3 bad signature, 6 root not trusted).
    /// </summary>
    internal sealed class CabinetSignature
    {
        #region Constants

        private const string SIGNED_DATA = "1.2.840.113549.1.7.2";
        private const string SPC_INDIRECT_DATA_CONTEXT = "1.3.6.1.4.1.311.2.1.4";
        private const string CONTENT_TYPE = "1.2.840.113549.1.9.3";
        private const string MESSAGE_DIGEST = "1.2.840.113549.1.9.4";

        private const int HEADER_SIZE = 36;
        private const int FLAG_RESERVE_PRESENT = 0x0004;
        private const int SIGNATURE_RESERVE_SIZE = 20;
        private const int SIGNED_DATA_START = HEADER_SIZE + 4 + SIGNATURE_RESERVE_SIZE;

        #endregion

        private CabinetSignature()
        {
        }

        public int Reason { get; private set; }

        public X509Certificate SigningCertificate { get; private set; }

        /// <summary>
        /// True when the file starts like a cabinet.
        /// </summary>
        public static bool IsCabinet(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var signature = new byte[4];
                return stream.Read(signature, 0, 4) == 4 && signature[0] == 'M' && signature[1] == 'S' && signature[2] == 'C' && signature[3] == 'F';
            }
        }

        /// <summary>
        /// Reads and checks the signature of the cabinet.
        /// </summary>
        public static CabinetSignature Check(string path)
        {
            var result = new CabinetSignature();
            result.Reason = result.Verify(File.ReadAllBytes(path));
            return result;
        }

        private int Verify(byte[] cabinet)
        {
            if (cabinet.Length < SIGNED_DATA_START ||
                (BitConverter.ToUInt16(cabinet, 30) & FLAG_RESERVE_PRESENT) == 0 ||
                BitConverter.ToUInt16(cabinet, 36) != SIGNATURE_RESERVE_SIZE ||
                BitConverter.ToUInt32(cabinet, 40) != 0x00100000)
            {
                return 1;
            }

            var signaturePosition = BitConverter.ToUInt32(cabinet, 44);
            var signatureLength = BitConverter.ToUInt32(cabinet, 48);
            if (signaturePosition < SIGNED_DATA_START || signaturePosition != BitConverter.ToUInt32(cabinet, 8) ||
                (long)signaturePosition + signatureLength != cabinet.Length)
            {
                // the signature must follow the cabinet's data (its declared size) and end the file
                return 2;
            }

            PKCS7.SignedData signedData;
            try
            {
                var contentInfo = new PKCS7.ContentInfo(cabinet.Skip((int)signaturePosition).Take((int)signatureLength).ToArray());
                if (contentInfo.ContentType != SIGNED_DATA)
                {
                    return 3;
                }

                signedData = new PKCS7.SignedData(contentInfo.Content);
            }
            catch (Exception)
            {
                return 3;
            }

            if (signedData.ContentInfo.ContentType != SPC_INDIRECT_DATA_CONTEXT)
            {
                return 3;
            }

            // SpcIndirectDataContent: data, DigestInfo (algorithm, digest of the file)
            var spcIndirectData = signedData.ContentInfo.Content[0];
            var digestInfo = spcIndirectData[1];
            var hashAlgorithm = CreateHashAlgorithm(ASN1Convert.ToOid(digestInfo[0][0]));
            if (hashAlgorithm == null)
            {
                return 3;
            }

            using (hashAlgorithm)
            {
                var fileDigest = ComputeDigest(hashAlgorithm, cabinet, (int)signaturePosition);
                if (!digestInfo[1].Value.SequenceEqual(fileDigest))
                {
                    return 2;
                }
            }

            return VerifySigner(signedData, spcIndirectData.Value);
        }

        private static string GetHashName(string oid)
        {
            switch (oid)
            {
                case "1.3.14.3.2.26":
                    return "SHA1";
                case "2.16.840.1.101.3.4.2.1":
                    return "SHA256";
                case "2.16.840.1.101.3.4.2.2":
                    return "SHA384";
                case "2.16.840.1.101.3.4.2.3":
                    return "SHA512";
                default:
                    return null;
            }
        }

        private static HashAlgorithm CreateHashAlgorithm(string oid)
        {
            var name = GetHashName(oid);
            return name == null ? null : HashAlgorithm.Create(name);
        }

        private static byte[] ComputeDigest(HashAlgorithm hashAlgorithm, byte[] cabinet, int signaturePosition)
        {
            // signature "MSCF"; reserved1 skipped; cbCabinet .. setID (8-33); iCabinet, cbCFHeader, cbCFFolder, cbCFData
            // and the reserve's magic, offset and size skipped (34-55); the reserve's last 4 bytes (56-59); then the
            // folder entries, file entries and data up to the signature
            hashAlgorithm.Initialize();
            hashAlgorithm.TransformBlock(cabinet, 0, 4, null, 0);
            hashAlgorithm.TransformBlock(cabinet, 8, 26, null, 0);
            hashAlgorithm.TransformBlock(cabinet, 56, 4, null, 0);
            hashAlgorithm.TransformFinalBlock(cabinet, SIGNED_DATA_START, signaturePosition - SIGNED_DATA_START);
            return hashAlgorithm.Hash;
        }

        private int VerifySigner(PKCS7.SignedData signedData, byte[] signedContent)
        {
            var signerInfo = signedData.SignerInfo;
            var signer = signedData.Certificates.Cast<X509Certificate>().FirstOrDefault(certificate =>
                certificate.IssuerName == signerInfo.IssuerName &&
                (certificate.SerialNumber.SequenceEqual(signerInfo.SerialNumber) ||
                 certificate.SerialNumber.Reverse().SequenceEqual(signerInfo.SerialNumber)));
            if (signer == null)
            {
                return 3;
            }

            SigningCertificate = signer;

            // the signed attributes name the content type and carry the digest of the content
            string contentType = null;
            byte[] messageDigest = null;
            foreach (ASN1 attribute in signerInfo.AuthenticatedAttributes)
            {
                switch (ASN1Convert.ToOid(attribute[0]))
                {
                    case CONTENT_TYPE:
                        contentType = ASN1Convert.ToOid(attribute[1][0]);
                        break;
                    case MESSAGE_DIGEST:
                        messageDigest = attribute[1][0].Value;
                        break;
                }
            }

            if (contentType != SPC_INDIRECT_DATA_CONTEXT || messageDigest == null)
            {
                return 3;
            }

            // (the signer info names its digest algorithm by OID)
            using (var hashAlgorithm = CreateHashAlgorithm(signerInfo.HashName))
            {
                if (hashAlgorithm == null || !hashAlgorithm.ComputeHash(signedContent).SequenceEqual(messageDigest))
                {
                    return 3;
                }

                // the signature over the signed attributes (DER, as a SET), with the signer's key
                var signedAttributes = new ASN1(0x31);
                foreach (ASN1 attribute in signerInfo.AuthenticatedAttributes)
                {
                    signedAttributes.Add(attribute);
                }

                var deformatter = new RSAPKCS1SignatureDeformatter(signer.RSA);
                deformatter.SetHashAlgorithm(GetHashName(signerInfo.HashName));
                if (!deformatter.VerifySignature(hashAlgorithm.ComputeHash(signedAttributes.GetBytes()), signerInfo.Signature))
                {
                    return 3;
                }
            }

            var chain = new X509Chain(signedData.Certificates);
            return chain.Build(signer) ? 0 : 6;
        }
    }
}
