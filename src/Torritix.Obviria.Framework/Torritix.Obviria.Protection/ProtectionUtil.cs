namespace Torritix.Obviria.Protection
{
    using System;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    ///   Helper methods to decrypt credentials
    /// </summary>
    public static class ProtectionUtil
    {
        /// <summary>
        ///   Unprotects the given encrypted value and returns it in the form of a secure string
        /// </summary>
        /// <param name="protectedValue"> The value in base64 encoded encrypted binary data passed in as a string </param>
        /// <returns> The unprotected studd in the form of a securestring so that the caller can decide what to do with it instead of managing it here. </returns>
        public static SecureString Unprotect(string protectedValue)
        {
            // Stays null for null or empty input and for failed decryption, so the method then
            // returns an empty SecureString rather than null.
            byte[] bytesData = null;

            if (!string.IsNullOrEmpty(protectedValue))
            {
                // Byte to use as entropy
                byte[] entropy = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                // CurrentUser scope means only the same Windows user account can decrypt. Only
                // CryptographicException is caught; a FormatException from malformed base64
                // reaches the caller.
                try
                {
                    // If the following code fails then what we need to do is to simply return an empty string
                    // Let the caller handle the problems when trying to connect to the service as a result of this call returning an empty string
                    bytesData = ProtectedData.Unprotect(Convert.FromBase64String(protectedValue), entropy, DataProtectionScope.CurrentUser);
                }
                catch (CryptographicException)
                {
                }
                finally
                {
                    // Clear the entropy byte array
                    Array.Clear(entropy, 0, entropy.Length);
                }
            }

            // Return the secure string
            SecureString finalPassword = new SecureString();

            if (bytesData != null && bytesData.Length != 0)
            {
                Decoder decoder = Encoding.UTF8.GetDecoder();
                int byteCount = bytesData.Length;
                // The char count can be smaller than the byte count: "é" is 2 UTF-8 bytes but 1
                // char.
                int charCount = decoder.GetCharCount(bytesData, 0, byteCount);

                char[] charData = new char[charCount];
                decoder.GetChars(bytesData, 0, byteCount, charData, 0);

                // Plaintext bytes are wiped as soon as they are decoded.
                Array.Clear(bytesData, 0, byteCount);

                foreach (char c in charData)
                {
                    finalPassword.AppendChar(c);
                }

                // Clear the password from memory
                Array.Clear(charData, 0, charCount);
            }

            // Never null; the caller owns and disposes it.
            return finalPassword;
        }
    }
}
