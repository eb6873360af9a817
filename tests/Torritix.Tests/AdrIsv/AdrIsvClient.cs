using System;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Update;
using Torritix.Tests.Shell;

namespace Torritix.Tests.AdrIsv
{
    /// <summary>
    /// A client application of the running shell (in its own AppDomain): each call goes through UpdateClient, the ISV ones
    /// through IUpdate (ShellClient.CallService).
    /// </summary>
    public class AdrIsvClient : ShellClient
    {
        private static readonly ApplicationInfo Application = new ApplicationInfo("AdrIsvTests", "1.0");

        /// <summary>
        /// Runs a driver restore (from the configured pack, or from cabFilePath) to its end: "Result|reboot required|drivers"
        /// (the names of the drivers installed from the pack) or the exception's "Type|message".
        /// </summary>
        public string ApplyDriverRestore(string cabFilePath = null)
        {
            using (var client = Open())
            {
                try
                {
                    var result = client.ApplyDriverRestoreAsync(CancellationToken.None, null, false,
                                                                cabFilePath: cabFilePath == null ? null : new Uri(cabFilePath)).GetAwaiter().GetResult();
                    return $"{result.GetType().Name}|{result.IsRebootRequired}|{string.Join(",", result.UpdatedDriverList.Select(driver => driver.DeviceName))}";
                }
                catch (Exception ex)
                {
                    return $"{ex.GetType().Name}|{ex.Message}";
                }
            }
        }

        /// <summary>
        /// The ISV scan, then ApplyAndLockISVUpdates of the devices it found: "componentId name: release IDs" of each
        /// device, then "release ID=code" of each update applied.
        /// </summary>
        public string[] ScanApplyAndLockIsv()
        {
            using (var client = Open())
            {
                var devices = Follow<ApplicableIsvUpdatesData>(client, service => service.GetApplicableISVUpdatesData(Application)).IsvUpdates;
                var applied = Follow<ISVUpdatesApplyResult>(client, service => service.ApplyAndLockISVUpdates(Application, devices));
                return devices.Select(device => device.ComponentId + " " + device.Name + ": " + string.Join(",", device.Updates.Select(update => update.ReleaseId)))
                              .Concat(applied.UpdateComponentApplyResultList.Select(item => item.UpdateComponent.ReleaseId + "=" + item.Code)).ToArray();
            }
        }

        /// <summary>"Id|Description" of each ISV lock.</summary>
        public string[] GetISVLocks()
        {
            return CallService(service => service.GetISVLocks()).Select(item => item.Id + "|" + item.Description).ToArray();
        }

        /// <summary>Unlocks the listed component of that ID.</summary>
        public void UnlockISVComponent(string id)
        {
            CallService(service =>
            {
                service.UnlockISVComponent(service.GetISVLocks().Single(item => item.Id == id));
                return id;
            });
        }

        public void UnlockAllISVComponents()
        {
            CallService(service =>
            {
                service.UnlockAllISVComponents();
                return 0;
            });
        }

        private static Torritix.Obviria.UpdateClient.UpdateClient Open()
        {
            return new Torritix.Obviria.UpdateClient.UpdateClient(Application);
        }
    }
}
