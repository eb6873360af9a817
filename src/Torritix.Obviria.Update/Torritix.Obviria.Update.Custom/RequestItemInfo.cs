using System;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates information about a single request item.
    /// </summary>
    public sealed class RequestItemInfo : MarshalByRefObject
    {
        /// <summary>
        /// Gets the unique identifier corresponding to both this request and the response.
        /// </summary>
        /// <value>The unique identifier.</value>
        public Guid UniqueID { get; }

        /// <summary>
        /// Gets the request URI.
        /// </summary>
        /// <value>The request URI.</value>
        public Uri RequestUri { get; }

        /// <summary>
        /// Gets the relative path and file name where the requested file is to be saved on the host.
        /// </summary>
        /// <value>The relative path and file name.</value>
        /// <remarks><para>For security, this path is relative to the root directory, and is restricted to this and down directories.</para>
        /// <para>In practice, this is just a file name, or can optionally include a relative directory path.</para></remarks>
        public string FilePathName { get; }

        /// <summary>
        /// Gets the web credential, used to lookup credential from a list.
        /// </summary>
        /// <value>The web credential.</value>
        public WebCredential Credential { get; }

        /// <summary>
        /// Gets the request hash. If present, may be used by the Host to validate that there was no corruption.
        /// </summary>
        /// <value>The hash.</value>
        public Hash Hash { get; }

        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        /// <value>The size of the file.</value>
        public long FileSize { get; }

        /// <summary>
        /// Gets the request file metadata derived from an enumeration.
        /// </summary>
        public IRequestMetadata Metadata { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestItemInfo"/> class.
        /// </summary>
        /// <param name="requestUri">The request URI.</param>
        /// <param name="filePathName">The relative directory and file name.</param>
        /// <param name="credential">The request credential.</param>
        /// <param name="hash">The request hash. If present, may be used by the Host to validate that there was no corruption.</param>
        /// <param name="metadata">The request file metadata derived from an enumeration.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestUri"/> or <paramref name="filePathName"/> is <see langword="null"/></exception>
        public RequestItemInfo(Uri requestUri, string filePathName, WebCredential credential = null, Hash hash = null, IRequestMetadata metadata = null)
        {
            // Each new request item gets its own identifier. ToResponseItemInfo hands this same
            // value to the response, which is how the two are paired.
            UniqueID = Guid.NewGuid();
            RequestUri = requestUri ?? throw new ArgumentNullException(nameof(requestUri));
            // Only null is rejected; an empty string passes.
            FilePathName = filePathName ?? throw new ArgumentNullException(nameof(filePathName));
            Credential = credential;
            Hash = hash;
            Metadata = metadata;
            // This overload always leaves FileSize at 0, so a size can only be set through the
            // overload that takes fileSize.
            FileSize = 0L;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestItemInfo"/> class.
        /// </summary>
        /// <param name="requestUri">The request URI.</param>
        /// <param name="filePathName">The relative directory and file name.</param>
        /// <param name="credential">The request credential.</param>
        /// <param name="hash">The request hash. If present, may be used by the Host to validate that there was no corruption.</param>
        /// <param name="metadata">The request file metadata derived from an enumeration.</param>
        /// <param name="fileSize">The size of the file.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestUri"/> or <paramref name="filePathName"/> is <see langword="null"/></exception>
        public RequestItemInfo(Uri requestUri, string filePathName, WebCredential credential = null, Hash hash = null, IRequestMetadata metadata = null, long fileSize = 0L)
        {
            // Same rules as the overload above: a new identifier, and a required URI and path.
            UniqueID = Guid.NewGuid();
            RequestUri = requestUri ?? throw new ArgumentNullException(nameof(requestUri));
            FilePathName = filePathName ?? throw new ArgumentNullException(nameof(filePathName));
            Credential = credential;
            Hash = hash;
            Metadata = metadata;
            // The size is stored as given; 0 is the default when the caller omits it.
            FileSize = fileSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestItemInfo"/> class, as a copy of the specified
        /// instance.
        /// </summary>
        /// <param name="requestItemInfo">The request item information to copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestItemInfo"/> is <see langword="null"/></exception>
        public RequestItemInfo(RequestItemInfo requestItemInfo)
        {
            if (requestItemInfo == null)
            {
                throw new ArgumentNullException(nameof(requestItemInfo));
            }
            // The copy keeps the original identifier so it still pairs with the same response.
            UniqueID = requestItemInfo.UniqueID;
            RequestUri = requestItemInfo.RequestUri;
            FilePathName = requestItemInfo.FilePathName;
            // Credential and Hash are copied through their own copy constructors only when
            // present, since both constructors reject null.
            Credential = requestItemInfo.Credential != null ? new WebCredential(requestItemInfo.Credential) : null;
            Hash = requestItemInfo.Hash != null ? new Hash(requestItemInfo.Hash) : null;
            // Metadata is copied through a reflection lookup of a constructor taking
            // IRequestMetadata. An implementation without one makes this copy throw
            // ArgumentException.
            Metadata = requestItemInfo.Metadata != null ? requestItemInfo.Metadata.Copy() : null;
            FileSize = requestItemInfo.FileSize;
        }

        /// <summary>
        /// Prepare an object of type <see cref="ResponseItemInfo"/> for the response, based on the request.
        /// </summary>
        /// <param name="responseState">An enumeration value of the state of the response.</param>
        /// <returns>
        /// An object of type <see cref="ResponseItemInfo" />.
        /// </returns>
        public ResponseItemInfo ToResponseItemInfo(ResponseState responseState)
        {
            // The response carries the request's UniqueID and FilePathName. FilePathName is never
            // null here, so the ResponseItemInfo null check cannot fire.
            return new ResponseItemInfo(UniqueID, FilePathName, responseState);
        }

        /// <summary>
        /// Prepare an object of type <see cref="RequestProgressInfo"/> for the request item and its progress.
        /// </summary>
        /// <param name="current">A value of the zero-based index of the item being downloaded.</param>
        /// <param name="total">A value of the total number of items being downloaded.</param>
        /// <returns>
        /// An object of type <see cref="RequestProgressInfo" />.
        /// </returns>
        public RequestProgressInfo ToProgressInfo(int current, int total)
        {
            // This instance itself is passed, not a copy. current and total are not checked here.
            return new RequestProgressInfo(this, current, total);
        }
    }
}
