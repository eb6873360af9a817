using System;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Defines unique identifier corresponding to request's metadata. Final metadata implementations must implement this interface.
    /// </summary>
    public interface IRequestMetadata
    {
        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        /// <value>The unique identifier.</value>
        Guid UniqueID { get; }
    }
}
