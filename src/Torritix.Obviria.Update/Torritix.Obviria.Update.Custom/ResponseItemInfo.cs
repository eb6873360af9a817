using System;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates information about a single response item.
    /// </summary>
    public sealed class ResponseItemInfo : MarshalByRefObject
    {
        /// <summary>
        /// Gets the unique identifier corresponding to both the request and this response.
        /// </summary>
        /// <value>The unique identifier.</value>
        public Guid UniqueID { get; }

        /// <summary>
        /// Gets the relative path and file name where the requested file was saved on the host.
        /// </summary>
        /// <value>The relative path and file name.</value>
        public string FilePathName { get; }

        /// <summary>
        /// Gets the state of response.
        /// </summary>
        /// <value>The <see cref="ResponseState"/> enumeration value.</value>
        public ResponseState State { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseItemInfo"/> class.
        /// </summary>
        /// <param name="uniqueID">The unique identifier corresponding to both the associated request and this response.</param>
        /// <param name="filePathName">The relative path and file name where the requested file was saved on the host.</param>
        /// <param name="state">The state of response.</param>
        /// <exception cref="ArgumentNullException"><paramref name="filePathName"/> is <see langword="null"/>.</exception>
        public ResponseItemInfo(Guid uniqueID, string filePathName, ResponseState state)
        {
            // The identifier is supplied, not generated, so it can equal the request's UniqueID;
            // any Guid, including Guid.Empty, is accepted.
            UniqueID = uniqueID;
            // Only null is rejected; the path is not checked further.
            FilePathName = filePathName ?? throw new ArgumentNullException(nameof(filePathName));
            State = state;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseItemInfo"/> class as a copy of the specfied
        /// instance.
        /// </summary>
        /// <param name="responseItemInfo">The response item information to copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="responseItemInfo"/> is <see langword="null"/>.</exception>
        public ResponseItemInfo(ResponseItemInfo responseItemInfo)
        {
            if (responseItemInfo == null)
            {
                throw new ArgumentNullException(nameof(responseItemInfo));
            }
            // The copy keeps the identifier, so it still pairs with its request.
            UniqueID = responseItemInfo.UniqueID;
            FilePathName = responseItemInfo.FilePathName;
            State = responseItemInfo.State;
        }
    }
}
