using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Obviria.UserSettings.Configuration.Security
{
    /// <summary>
    /// Protects secrets (BIOS and proxy passwords) that a client hands to the service: DPAPI with the entropy
    /// Torritix.Obviria.Protection.ProtectionUtil.Unprotect expects, as base64. Under Mono DPAPI is Mono's managed
    /// keystore of the current user.
    /// </summary>
    public static class RemoteSafeguard
    {
        /// <summary>
        /// Starts a use of the safeguard (the settings dialog); DPAPI needs nothing set up.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// Ends a use started by <see cref="Init"/>.
        /// </summary>
        public static void Dispose()
        {
        }

        /// <summary>
        /// Protects a secret; an empty or null secret gives an empty string.
        /// </summary>
        /// <param name="secret">the secret</param>
        /// <param name="local">true when the secret is kept on this machine (the settings), false when it travels to the service</param>
        public static string Protect(SecureString secret, bool local = false)
        {
            if (secret == null || secret.Length == 0)
            {
                return string.Empty;
            }

            IntPtr pointer = IntPtr.Zero;
            byte[] plain = null;
            var entropy = new byte[16];
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(secret);
                plain = Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(pointer, secret.Length));
                return Convert.ToBase64String(ProtectedData.Protect(plain, entropy, DataProtectionScope.CurrentUser));
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }

                if (plain != null)
                {
                    Array.Clear(plain, 0, plain.Length);
                }
            }
        }
    }
}
