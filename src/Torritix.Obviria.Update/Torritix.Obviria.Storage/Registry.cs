using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Obviria.Storage
{
    /// <summary>
    /// Hashes of the catalogs registered in the settings (CustomCatalogPaths), compared by CatalogDomain with the
    /// hashes stored when the catalogs were registered.
    /// </summary>
    public static class Registry
    {
        /// <summary>
        /// SHA-256 (upper-case hex) of each registered catalog that is a local file; others are left out.
        /// </summary>
        public static Dictionary<string, string> CalculateHash(string[] catalogPaths)
        {
            var hashes = new Dictionary<string, string>();
            foreach (var path in catalogPaths ?? new string[0])
            {
                try
                {
                    if (!Uri.TryCreate(path, UriKind.Absolute, out var uri) || !uri.IsFile || !File.Exists(uri.LocalPath))
                    {
                        continue;
                    }
                    using (var sha = SHA256.Create())
                    using (var stream = File.OpenRead(uri.LocalPath))
                    {
                        hashes[path] = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                    }
                }
                catch (IOException)
                {
                    // An unreadable catalog has no hash: it is refused as not matching.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return hashes;
        }
    }
}
