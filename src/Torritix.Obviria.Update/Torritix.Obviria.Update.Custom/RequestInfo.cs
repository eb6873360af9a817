using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates information about the request.
    /// </summary>
    public sealed class RequestInfo : MarshalByRefObject
    {
        /// <summary>
        /// Gets the read-only collection of request items.
        /// </summary>
        /// <value>A read-only collection of <see cref="RequestItemInfo"/> objects.</value>
        public ReadOnlyCollection<RequestItemInfo> RequestItemList { get; }

        /// <summary>
        /// Gets the web credential, if specified.
        /// </summary>
        /// <value>The request credential.</value>
        public WebCredential Credential { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestInfo"/> class.
        /// </summary>
        /// <param name="requestItemList">A read-only collection of <see cref="RequestItemInfo"/> objects.</param>
        /// <param name="credential">The request credential.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestItemList"/> is <see langword="null" />.</exception>
        public RequestInfo(ReadOnlyCollection<RequestItemInfo> requestItemList, WebCredential credential = null)
        {
            // The collection is stored as passed, without copying; only null is rejected, and an
            // empty list is allowed.
            RequestItemList = requestItemList ?? throw new ArgumentNullException(nameof(requestItemList));
            // The credential is optional and null means none was given.
            Credential = credential;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestInfo"/> class as a copy of the specfied
        /// instance.
        /// </summary>
        /// <param name="requestInfo">The request information.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestInfo"/> is <see langword="null" />.</exception>
        public RequestInfo(RequestInfo requestInfo)
        {
            if (requestInfo == null)
            {
                throw new ArgumentNullException(nameof(requestInfo));
            }
            // Deep copy. Each item goes through its copy constructor, which keeps its UniqueID.
            // Null entries stay null in the same position, because the copy constructor would
            // throw on them.
            RequestItemList = requestInfo.RequestItemList.Select(item => item == null ? null : new RequestItemInfo(item)).ToList().AsReadOnly();
            // The credential is copied only when present, since its copy constructor rejects null.
            Credential = requestInfo.Credential != null ? new WebCredential(requestInfo.Credential) : null;
        }
    }
}
