using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Wraps a secret (BIOS password, web credential) in a blob keyed by a caller's key: AES-256-CBC with a key
    /// derived from the key text (SHA-256) and a random IV; the blob is Base64(IV + cipher text).
    /// </summary>
    public static class BlobHelper
    {
        public static string CreateBlob(string text, string key)
        {
            if (text == null)
            {
                return null;
            }
            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    var plain = Encoding.UTF8.GetBytes(text);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    output.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>The secret of a blob made by <see cref="CreateBlob"/> with the same key.</summary>
        public static string ConvertBlob(string blob, string key)
        {
            if (string.IsNullOrEmpty(blob))
            {
                return blob;
            }
            var data = Convert.FromBase64String(blob);
            using (var aes = CreateAes(key))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            }
            return aes;
        }
    }
}
