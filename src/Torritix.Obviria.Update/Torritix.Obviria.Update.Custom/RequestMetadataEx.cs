/*
 * Copies any IRequestMetadata by finding its public constructor that takes one IRequestMetadata,
 * compiling a lambda that calls it, and caching that delegate per runtime type so later copies
 * skip reflection; RequestItemInfo's copy constructor uses it for Metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Provides extension methods related to the <see cref="IRequestMetadata"/> interface. 
    /// </summary>
    internal static class RequestMetadataEx
    {
        private static readonly Dictionary<Type, Func<IRequestMetadata, IRequestMetadata>> _TypeToCopyMetadataMap = new Dictionary<Type, Func<IRequestMetadata, IRequestMetadata>>();

        /// <summary>
        /// Copies the specified IRequestMetadata object by calling its copy constructor.
        /// </summary>
        /// <param name="requestMetadata">The IRequestMetadata instance to copy.</param>
        /// <returns>IRequestMetadata.</returns>
        public static IRequestMetadata Copy(this IRequestMetadata requestMetadata)
        {
            var type = requestMetadata.GetType();
            if (!_TypeToCopyMetadataMap.TryGetValue(type, out var copyRequestMetadata))
            {
                // Only an exact single IRequestMetadata parameter matches, so
                // ComponentRequestMetadata resolves to its interface overload, not its class-typed
                // one.
                var copyConstructor = type.GetConstructor(new Type[] { typeof(IRequestMetadata) });
                if (copyConstructor != null)
                {
                    var argument = Expression.Parameter(typeof(IRequestMetadata));
                    // Builds arg => new T(arg), with the new instance typed as IRequestMetadata.
                    copyRequestMetadata = Expression.Lambda<Func<IRequestMetadata, IRequestMetadata>>(Expression.New(copyConstructor, argument), argument).Compile();
                    _TypeToCopyMetadataMap.Add(type, copyRequestMetadata);
                }
                else
                {
                    // Nothing is cached for such a type, so every call on it throws again.
                    throw new ArgumentException("IRequestMetadata implementation class must have a copy constructor taking a single IRequestMetadata argument");
                }
            }
            return copyRequestMetadata(requestMetadata);
        }
    }
}
