using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Updates downloaded and waiting to be installed (deferred self-updates), with the application that asked
    /// for them and the catalog they came from (IUpdate.GetPendingInstallUpdates).
    /// </summary>
    [DataContract]
    [Serializable]
    public class PendingInstallUpdatesData
    {
        public PendingInstallUpdatesData(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> pendingInstallUpdates, Uri catalogUri = null)
        {
            ApplicationInfo = applicationInfo;
            PendingInstallUpdates = pendingInstallUpdates ?? new List<TorritixUpdatePackageInfo>();
            CatalogUri = catalogUri;
        }

        [DataMember] public ApplicationInfo ApplicationInfo { get; private set; }

        [DataMember] public List<TorritixUpdatePackageInfo> PendingInstallUpdates { get; private set; }

        [DataMember] public Uri CatalogUri { get; private set; }
    }
}
