/*
 * Fetches the applicable ISV updates through the base class's cached lookup, logs them, and
 * returns them wrapped in ApplicableIsvUpdatesData.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Client = Torritix.Obviria.ServiceShell.Configuration.ClientApplicationInfo;

namespace Torritix.Obviria.Update.Operations
{
    internal class GetIsvUpdates : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetIsvUpdates));

        #region constructors

        public GetIsvUpdates(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
        }

        #endregion

        #region overrrides

        /// <summary>
        /// Weights 3, 6 and 1 give update scanning the largest share of the 10 units; Main does not
        /// enter these stages itself.
        /// </summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                {
                    new StageWeight(ProgressStage.ScanningForDevices,3),
                    new StageWeight(ProgressStage.ScanningForUpdates,6),
                    new StageWeight(ProgressStage.ApplyingFilters,1)
                };
            }
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // False is passed here, as in GetPrescribedUpdates, while DownloadOperation's
            // prescribed call passes true.
            var applicableIsvUpdates = GetIsvUpdatesWithCaching(ApplicationIdentifier, false, cancellationToken);
            LogIsvUpdatesList(applicableIsvUpdates);

            _Logger.Debug("Completed " + this.GetType().Name + " operation");

            ReportOperationComplete();
            return new ApplicableIsvUpdatesData(applicableIsvUpdates);
        }

        #endregion
    }
}
