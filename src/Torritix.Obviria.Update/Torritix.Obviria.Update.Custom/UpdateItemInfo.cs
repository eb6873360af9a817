using System;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates information about a single update item.
    /// </summary>
    public sealed class UpdateItemInfo : MarshalByRefObject
    {
        /// <summary>
        /// Gets the unique identifier corresponding to the associated request and response.
        /// </summary>
        /// <value>The unique identifier.</value>
        public Guid UniqueID { get; }

        /// <summary>
        /// Gets an <see cref="UpdateState"/> enumeration value of the state of a particular update item.
        /// </summary>
        /// <value>An <see cref="UpdateState"/> enumeration value.</value>
        public UpdateState State { get; }

        /// <summary>
        /// Gets the not localized name of the component to update. This is for idenifying the item, as opposed to a description.
        /// </summary>
        /// <value>The not localized name of the component to update.</value>
        public string Name { get; }

        /// <summary>
        /// Gets a <see cref="Version"/> object that encapsulates the vendor version of the update item.
        /// </summary>
        /// <value>An object of type <see cref="Version"/>.</value>
        public Version VendorVersion { get; }

        /// <summary>
        /// Gets a human readable message to be displayed during and after update, if <see cref="State"/> equals <see cref="UpdateState"/>.<see cref="UpdateState.Custom"/>.
        /// </summary>
        /// <value>The custom state.</value>
        public string CustomState { get; }

        /// <summary>
        /// Gets the fully-qualified path and file name where the log of the update resides on the local host. Set to null or empty string if none.
        /// </summary>
        /// <value>The log path.</value>
        public string LogPath { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateItemInfo" /> class.
        /// </summary>
        /// <param name="uniqueID">The unique identifier corresponding to the associated request and response.</param>
        /// <param name="state">An <see cref="UpdateState"/> enumeration value of the state of a particular update item.</param>
        /// <param name="name">The not localized name of the item.</param>
        /// <param name="vendorVersion">A <see cref="Version"/> object that encapsulates the vendor version of the update item.</param>
        /// <param name="customState">A human readable message to be displayed during and after update, if <paramref name="state"/> equals <see cref="UpdateState"/>.<see cref="UpdateState.Custom"/>.</param>
        /// <param name="logPath">The fully-qualified path and file name where the log of the update resides on the local host. Set to null or empty string if none.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> or <paramref name="vendorVersion"/> is <see langword="null"/>.</exception>
        public UpdateItemInfo(Guid uniqueID, UpdateState state, string name, Version vendorVersion, string customState = null, string logPath = null)
        {
            // The identifier is supplied by the caller, such as
            // ComponentRequestMetadata.ToUpdateItemInfo, so the update can be matched to its
            // request.
            UniqueID = uniqueID;
            State = state;
            // Name and VendorVersion are required and throw ArgumentNullException when null.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            VendorVersion = vendorVersion ?? throw new ArgumentNullException(nameof(vendorVersion));
            // CustomState is not checked against State. A message may be stored with any state,
            // and Custom may come with none.
            CustomState = customState;
            // Null or an empty string means there is no log; the path is not checked for
            // existence.
            LogPath = logPath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateItemInfo"/> class as a copy of the specfied
        /// instance.
        /// </summary>
        /// <param name="updateItemInfo">The update item information to copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="updateItemInfo" /> is <see langword="null" />.</exception>
        public UpdateItemInfo(UpdateItemInfo updateItemInfo)
        {
            if (updateItemInfo == null)
            {
                throw new ArgumentNullException(nameof(updateItemInfo));
            }
            // The copy keeps the identifier. Strings and Version are immutable, so assigning them
            // by reference is enough.
            UniqueID = updateItemInfo.UniqueID;
            State = updateItemInfo.State;
            Name = updateItemInfo.Name;
            VendorVersion = updateItemInfo.VendorVersion;
            CustomState = updateItemInfo.CustomState;
            LogPath = updateItemInfo.LogPath;
        }
    }
}
