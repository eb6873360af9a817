/*
 * Replaces plain password entries in a parameter dictionary with protected forms, changing the
 * dictionary in place. A SYSTEM_BIOSPASSWORD_SECURESTRING value is protected with RemoteSafeguard,
 * honoring the local flag, and moved to SYSTEM_BIOSPASSWORD. A BIOS_PASSWORD_BLOB_SECURESTRING
 * string becomes BIOS_PASSWORD_BLOB only when BIOS_PASSWORD_ENCRYPTION_KEY is also a string. Each
 * source key is removed only after its replacement has been written.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.UserSettings.Configuration.Security;
using Torritix.Obviria.Update;
using System.Collections.Generic;

namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy
{
    public class Encryption
    {
        public static void EncryptPasswords(Dictionary<string, object> extendedParameters, bool local = false)
        {
            if (ExtendedParameters.CheckIfValidExtendedParamAndValueExists("SYSTEM_BIOSPASSWORD_SECURESTRING",
                extendedParameters))
            {
                extendedParameters["SYSTEM_BIOSPASSWORD"] = RemoteSafeguard.Protect(
                    ExtendedParameters.GetValidExtendedParameter("SYSTEM_BIOSPASSWORD_SECURESTRING",
                        extendedParameters).ToString().ConvertStringToSecureString(), local);
                extendedParameters.Remove("SYSTEM_BIOSPASSWORD_SECURESTRING");
            }

            // If either value is absent or is not a string, the blob entry is left untouched.
            if (ExtendedParameters.GetValidExtendedParameter("BIOS_PASSWORD_BLOB_SECURESTRING",
                    extendedParameters) is string biosPassword)
            {
                if (ExtendedParameters.GetValidExtendedParameter("BIOS_PASSWORD_ENCRYPTION_KEY", extendedParameters) is
                    string biosPasswordEncryptionKey)
                {
                    extendedParameters["BIOS_PASSWORD_BLOB"] = BlobHelper.CreateBlob(biosPassword.ConvertStringToSecureString().ConvertSecureStringToString(), biosPasswordEncryptionKey);
                    extendedParameters.Remove("BIOS_PASSWORD_BLOB_SECURESTRING");
                }
            }
        }
    }
}
