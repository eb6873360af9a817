using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.UpdateClient
{
    /// <summary>
    /// The ISV members of the client: ISV scan, apply-and-lock, and the ISV lock list.
    /// </summary>
    public partial class UpdateClient
    {
        #region ISV

        /// <summary>
        /// Scans the system for applicable ISV (independent software vendor) driver updates.
        /// </summary>
        public Task<ApplicableIsvUpdatesData> GetApplicableISVUpdatesDataAsync(
                CancellationToken cancellationToken,
                IProgress<OperationProgress> progress,
                ProxyInfo proxyInfo = null)
        {
            return RunOperationAsync<ApplicableIsvUpdatesData>(
                service => service.GetApplicableISVUpdatesData(_ApplicationInfo, proxyInfo),
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Downloads and installs the first update of each ISV device, then locks the installed devices.
        /// </summary>
        public Task<ISVUpdatesApplyResult> ApplyAndLockISVUpdatesAsync(
                List<IsvDevice> updateComponents,
                CancellationToken cancellationToken,
                bool rebootConsent,
                IProgress<OperationProgress> progress,
                ProxyInfo proxyInfo = null)
        {
            return RunOperationAsync<ISVUpdatesApplyResult>(
                service => service.ApplyAndLockISVUpdates(_ApplicationInfo, updateComponents, rebootConsent, proxyInfo),
                progress,
                cancellationToken);
        }

        /// <summary>
        /// The ISV components locked by an ISV apply.
        /// </summary>
        public List<ISVComponent> GetISVLocks()
        {
            return Call(service => service.GetISVLocks());
        }

        /// <summary>
        /// Removes one component (as listed by <see cref="GetISVLocks"/>) from the ISV lock list.
        /// </summary>
        public void UnlockISVComponent(ISVComponent isvComponent)
        {
            Call(service => service.UnlockISVComponent(isvComponent));
        }

        /// <summary>
        /// Empties the ISV lock list.
        /// </summary>
        public void UnlockAllISVComponents()
        {
            Call(service => service.UnlockAllISVComponents());
        }

        #endregion
    }
}
