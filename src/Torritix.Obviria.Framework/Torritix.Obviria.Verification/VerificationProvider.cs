using System;
using System.IO;
using System.Linq;
using Mono.Security;
using Mono.Security.Authenticode;
using Mono.Security.X509;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Verification
{
    /// <summary>
    /// Checks Authenticode signatures of files (PE by Mono's AuthenticodeDeformatter, CAB by <see cref="CabinetSignature"/>):
    /// the signature must be valid, the file's hash must match
    /// the signed one and the signing certificate must chain to a trusted root. IsTorritixSigned also requires the
    /// signer to be the maker.
    /// </summary>
    public static partial class VerificationProvider
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(VerificationProvider));

        /// <summary>
        /// Name of the maker as it stands in the subject (CN or O) of its code-signing certificates.
        /// </summary>
        public const string TORRITIX_SIGNER_NAME = "Torritix Inc.";

        #endregion

        #region Methods

        /// <summary>
        /// True when the file carries a valid Authenticode signature of the maker that chains to a trusted root.
        /// </summary>
        public static bool IsTorritixSigned(string path)
        {
            var signer = GetValidSignature(path);
            if (signer == null)
            {
                return false;
            }

            var subject = signer.SubjectName;
            if (!IsMaker(signer.GetSubjectName()))
            {
                _Logger.Warn($"'{path}' is signed by '{subject}', not by {TORRITIX_SIGNER_NAME}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the file carries a valid Authenticode signature that chains to a trusted root, whoever signed it.
        /// </summary>
        public static bool IsSignedByValidCA(string path)
        {
            return GetValidSignature(path) != null;
        }

        private static X509Certificate GetValidSignature(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File to verify not found", path);
            }

            int reason;
            X509Certificate signer;
            if (CabinetSignature.IsCabinet(path))
            {
                var cabinet = CabinetSignature.Check(path);
                reason = cabinet.Reason;
                signer = cabinet.SigningCertificate;
            }
            else
            {
                var deformatter = new AuthenticodeDeformatter(path);
                reason = deformatter.Reason;
                signer = deformatter.SigningCertificate;
            }

            // Reason 0: valid signature, matching hash, chain to a trusted root
            // (1 unsigned, 2 altered file, 3-5 bad signature or certificate, 6 root not trusted, 7 time stamp not valid)
            if (reason != 0 || signer == null)
            {
                _Logger.Warn($"'{path}' has no valid signature (reason {reason})");
                return null;
            }

            return signer;
        }

        private static bool IsMaker(ASN1 subject)
        {
            if (subject == null)
            {
                return false;
            }

            // Each relative name of the subject on its own, unquoted: a comma or a quote inside a value starts no other name
            return Enumerable.Range(0, subject.Count)
                          .Select(index =>
                          {
                              var name = new ASN1(0x30);
                              name.Add(subject[index]);
                              return X501.ToString(name, false, ",", false);
                          })
                          .Select(part => part.Split(new[] { '=' }, 2))
                          .Where(pair => pair.Length == 2)
                          .Any(pair => (pair[0] == "CN" || pair[0] == "O") &&
                                       string.Equals(pair[1], TORRITIX_SIGNER_NAME, StringComparison.Ordinal));
        }

        #endregion
    }
}
