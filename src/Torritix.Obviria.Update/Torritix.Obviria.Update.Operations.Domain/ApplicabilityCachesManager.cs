using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Class manages the catches. Responsible for
    /// creating caches.
    /// </summary>
    internal static class ApplicabilityCachesManager
    {
        /// <summary>
        /// List for maintaining the caches.
        /// 
        /// It maintains 2 cache
        /// 1. PDK
        /// 2. ISV
        /// </summary>
        private static readonly List<ApplicabilityCache> _ApplicabilityCacheList = new List<ApplicabilityCache>();

        /// <summary>
        /// Returns the cache instance, creates a new instance is not available.
        /// </summary>
        /// <param name="cacheCatalogType">The catelog type of cache</param>
        /// <returns>Cached information.</returns>
        public static ApplicabilityCache GetCacheInstance(CacheCatalogType cacheCatalogType)
        {
            // There is at most one cache per catalog type, so the first match is the only one.
            if (_ApplicabilityCacheList.Count != 0)
            {
                foreach (var applicabilityCache in _ApplicabilityCacheList)
                {
                    if (cacheCatalogType == applicabilityCache.GetCacheCatalogType())
                    {
                        return applicabilityCache;
                    }
                }
            }

            // A newly created cache is empty until SetData is called, so IsEmptyExpiredOrDirty
            // reports it invalid.
            var cache = new ApplicabilityCache(cacheCatalogType);
            _ApplicabilityCacheList.Add(cache);
            return cache;
        }
    }
}
