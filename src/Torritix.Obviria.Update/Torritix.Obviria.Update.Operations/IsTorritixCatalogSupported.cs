/*
 * Answers whether the system appears in the index catalog and returns that answer wrapped in
 * IsTorritixCatalogSupportedResult.
 */
using System.Runtime.CompilerServices;
using System.Threading;

using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.Update.Operations
{
    internal class IsTorritixCatalogSupported : UpdateOperation
    {
        public IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Scan;
            // Flags the check to the monitor as a short scan.
            _Monitor.RemainingDuration = ServiceStateMonitor.EstimatedDuration.Short;
        }

        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                {
                    new StageWeight(ProgressStage.ScanningForUpdates,1),
                    new StageWeight(ProgressStage.DownloadingUpdates,3)
                };
            }
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // The catalog lookup receives ApplicationName, not ApplicationIdentifier, and its
            // boolean answer becomes the whole result.
            var resultData = new IsTorritixCatalogSupportedResult(IsSystemIdInIndexCatalog(ApplicationName, cancellationToken));
            ReportOperationComplete();
            return resultData;
        }
    }
}
