using System;
using System.Security.Cryptography;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// The MD5 policy of CatalogDomain (the other half of the class is 020's Verification/CatalogDomain.cs).
    /// </summary>
    public partial class CatalogDomain
    {
        /// <summary>
        /// True unless the system allows only FIPS algorithms (MD5 is not one): then catalogs and packages with only
        /// an MD5 hash are not trusted. Determined once.
        /// </summary>
        public static bool IsMd5Supported()
        {
            if (_Md5Supported.HasValue)
            {
                return _Md5Supported.Value;
            }

            bool supported;
            try
            {
                supported = !CryptoConfig.AllowOnlyFipsAlgorithms;
                if (supported)
                {
                    using (var md5 = new MD5CryptoServiceProvider())
                    {
                        md5.ComputeHash(new byte[0]);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Thrown by the MD5 provider when the FIPS policy is enforced.
                supported = false;
            }

            _Md5Supported = supported;
            _Logger.Info($"MD5 supported: {supported}");
            return supported;
        }
    }
}
