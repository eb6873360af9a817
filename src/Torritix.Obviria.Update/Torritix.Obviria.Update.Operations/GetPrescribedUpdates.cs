/*
 * Runs a scan-category operation that asks the base class for the prescribed update list, logs it,
 * and returns it as ApplicableUpdatesData.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Client = Torritix.Obviria.ServiceShell.Configuration.ClientApplicationInfo;
using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.Obviria.Update.Operations
{
    internal class GetPrescribedUpdates : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetPrescribedUpdates));

        #region constructors

        public GetPrescribedUpdates(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            // Reports this operation to the monitor under Scan, whereas DownloadOperation uses
            // Busy.
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Scan;
        }

        #endregion

        #region overrrides

        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                {
                    new StageWeight(ProgressStage.ScanningForDevices, 3),
                    new StageWeight(ProgressStage.ScanningForUpdates, 6),
                    new StageWeight(ProgressStage.ApplyingFilters, 1)
                };
            }
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // This resolves to the base-class method of the same name, not to this class's
            // constructor; false is passed where DownloadOperation's consumer path passes true.
            var applicableUpdates = this.GetPrescribedUpdates(ApplicationIdentifier, false, cancellationToken);
            LogPdkUpdatesList(applicableUpdates);

            _Logger.Debug("Completed " + this.GetType().Name + " operation");

            var result = new ApplicableUpdatesData(applicableUpdates);

            // Completion is reported only after the result is built, so an exception from the scan
            // skips it.
            ReportOperationComplete();
            return result;
        }

        #endregion
    }
}
