/*
 * Gets applicable updates through the base class's cached lookup, in the mode that ignores custom
 * lists, then narrows them with a caller-supplied serialized LINQ expression. The count is logged
 * before and after filtering, and the filtered list is returned as ApplicableUpdatesData.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Client = Torritix.Obviria.ServiceShell.Configuration.ClientApplicationInfo;
using Serialize.Linq.Nodes;

namespace Torritix.Obviria.Update.Operations
{
    internal class GetUpdatesIncludingIsvIgnore : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetUpdatesIncludingIsvIgnore));

        private readonly PluginManager _GlobalPluginManager;
        private readonly System.Uri _CatalogUri;
        /// <summary>
        /// Serialized expression handed to Applicability.ApplyFilter to select which updates are
        /// kept.
        /// </summary>
        private readonly ExpressionNode _Filter;

        #region constructors

        public GetUpdatesIncludingIsvIgnore(PluginManager globalPluginManager, ApplicationInfo applicationInfo, System.Uri catalogUri, ExpressionNode filter, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _CatalogUri = catalogUri;
            _Filter = filter;
            _GlobalPluginManager = globalPluginManager;
        }

        #endregion

        #region overrrides

        /// <summary>
        /// Filtering has weight 3 against 1 each for device and update scanning, so it takes three
        /// fifths of the 5 units.
        /// </summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                {
                    new StageWeight(ProgressStage.ScanningForDevices,1),
                    new StageWeight(ProgressStage.ScanningForUpdates,1),
                    new StageWeight(ProgressStage.ApplyingFilters,3)
                };
            }
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // The cached lookup returns a general result; the cast requires it to be
            // ApplicableUpdatesData and throws InvalidCastException otherwise.
            var pdkUpdates = ((ApplicableUpdatesData)GetPdkUpdatesWithCaching(UpdateOperationType.GetPdkUpdatesIgnoreCustomLists,
                                                      ApplicationIdentifier, _GlobalPluginManager, _CatalogUri, false, cancellationToken))
                .PdkUpdates;

            _Logger.Info(string.Format("Applicable updates: [{0}]", pdkUpdates.Count));

            // The filtered list replaces the unfiltered one, so the logged details and the
            // returned data show only the updates that passed; for example, 12 applicable updates
            // filtered down to 4 log 12 and then 4.
            pdkUpdates = Applicability.ApplyFilter(pdkUpdates, _Filter);

            _Logger.Info(string.Format("Updates after applying filter: [{0}]", pdkUpdates.Count));
            //Logging.Details after applying filters
            LogPdkUpdatesList(pdkUpdates);

            _Logger.Debug("Completed " + this.GetType().Name + " operation");

            ReportOperationComplete();
            return new ApplicableUpdatesData(pdkUpdates);
        }

        #endregion
    }
}
