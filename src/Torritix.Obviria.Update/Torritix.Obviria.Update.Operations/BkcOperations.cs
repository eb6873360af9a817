using Torritix.Obviria.UserSettings.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Static helpers that compute the Bkc penetration rate and write the Bkc non-compliant list to
    /// the registry.
    /// </summary>
    public static class BkcOperations
    {
        /// <summary>
        /// Provides access to the logger for Torritix.Asimov.Update
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BkcOperations));

        /// <summary>
        /// Helper method to calculate the Penetration of Bkc Updates installed.
        /// </summary>
        /// <param name="systemUpdates">Total system updates.</param>
        /// <param name="updatesAlreadyInstalledStringList">List of updates already installed</param>
        /// <param name="updatesFailedStringList">List of updates failed to install.</param>
        /// <param name="successfulUpdates">Updates that are success.</param>
        public static string CalculatePenetrationRate(List<TorritixUpdatePackageInfo> systemUpdates, List<string> updatesAlreadyInstalledStringList,List<string> updatesFailedStringList, List<TorritixUpdatePackageInfo> successfulUpdates = null)
        {
            // Only packages that report IsBkcSupportedPackage count toward the total; other system
            // updates are ignored.
            int totalsystemupdates = systemUpdates.Where(item => item.IsBkcSupportedPackage()).Count();
            int updatesAlreadyInstalledCount = 0;
            // A null list counts as zero. Each entry is a JSON-serialized
            // TorritixUpdatePackageInfo and is deserialized only to test whether it is
            // Bkc-supported.
            updatesAlreadyInstalledStringList?.ForEach(updateItem =>
            {
                if (JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(updateItem).IsBkcSupportedPackage())
                {
                    updatesAlreadyInstalledCount++;
                }
            });
            int updatesFailedCount = 0;
            updatesFailedStringList?.ForEach(failedItem =>
            {
                if (JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(failedItem).IsBkcSupportedPackage())
                {
                    updatesFailedCount++;
                }
            });
            int installedBkcUpdatesCount = 0;
            successfulUpdates?.ForEach(item =>
            {
                // An update counts only when BkcList.RemoveBkcHistory returns true for its release
                // id, and that call is made here, inside the calculation.
                if (BkcList.RemoveBkcHistory(item.ReleaseId))
                {
                    installedBkcUpdatesCount++;
                }
            });
            double penetrationRate = 0;
            int totalInstalled = updatesAlreadyInstalledCount + installedBkcUpdatesCount;
            // Failed updates enlarge the denominator but never the numerator, so they lower the
            // rate.
            int totalUpdates = totalsystemupdates + updatesAlreadyInstalledCount + updatesFailedCount;
            if (totalUpdates > 0)
            {
                // Example: 3 Bkc system updates, 2 already installed, 1 failed, 1 newly installed
                // gives (2 + 1) * 100.0 / (3 + 2 + 1) = 50.0.
                penetrationRate = (totalInstalled * 100.0) / totalUpdates;
            }
            // Two decimals, formatted with the current culture, so the decimal separator can be a
            // comma. An empty total yields "0.00".
            return (penetrationRate.ToString("0.00"));
        }

        /// <summary>
        /// To write non installed SVP Bkc Updates to registry.
        /// </summary>
        /// <param name="systemUpdates">Updates avaiable on the system.</param>
        public static void WriteNotInstalledUpdatesToBkcReg(List<TorritixUpdatePackageInfo> systemUpdates)
        {
            // clear the previous history
            BkcList.RemoveAllBkcHistory();

            // Add non installed BKC SVP updates to registry.
            systemUpdates?.ForEach(item =>
            {
                // Every item passed in is written, with no Bkc filter here, so the caller supplies
                // only the updates to record.
                BkcList.RememberNotInstalledBkc(item.ReleaseId, item.ComponentType);
                _Logger.Info($"Adding {item.ReleaseId} to Bkc non compliant list in registry.");
            }
            );

            // If there are no non installed SVP Bkc updates then still write empty array to registry.
            if (BkcList.CheckIfEmpty())
            {
                // The registry still receives an explicit empty array rather than no entry.
                BkcList.SetEmptyListInBkcNonCompliant();
                _Logger.Info($"No entry to be made in Bkc non compliant list in registry.");
            }

        }
    }
}
