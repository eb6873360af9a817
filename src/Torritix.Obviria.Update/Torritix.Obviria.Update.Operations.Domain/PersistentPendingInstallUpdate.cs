using Torritix.Obviria.ServiceShell.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal static class PersistentPendingInstallUpdate
    {
        /// <summary>
        /// Returns true if pending install list does not exists
        /// </summary>
        public static bool IsEmpty
        {
            get
            {
                return ServiceCfg.UpdateScheduler.PendingInstallPackages == string.Empty;
            }
        }

        /// <summary>
        /// Clears the pending install list
        /// </summary>
        public static void Clear()
        {
            //HACK: Using value of string.Empty to get past Configuration Framework bug with
            //      empty strings as setting values
            ServiceCfg.UpdateScheduler.PendingInstallPackages = string.Empty;
        }

        /// <summary>
        /// Returns a data structure containing the pending updates to install
        /// </summary>
        /// <returns>Pending updates to install as <see cref="PendingInstallUpdatesData"/> or null if pending update list is empty</returns>
        public static PendingInstallUpdatesData Get()
        {
            var pendingUpdates = ServiceCfg.UpdateScheduler.PendingInstallPackages;

            if (!string.IsNullOrEmpty(pendingUpdates))
            {
                return DeserializeJson<PendingInstallUpdatesData>(pendingUpdates);
            }
            return null;
        }

        /// <summary>
        /// Clears the pending install list and adds a new set of packages
        /// </summary>
        /// <param name="pendingUpdates">Packages to add to the pending install list</param>
        public static void Reset(
            ApplicationInfo applicationInfo,
            List<TorritixUpdatePackageInfo> pendingUpdates,
            Uri catalogUri = null)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            if (pendingUpdates == null)
            {
                throw new ArgumentNullException("pendingUpdates");
            }

            ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(
                new PendingInstallUpdatesData(applicationInfo, pendingUpdates, catalogUri));

            //Save the download location for the pending updates. It will be used later to clean up any 
            //downloaded pending update files when the pending update list has been installed or when
            //the local obviria app update finishes an upgrade
            ServiceCfg.UpdateScheduler.BaseDownloadLocationForPendingUpdates =
                RemoteFile.baseDownloadLocation;
        }

        /// <summary>
        /// Clears the pending install list and sets to empty list
        /// </summary>
        public static void Reset(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(
                new PendingInstallUpdatesData(applicationInfo, new List<TorritixUpdatePackageInfo>()));
        }

        /// <summary>
        /// Updates the application Info
        /// </summary>
        public static void Update(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null)
            {
                throw new ArgumentNullException("applicationInfo");
            }

            var pendingInstall = PersistentPendingInstallUpdate.Get();

            if (pendingInstall != null)
            {
                if (pendingInstall.ApplicationInfo != applicationInfo)
                {
                    ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(
                        new PendingInstallUpdatesData(applicationInfo, pendingInstall.PendingInstallUpdates));
                }
            }
            else
            {
                ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(
                    new PendingInstallUpdatesData(applicationInfo, new List<TorritixUpdatePackageInfo>()));
            }
        }

        /// <summary>
        /// Updates the pending install list with new packages
        /// </summary>
        /// <param name="pendingUpdates">New packages to add to the pending install list</param>
        public static void Update(IList<TorritixUpdatePackageInfo> pendingUpdates, Uri catalogUri = null)
        {
            if (pendingUpdates == null)
            {
                throw new ArgumentNullException("pendingUpdates");
            }

            if (pendingUpdates.Count > 0)
            {
                var pendingInstall = PersistentPendingInstallUpdate.Get();
                if (pendingInstall == null)
                {
                    throw new InvalidOperationException("Pending update list must be initialized with Reset call first");
                }

                //Workaround for Serialize.linq bug where Total Bytes of files with same name different path are lost.
                //Adding workaround for Union method work as otherwise it is not called.
                var pendingUpdate = pendingInstall.PendingInstallUpdates.Union(pendingUpdates).ToList();

                //Only update the pending updates if there are new packages to be added.
                //Note also that this behavior is different from the persistent download list and
                //means the download list always contains the latest packages for the corresponding
                //torritix updates
                if (pendingUpdate.Count != pendingInstall.PendingInstallUpdates.Count)
                {
                    ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(
                        new PendingInstallUpdatesData(pendingInstall.ApplicationInfo, pendingUpdate, catalogUri));

                    //Update the base dowload location in the event it has changed
                    ServiceCfg.UpdateScheduler.BaseDownloadLocationForPendingUpdates =
                        RemoteFile.baseDownloadLocation;
                }
            }
        }

        /// <summary>
        /// Adds new packages to the pending install list
        /// </summary>
        /// <param name="pendingUpdates">New packages to add to the pending install list</param>
        public static void Add(IList<TorritixUpdatePackageInfo> pendingUpdates)
        {
            if (pendingUpdates == null)
            {
                throw new ArgumentNullException("pendingUpdates");
            }

            if (pendingUpdates.Count > 0)
            {
                var pendingInstall = PersistentPendingInstallUpdate.Get();
                if (pendingInstall == null)
                {
                    throw new InvalidOperationException("Pending update list must be initialized with Reset call first");
                }

                pendingInstall.PendingInstallUpdates.AddRange(pendingUpdates);

                ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(
                    new PendingInstallUpdatesData(pendingInstall.ApplicationInfo, pendingInstall.PendingInstallUpdates));
            }
        }

        /// <summary>
        /// Removes specified packages from the pending install list
        /// </summary>
        /// <param name="pendingUpdates">Packages to remove from the pending install list</param>
        public static void Remove(IList<TorritixUpdatePackageInfo> pendingUpdates)
        {
            if (pendingUpdates == null)
            {
                throw new ArgumentNullException("pendingUpdates");
            }

            // re-load pending install updates from file to account for updates currently in progress
            var pendingInstall = PersistentPendingInstallUpdate.Get();
            if (pendingInstall != null && pendingUpdates.Count > 0)
            {
                var removeList = new HashSet<TorritixUpdatePackageInfo>(pendingUpdates);

                var initialCount = pendingInstall.PendingInstallUpdates.Count;

                pendingInstall.PendingInstallUpdates.RemoveAll(removeList.Contains);

                if (pendingInstall.PendingInstallUpdates.Count != initialCount)
                {
                    ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(
                        new PendingInstallUpdatesData(pendingInstall.ApplicationInfo, pendingInstall.PendingInstallUpdates));
                }
            }

            //Reset the download location setting if the pending update list is now empty
            var latestInstalledItems = PersistentPendingInstallUpdate.Get();
            if (latestInstalledItems != null && !latestInstalledItems.PendingInstallUpdates.Any())
            {
                ServiceCfg.UpdateScheduler.BaseDownloadLocationForPendingUpdates =
                    new Obviria.Configuration.ConfigValue<string>(string.Empty, true);
            }
        }

        /// <summary>
        /// Json Serialization of a generic class type
        /// </summary>
        private static string SerializeJson<T>(object input)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(stream, input);

                var binary = stream.ToArray();
                return Encoding.UTF8.GetString(binary, 0, binary.Length);
            }
        }

        /// <summary>
        /// Json Deserialization of a generic class type
        /// </summary>
        private static T DeserializeJson<T>(string json)
        {
            using (var memStream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(T));
                return (T) dataContractJsonSerializer.ReadObject(memStream);
            }
        }
    }
}
