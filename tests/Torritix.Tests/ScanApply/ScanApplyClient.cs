using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Update;
using Torritix.Tests.Shell;

namespace Torritix.Tests.ScanApply
{
    /// <summary>
    /// A client application of the running shell (in the client AppDomain), "DPO" (one of the vendor's clients, so
    /// the service reads the custom catalog settings): the operations UpdateClient offers go through it; the scans it
    /// has no method for are started on the IUpdate channel of the module it registered (ServiceFactoryPool) and
    /// followed to their result by UpdateClient.
    /// </summary>
    public class ScanApplyClient : ShellClient
    {
        public const string APPLICATION = "DPO";

        private readonly ApplicationInfo _Application = new ApplicationInfo(APPLICATION, "1.0");

        /// <summary>Return code, release IDs and auxiliary flags of GetApplicableUpdatesData.</summary>
        public string[] Scan()
        {
            using (var client = Open())
            {
                var result = Wait(client.GetApplicableUpdatesDataAsync(CancellationToken.None, null));
                return new[] { result.GetReturnCode().ToString(), Ids(result.PdkUpdates), string.Join(",", result.GetAllAuxiliaryFlags()) };
            }
        }

        /// <summary>Release IDs of GetApplicableUpdatesIncludeIsvIgnoreData.</summary>
        public string ScanIncludingIsvIgnore()
        {
            return Ids(Follow<ApplicableUpdatesData>(service => service.GetApplicableUpdatesIncludeIsvIgnoreData(_Application)).PdkUpdates);
        }

        /// <summary>"release ID=download URI" of each update of GetMandatoryUpdatesData (used by the Online tests).</summary>
        public string[] ScanMandatory()
        {
            return Follow<ApplicableUpdatesData>(service => service.GetMandatoryUpdatesData(_Application)).PdkUpdates
                   .Select(update => update.ReleaseId + "=" + update.DownloadUri).OrderBy(item => item).ToArray();
        }

        /// <summary>"component ID name: release IDs" of each device of GetApplicableISVUpdatesData (used by the Online tests).</summary>
        public string[] ScanIsv()
        {
            return Follow<ApplicableIsvUpdatesData>(service => service.GetApplicableISVUpdatesData(_Application)).IsvUpdates
                   .Select(device => device.ComponentId + " " + device.Name + ": " + Ids(device.Updates)).ToArray();
        }

        /// <summary>Result type, system ID and whether devices were found, of GetInventoryData.</summary>
        public string Inventory()
        {
            using (var client = Open())
            {
                var inventory = (Wait(client.GetInventoryDataAsync(CancellationToken.None, null)) as InventoryData)?.Inventory;
                return inventory == null ? "no inventory" : inventory.System.SystemId.ToString("X4") + ":" + (inventory.DeviceList.Count > 0);
            }
        }

        public bool IsTorritixCatalogSupported()
        {
            return Follow<IsTorritixCatalogSupportedResult>(service => service.IsTorritixCatalogSupported(_Application, null)).IsSupported;
        }

        public DateTime GetLastCheck()
        {
            using (var client = Open())
            {
                return client.GetLastCheck();
            }
        }

        /// <summary>
        /// Scans, downloads and applies what the scan found; returns "download: ID=code ...", "apply: ID=code ...",
        /// "reboot: bool", "pending: IDs" and "installed: IDs".
        /// </summary>
        public string[] DownloadAndApply()
        {
            using (var client = Open())
            {
                var updates = Wait(client.GetApplicableUpdatesDataAsync(CancellationToken.None, null)).PdkUpdates;
                var download = Wait(client.DownloadUpdatesAsync(updates, CancellationToken.None, null));
                var apply = Wait(client.ApplyUpdatesAsync(updates, CancellationToken.None, false, null));
                var pending = CallService(service => service.GetPendingInstallUpdates(_Application));
                return new[]
                {
                    "download: " + string.Join(" ", download.UpdateComponentDownloadResultList.Select(item => item.UpdateComponent.ReleaseId + "=" + item.Code).OrderBy(item => item)),
                    "apply: " + string.Join(" ", apply.UpdateComponentApplyResultList.Select(item => item.UpdateComponent.ReleaseId + "=" + item.Code).OrderBy(item => item)),
                    "reboot: " + apply.IsRebootRequired,
                    "pending: " + Ids(pending?.PendingInstallUpdates ?? new List<TorritixUpdatePackageInfo>()),
                    "installed: " + string.Join(",", client.GetInstalledComponentList().OrderBy(item => item)),
                };
            }
        }

        private T Follow<T>(Func<IUpdate, Guid> start)
            where T : OperationResult
        {
            using (var client = Open())
            {
                return Follow<T>(client, start);
            }
        }

        private static string Ids(IEnumerable<TorritixUpdatePackageInfo> updates)
        {
            return string.Join(",", updates.Select(update => update.ReleaseId).OrderBy(id => id));
        }

        private Torritix.Obviria.UpdateClient.UpdateClient Open()
        {
            return new Torritix.Obviria.UpdateClient.UpdateClient(_Application);
        }
    }
}
