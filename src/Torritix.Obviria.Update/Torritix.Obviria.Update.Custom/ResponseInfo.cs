using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates information about the response.
    /// </summary>
    public sealed class ResponseInfo : MarshalByRefObject
    {
        /// <summary>
        /// Gets the read-only collection of response items.
        /// </summary>
        /// <value>A read-only collection of <see cref="ResponseItemInfo"/> objects.</value>
        public ReadOnlyCollection<ResponseItemInfo> ResponseItemList { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseInfo"/> class.
        /// </summary>
        /// <param name="responseItemList">A read-only collection response items.</param>
        /// <exception cref="ArgumentNullException"><paramref name="responseItemList"/> is <see langword="null"/>.</exception>
        public ResponseInfo(ReadOnlyCollection<ResponseItemInfo> responseItemList)
        {
            // The collection is stored as passed, without copying; an empty list is allowed.
            ResponseItemList = responseItemList ?? throw new ArgumentNullException(nameof(responseItemList));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseInfo"/> class as a copy of the specfied
        /// instance.
        /// </summary>
        /// <param name="responseInfo">The response information.</param>
        /// <exception cref="ArgumentNullException"><paramref name="responseInfo"/> is <see langword="null" />.</exception>
        public ResponseInfo(ResponseInfo responseInfo)
        {
            if (responseInfo == null)
            {
                throw new ArgumentNullException(nameof(responseInfo));
            }
            // Deep copy. Items keep their identifiers, order is preserved, and null entries stay
            // null because the item copy constructor would throw on them.
            ResponseItemList = responseInfo.ResponseItemList.Select(item => item == null ? null : new ResponseItemInfo(item)).ToList().AsReadOnly();
        }
    }
}
