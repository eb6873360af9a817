using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Obviria.UserSettings.Configuration.Utilities
{
    /// <summary>
    /// Helpers for the catalog locations of the settings: hosted (pre-signed, expiring) URLs and local file names.
    /// </summary>
    public static class UserSettingsHelperUtility
    {
        /// <summary>
        /// Whether the path is a hosted URL: http(s) with a pre-signed query that expires
        /// (an "se" (Azure SAS) or "Expires"/"X-Amz-Expires" (S3) parameter).
        /// </summary>
        public static bool CheckIfPathIsHostedURI(string path)
        {
            if (!Uri.TryCreate(path, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            {
                return false;
            }

            var names = ParseQuery(uri).Select(p => p.Item1);
            return names.Any(n => n.Equals("se", StringComparison.OrdinalIgnoreCase) || n.Equals("Expires", StringComparison.OrdinalIgnoreCase)
                                  || n.Equals("X-Amz-Expires", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// When a hosted URL expires (local time); DateTime.MinValue when it cannot be told.
        /// </summary>
        public static DateTime GetExpiryTimeOfHosteUrl(string path)
        {
            if (!Uri.TryCreate(path, UriKind.Absolute, out Uri uri))
            {
                return DateTime.MinValue;
            }

            var query = ParseQuery(uri).ToList();
            var se = query.FirstOrDefault(p => p.Item1.Equals("se", StringComparison.OrdinalIgnoreCase));
            if (se != null && DateTime.TryParse(se.Item2, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime utc))
            {
                return utc.ToLocalTime();
            }

            var expires = query.FirstOrDefault(p => p.Item1.Equals("Expires", StringComparison.OrdinalIgnoreCase));
            if (expires != null && long.TryParse(expires.Item2, out long seconds))
            {
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
            }

            var amzDate = query.FirstOrDefault(p => p.Item1.Equals("X-Amz-Date", StringComparison.OrdinalIgnoreCase));
            var amzExpires = query.FirstOrDefault(p => p.Item1.Equals("X-Amz-Expires", StringComparison.OrdinalIgnoreCase));
            if (amzDate != null && amzExpires != null && long.TryParse(amzExpires.Item2, out long validFor)
                && DateTime.TryParseExact(amzDate.Item2, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime signed))
            {
                return signed.AddSeconds(validFor).ToLocalTime();
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// A local file name for a catalog location: the SHA-256 of the location (without the query of a hosted URL,
        /// which changes with each signature) followed by the location's extension; null for an empty location.
        /// </summary>
        public static string GetFileNameFromString(string path, bool isHostedUri = false)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var location = path.Trim();
            if (isHostedUri && Uri.TryCreate(location, UriKind.Absolute, out Uri uri))
            {
                location = uri.GetLeftPart(UriPartial.Path);
            }

            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(location.ToLowerInvariant()));
                var extension = Path.GetExtension(location.Split('?')[0]);
                return string.Concat(hash.Select(b => b.ToString("x2"))) + extension;
            }
        }

        private static System.Collections.Generic.IEnumerable<Tuple<string, string>> ParseQuery(Uri uri)
        {
            return uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split(new[] { '=' }, 2))
                .Select(pair => Tuple.Create(Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : string.Empty));
        }
    }
}
