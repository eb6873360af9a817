using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Encapsulates the concrete metadata of type Component, which contains the information prepared while obtaining the
    /// software catalog.
    /// </summary>
    public sealed class ComponentRequestMetadata : MarshalByRefObject, IRequestMetadata
    {
        /// <summary>
        /// Gets the unique identifier corresponding to the component, and which links a request, response and update (if applicable) 
        /// together.
        /// </summary>
        /// <value>The unique identifier.</value>
        public Guid UniqueID { get; }

        /// <summary>
        /// Gets the release identifier of the associated component.
        /// </summary>
        /// <value>The release id.</value>
        public string ReleaseId { get; }

        /// <summary>
        /// Gets the release date of the associated component.
        /// </summary>
        /// <value>The release date.</value>
        public DateTime ReleaseDate { get; }

        /// <summary>
        /// Gets the vendor version of the associated component.
        /// </summary>
        /// <value>The vendor version.</value>
        public Version VendorVersion { get; }

        /// <summary>
        /// Gets the name of the associated component.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; }

        /// <summary>
        /// Gets the file size of the associated component.
        /// </summary>
        /// <value>The file size.</value>
        public long FileSize { get; }

        /// <summary>
        /// Gets the component type of the associated component.
        /// </summary>
        /// <value>The component type.</value>
        public ComponentType ComponentType { get; }

        /// <summary>
        /// Gets the category of the associated component.
        /// </summary>
        /// <value>The category.</value>
        public Category Category { get; }

        /// <summary>
        /// Gets the criticality of the associated component.
        /// </summary>
        /// <value>The criticality.</value>
        public Criticality Criticality { get; }

        /// <summary>
        /// Gets the description of the associated component.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; }

        /// <summary>
        /// Gets the important info URL of the associated component.
        /// </summary>
        /// <value>The important info URL.</value>
        public Uri ImportantInfoUrl { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentRequestMetadata"/> class.
        /// </summary>
        /// <param name="releaseId">The release identifier of the associated component.</param>
        /// <param name="releaseDate">The release date of the associated component.</param>
        /// <param name="vendorVersion">The vendor version of the associated component.</param>
        /// <param name="name">The name of the associated component.</param>
        /// <param name="fileSize">The file size of the associated component.</param>
        /// <param name="componentType">The component type of the associated component.</param>
        /// <param name="category">The category of the associated component.</param>
        /// <param name="criticality">The criticality of the associated component.</param>
        /// <param name="description">The description of the associated component.</param>
        /// <param name="importantInfoUrl">The important info URL of the associated component.</param>
        public ComponentRequestMetadata(string releaseId, DateTime releaseDate, Version vendorVersion, string name, long fileSize, ComponentType componentType, Category category, Criticality criticality, string description, Uri importantInfoUrl)
        {
            // A fresh identifier is drawn for each new component. Every object derived from it
            // (update items, progress reports, copies) carries this same value, so it is the key
            // that ties a request, its response and its update together. Two components built from
            // identical arguments still get different identifiers.
            UniqueID = Guid.NewGuid();
            ReleaseId = releaseId;
            ReleaseDate = releaseDate;
            // VendorVersion, Name and Description are required and throw ArgumentNullException
            // when null, while ReleaseId and ImportantInfoUrl may stay null. Because Name and
            // VendorVersion are never null here, ToUpdateItemInfo can pass them on without
            // tripping the null checks in UpdateItemInfo.
            VendorVersion = vendorVersion ?? throw new ArgumentNullException(nameof(vendorVersion));
            Name = name ?? throw new ArgumentNullException(nameof(name));
            // The size is stored as given; zero or a negative value is not rejected.
            FileSize = fileSize;
            ComponentType = componentType;
            Category = category;
            Criticality = criticality;
            Description = description ?? throw new ArgumentNullException(nameof(description));
            ImportantInfoUrl = importantInfoUrl;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentRequestMetadata"/> class as a copy of the specfied
        /// instance.
        /// </summary>
        /// <param name="componentRequestMetadata">The component request metadata.</param>
        /// <exception cref="ArgumentNullException"><paramref name="componentRequestMetadata"/> is <see langword="null" />.</exception>
        public ComponentRequestMetadata(ComponentRequestMetadata componentRequestMetadata)
        {
            // This constructor is also reached from the IRequestMetadata overload, which is the
            // one RequestMetadataEx.Copy looks up by reflection. Its `as` cast yields null for any
            // other implementation, so a wrong type surfaces here as ArgumentNullException rather
            // than InvalidCastException.
            if (componentRequestMetadata == null)
            {
                throw new ArgumentNullException(nameof(componentRequestMetadata));
            }
            // The identifier is kept, not regenerated, so a copy still matches the request,
            // response and update of the original. The other fields are assigned by reference;
            // strings and Version are immutable, so the copy cannot be altered through the
            // original.
            UniqueID = componentRequestMetadata.UniqueID;
            ReleaseId = componentRequestMetadata.ReleaseId;
            ReleaseDate = componentRequestMetadata.ReleaseDate;
            VendorVersion = componentRequestMetadata.VendorVersion;
            Name = componentRequestMetadata.Name;
            FileSize = componentRequestMetadata.FileSize;
            ComponentType = componentRequestMetadata.ComponentType;
            Category = componentRequestMetadata.Category;
            Criticality = componentRequestMetadata.Criticality;
            Description = componentRequestMetadata.Description;
            ImportantInfoUrl = componentRequestMetadata.ImportantInfoUrl;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentRequestMetadata"/> class from the specfied
        /// interface reference.
        /// </summary>
        /// <param name="requestMetadata">The request metadata.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestMetadata"/> is <see langword="null" /> or is not an instance of the <see cref="ComponentRequestMetadata"/> class.</exception>
        public ComponentRequestMetadata(IRequestMetadata requestMetadata)
            : this(requestMetadata as ComponentRequestMetadata)
        {
        }

        /// <inheritdoc/>
        public UpdateItemInfo ToUpdateItemInfo(UpdateState state, string customState = null, string logPath = null)
        {
            // The update item reuses UniqueID, which is what lets the result be matched to the
            // request it came from. customState and logPath are optional and passed through
            // unchecked.
            return new UpdateItemInfo(UniqueID, state, Name, VendorVersion, customState, logPath);
        }

        /// <summary>
        /// Prepares an object of type <see cref="UpdateProgressInfo"/> for the state of the item.
        /// </summary>
        /// <param name="current">A value of the zero-based index of the item being updated.</param>
        /// <param name="total">A value of the total number of items being updated.</param>
        /// <param name="name">The display name, not localized, of the item.</param>
        /// <param name="updateState">An enumeration value of the state of the item.</param>
        /// <param name="itemCompletion">A percentage of the asychronous action completed (0f to 1f).</param>
        /// <returns>
        /// An object of type <see cref="UpdateProgressInfo" />.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="itemCompletion"/> is not in the range of 0f to 1f.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null" />.</exception>
        public UpdateProgressInfo ToUpdateProgressInfo(int current, int total, string name, UpdateState updateState, float itemCompletion)
        {
            // name comes from the caller, not from Name, and may differ from it. The range check
            // on itemCompletion and the null check on name happen in the UpdateProgressInfo
            // constructor, so those exceptions are raised there.
            return new UpdateProgressInfo(UniqueID, current, total, name, updateState, itemCompletion);
        }
    }
}
