using System;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates information about request item progress.
    /// </summary>
    public sealed class RequestProgressInfo : MarshalByRefObject
    {
        /// <summary>
        /// Gets a <see cref="RequestItemInfo" /> object that is being progressed.
        /// </summary>
        /// <value>The request item information.</value>
        public RequestItemInfo RequestItemInfo { get; }

        /// <summary>
        /// Gets the zero-based index of the current request item being progressed.
        /// </summary>
        /// <value>The current.</value>
        public int Current { get; }

        /// <summary>
        /// Gets the total number of request items that will be progressed.
        /// </summary>
        /// <value>The total.</value>
        public int Total { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestProgressInfo"/> class.
        /// </summary>
        /// <param name="requestItemInfo">The request item information object that is being progressed.</param>
        /// <param name="current">The zero-based index of the current request item being progressed.</param>
        /// <param name="total">The total number of request items that will be progressed.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestItemInfo" /> is <see langword="null" />.</exception>
        public RequestProgressInfo(RequestItemInfo requestItemInfo, int current, int total)
        {
            // This holds the caller's RequestItemInfo by reference; only null is rejected.
            RequestItemInfo = requestItemInfo ?? throw new ArgumentNullException(nameof(requestItemInfo));
            // Neither value is range-checked. Current is zero-based, so the last of 5 items
            // reports Current 4 and Total 5.
            Current = current;
            Total = total;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestProgressInfo" /> class as a copy of the specified
        /// object.
        /// </summary>
        /// <param name="requestProgressInfo">The request progress information object to copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestProgressInfo" /> is <see langword="null" />.</exception>
        public RequestProgressInfo(RequestProgressInfo requestProgressInfo)
        {
            if (requestProgressInfo == null)
            {
                throw new ArgumentNullException(nameof(requestProgressInfo));
            }
            // The item is deep-copied and keeps its UniqueID, so the copied progress still refers
            // to the same request.
            RequestItemInfo = requestProgressInfo.RequestItemInfo != null ? new RequestItemInfo(requestProgressInfo.RequestItemInfo) : null;
            Current = requestProgressInfo.Current;
            Total = requestProgressInfo.Total;
        }
    }
}
