using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.Operations.Domain;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    internal sealed class GetInventoryDataOperation : UpdateOperation
    {
        /// <param name="applicationInfo">
        /// Provides the applicationName of the operation
        /// </param>
        /// <param name="proxyInfo">
        /// Proxy details used to reach the internet, if applicable.
        /// </param>
        /// <param name="invocationName">
        /// An optional string used in caller.
        /// </param>
        public GetInventoryDataOperation(ApplicationInfo applicationInfo, ProxyInfo proxyInfo,
                                  [System.Runtime.CompilerServices.CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo, null)
        {
            // The base constructor resets BusyCategory to None, so this override has to be made
            // here, in the derived body, after that has run.
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.FindUpdates;
        }

        /// <summary>
        /// The stages to perform and their perform weight.
        /// </summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // This is a single Detect stage, and a new array is built on each read.
                return new StageWeight[]
                {
                    new StageWeight(ProgressStage.Detect, 10)
                };
            }
        }

        /// <summary>
        /// The task body performed when this operation is started.
        /// Collects the system inventory and returns all the system managed components,
        /// or the error data of the inventory collection if it failed.
        /// </summary>
        /// <param name="cancellationToken">
        /// An operation cancellation token.
        /// </param>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // This is read only when no inventory comes back. It then carries the error data the
            // client uses to learn why collection failed.
            ExtendedApplicableUpdatesData _InventoryOperationData;

            // To collect the inventory data.
            Inventory inventory = GetSystemInventory(cancellationToken, out _InventoryOperationData);

            // A null inventory is the failure signal. Success returns InventoryData and failure
            // returns the extended data, so callers must check which result type they got.
            if (inventory != null)
            {
                // returns all the system managed component
                return new InventoryData(inventory);
            }
            else
            {
                // returns the error data, so the client is able to check the error reason
                return _InventoryOperationData;
            }
        }
    }
}
