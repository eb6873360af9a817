using System;
using System.Linq;
using System.Collections.Generic;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.ServiceShell.Configuration;


namespace Torritix.Obviria.Update.Operations.Domain
{
    internal static class  SelfUpdateDataOperations
    {
        #region publicMethods
        /// <summary>
        /// Returns true if no self-update is currently in progress
        /// </summary>
        public static bool IsEmpty
        {
            get
            {
                return ServiceCfg.Eventing.SelfUpdateInfo == string.Empty;
            }
        }

        /// <summary>
        /// Clears all self-update data from the config file
        /// </summary>
        public static void Clear()
        {
            ServiceCfg.Eventing.SelfUpdateInfo = string.Empty;
        }

        /// <summary>
        /// Fetches all available self-update data from the config file. Returns null if no data available
        /// </summary>
        public static SelfUpdateInfoList Get()
        {
            var selfUpdateInfo = ServiceCfg.Eventing.SelfUpdateInfo;

            if (!String.IsNullOrEmpty(selfUpdateInfo))
            {
                // Each call yields a new list, so callers must serialize edits back.
                return Json.DeserializeJSON<SelfUpdateInfoList>(selfUpdateInfo);
            }
            return null;
        }

        /// <summary>
        /// Clears config of all previously saved entries and adds new data to the config
        /// </summary>
        /// <param name="selfUpdatePackages"></param>
        public static void Reset(List<SelfUpdateInfo> selfUpdatePackages)
        {
            if (selfUpdatePackages == null)
            {
                throw new ArgumentNullException("selfUpdatePackages");
            }

            // An empty list is still serialized, so afterwards IsEmpty reports false.
            ServiceCfg.Eventing.SelfUpdateInfo = Json.SerializeJSON<SelfUpdateInfoList>(new SelfUpdateInfoList(selfUpdatePackages));
        }

        /// <summary>
        /// Updates config with new self-update info items
        /// </summary>
        /// <param name="selfUpdatePackages"></param>
        public static void Update(List<SelfUpdateInfo> selfUpdatePackages)
        {
            if (selfUpdatePackages == null)
            {
                throw new ArgumentNullException("selfUpdatePackages");
            }

            // An empty list leaves the stored value untouched.
            if (selfUpdatePackages.Count > 0)
            {
                var list = Get();
                if (list == null)
                {
                    // With nothing stored yet, the new items are written on their own.
                    Reset(selfUpdatePackages);
                    return;
                }

                // Items are appended as given; entries with the same ReleaseId are not merged.
                list.SelfUpdatePackages.AddRange(selfUpdatePackages);

                ServiceCfg.Eventing.SelfUpdateInfo = Json.SerializeJSON<SelfUpdateInfoList>(new SelfUpdateInfoList(list.SelfUpdatePackages));
            }
        }

        /// <summary>
        /// Deletes the self-update info from the config file that corresponds to the release Id
        /// </summary>
        /// <param name="releaseId"></param>
        public static void Delete(string releaseId)
        {
            // An empty id is rejected with the same exception as null.
            if (String.IsNullOrEmpty(releaseId))
            {
                throw new ArgumentNullException("releaseId");
            }

            var list = Get();
            if (list != null)
            {
                // Only the first entry matching the ReleaseId is removed.
                var selfUpdatePackage = list.SelfUpdatePackages.FirstOrDefault(p => p.ReleaseId == releaseId);
                if (selfUpdatePackage != null)
                {
                    list.SelfUpdatePackages.Remove(selfUpdatePackage);
                    if (list.SelfUpdatePackages.Count > 0)
                    {
                        ServiceCfg.Eventing.SelfUpdateInfo = Json.SerializeJSON<SelfUpdateInfoList>(new SelfUpdateInfoList(list.SelfUpdatePackages));
                    }
                    else
                    {
                        // Removing the last entry writes an empty string rather than an empty
                        // list, so IsEmpty then reports true.
                        Clear();
                    }
                }
            }
        }
        #endregion
    }
}
