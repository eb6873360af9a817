namespace Torritix.Obviria.Update.Plugin
{
    using Torritix.Obviria.FrameworkCore.Collections;
    using Torritix.Obviria.Update.Custom;
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using HashAlgorithmName = Torritix.Obviria.Update.Custom.HashAlgorithmName;

    /// <summary>
    /// Provides extension methods for <see cref="ResponseItemInfo" /> instances.
    /// </summary>
    static class ResponseItemInfoEx
    {
        #region Members

        /// <summary>
        /// Determines whether or not the specified file path name starts with the specified update plugin context download folder.
        /// </summary>
        ///
        /// <param name="context">The update plugin context to use in determining validity.</param>
        /// <param name="filePathName">The file path name to validate.</param>
        ///
        /// <returns>true if the file path name starts with the update plugin context download folder; otherwise false.</returns>
        public static Boolean IsValid(IUpdatePluginContext context, String filePathName)
        {
            return Operations.PackageInfoComparer.IsInsideFolder(context.DownloadPath, Path.GetFullPath(filePathName));
        }

        /// <summary>
        /// Creates a <see cref="ResponseItemInfo" /> instance from the supplied unique identifier, file path name and hash information about the request.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The file path name is validated as a child of the plugin's download folder, otherwise the output <see cref="ResponseState" /> is set to a failure state.
        /// </para>
        /// <para>
        /// The optional hash algorithm name and value are based on an alleged compressed or uncompressed file only (not the contents of a compressed file).
        /// The supplied file path name is hashed using the specified algorithm name, the hash value (if any) is compared to the computed hash value, then the output <see cref="ResponseState" />
        /// is set to ResponseState.HashMismatch if they don't match.
        /// </para>
        /// </remarks>
        ///
        /// <param name="context">The update plugin context to use for validating the file path name.</param>
        /// <param name="uniqueID">The unique identifier to store for the desired response.</param>
        /// <param name="filePathName">The file path name to store for the desired response.</param>
        /// <param name="responseState">The intial <see cref="ResponseState" /> output value, where the file/hash can still be found invalid.</param>
        /// <param name="hash">The hash algorithm name and value to confirm for the output <see cref="ResponseState" />.</param>
        ///
        /// <returns>A <see cref="ResponseItemInfo" /> instance validated against the download folder and the optional hash.</returns>
        public static ResponseItemInfo Create(IUpdatePluginContext context, Guid uniqueID, String filePathName, ResponseState responseState, Hash hash)
        {
            if (!IsValid(context, filePathName))
            {
                responseState = ResponseState.Failure; // not a file we'll accept
            }
            else if ((hash != null) && (responseState == ResponseState.Success))
            {
                HashAlgorithm hashAlgorithm;

                switch (hash.AlgorithmName)
                {
                    case HashAlgorithmName.MD5:
                        hashAlgorithm = MD5.Create();
                        break;

                    case HashAlgorithmName.SHA1:
                        hashAlgorithm = SHA1.Create();
                        break;

                    case HashAlgorithmName.SHA256:
                        hashAlgorithm = SHA256.Create();
                        break;

                    case HashAlgorithmName.SHA384:
                        hashAlgorithm = SHA384.Create();
                        break;

                    case HashAlgorithmName.SHA512:
                        hashAlgorithm = SHA512.Create();
                        break;

                    default:
                        hashAlgorithm = null; // treated as validated
                        break;
                }

                if (hashAlgorithm != null)
                {
                    using (hashAlgorithm)
                    {
                        using (var fileStream = File.Open(filePathName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            var hashValue = hashAlgorithm.ComputeHash(fileStream);

                            if (ArrayEx.Compare(hash.Data, hashValue) != 0)
                            {
                                responseState = ResponseState.HashMismatch;
                            }
                        }
                    }
                }
            }

            return new ResponseItemInfo(uniqueID, filePathName, responseState);
        }

        #endregion
    }
}
