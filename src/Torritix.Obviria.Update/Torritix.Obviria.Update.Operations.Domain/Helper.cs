using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// File checks of the catalog domain.
    /// </summary>
    internal static partial class Helper
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Helper));

        /// <summary>
        /// True when the downloaded file exists and is Torritix-signed; otherwise flags the scan result
        /// (CatalogNotSecure), deletes the file and returns false.
        /// </summary>
        public static bool IsFileDelligned(string path, ExtendedApplicableUpdatesData results, bool isRemote)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }

            if (VerificationWrapper.SafeIsTorritixSigned(path))
            {
                return true;
            }

            string warning = (isRemote ? "Downloaded" : "Local") + " file is not Torritix signed: " + path;
            _Logger.Warn(warning);
            results?.AddDiagnosticMessage(warning);
            results?.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogNotSecure);
            File.Delete(path);
            return false;
        }
    }
}
