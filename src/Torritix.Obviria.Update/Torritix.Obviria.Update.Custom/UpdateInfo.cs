using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates information about the update.
    /// </summary>
    public sealed class UpdateInfo : MarshalByRefObject
    {
        /// <summary>
        /// Gets a value indicating whether host should notify the end user that a system reboot is suggested.
        /// </summary>
        /// <value><see langword="true"/> if a reboot is needed; otherwise, <see langword="false"/>.</value> 
        public bool RebootSystem { get; }

        /// <summary>
        /// Gets the read-only collection of update items.
        /// </summary>
        /// <value>A read-only collection of <see cref="UpdateItemInfo"/> objects.</value>
        public ReadOnlyCollection<UpdateItemInfo> UpdateItemList { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateInfo"/> class.
        /// </summary>
        /// <param name="rebootSystem"><see langword="true"/> if a reboot is needed; otherwise, <see langword="false"/>.</param>
        /// <param name="updateItemList">A read-only collection of update items.</param>
        /// <exception cref="ArgumentNullException"><paramref name="updateItemList"/> is <see langword="null"/>.</exception>
        public UpdateInfo(bool rebootSystem, ReadOnlyCollection<UpdateItemInfo> updateItemList)
        {
            // The flag is passed through unchanged. It only suggests a reboot and does not trigger
            // one here.
            RebootSystem = rebootSystem;
            // The collection is stored as passed, without copying; an empty list is allowed.
            UpdateItemList = updateItemList ?? throw new ArgumentNullException(nameof(updateItemList));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateInfo" /> class as a copy of the specified
        /// instance.
        /// </summary>
        /// <param name="updateInfo">The update information to copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="updateInfo"/> is <see langword="null" />.</exception>
        public UpdateInfo(UpdateInfo updateInfo)
        {
            if (updateInfo == null)
            {
                throw new ArgumentNullException(nameof(updateInfo));
            }
            RebootSystem = updateInfo.RebootSystem;
            // Deep copy. Each item keeps its UniqueID, order is preserved, and null entries stay
            // null because the item copy constructor would throw on them.
            UpdateItemList = updateInfo.UpdateItemList.Select(item => item == null ? null : new UpdateItemInfo(item)).ToList().AsReadOnly();
        }
    }
}
