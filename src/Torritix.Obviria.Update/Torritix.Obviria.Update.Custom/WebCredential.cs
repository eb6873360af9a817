using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates blobbed authentication credentials, and provides clear access to those credentials.
    /// </summary>
    public sealed class WebCredential : MarshalByRefObject
    {
        /// <summary>
        /// The same key is used for every conversion of both fields, so values built with a
        /// different key will not read back correctly.
        /// </summary>
        private const string BLOB_KEY = "BLOB_KEY_PLACEHOLDER";
        /// <summary>
        /// Only the blobbed forms are stored. UserName and Credential call BlobHelper.ConvertBlob
        /// on every read and keep no plain value in a field.
        /// </summary>
        private readonly string _EncryptedUserName;
        private readonly string _EncryptedCredential;

        /// <summary>
        /// Gets the authentication user name.
        /// </summary>
        /// <value>The unblobbed user name.</value>
        public string UserName { get { return BlobHelper.ConvertBlob(_EncryptedUserName, BLOB_KEY); } }

        /// <summary>
        /// Gets the authentication credential, such as a password or token.
        /// </summary>
        /// <value>The unblobbed credential.</value>
        public string Credential { get { return BlobHelper.ConvertBlob(_EncryptedCredential, BLOB_KEY); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebCredential"/> class.
        /// </summary>
        /// <param name="encryptedUserName">Encrypted user name.</param>
        /// <param name="encryptedCredential">Encrypted credential.</param>
        /// <exception cref="ArgumentNullException"><paramref name="encryptedUserName"/> or <paramref name="encryptedCredential"/> is <see langword="null" />.</exception>
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings")]
        public WebCredential(string encryptedUserName, string encryptedCredential)
        {
            // Both values are checked together, and the exception names both parameters because it
            // does not say which one was null.
            if (encryptedUserName == null || encryptedCredential == null)
            {
                throw new ArgumentNullException(nameof(encryptedUserName) + " or " + nameof(encryptedCredential));
            }
            _EncryptedUserName = encryptedUserName;
            _EncryptedCredential = encryptedCredential;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebCredential" /> class as a copy of the specified
        /// object.
        /// </summary>
        /// <param name="webCredential">The web credential object to copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="webCredential"/> is <see langword="null" />.</exception>
        public WebCredential(WebCredential webCredential)
        {
            if (webCredential == null)
            {
                throw new ArgumentNullException(nameof(webCredential));
            }
            // The copy takes the blobbed strings as they are; no conversion happens while copying.
            _EncryptedUserName = webCredential._EncryptedUserName;
            _EncryptedCredential = webCredential._EncryptedCredential;
        }
    }
}
