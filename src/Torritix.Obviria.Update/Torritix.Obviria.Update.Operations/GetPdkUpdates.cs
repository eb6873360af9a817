using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Newtonsoft.Json;
using Serialize.Linq.Nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    internal class GetPdkUpdates : UpdateOperation
    {
        /// <summary>
        /// Local Logger
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetPdkUpdates));

        /// <summary>
        /// LINQ filter expression to apply when selecting updates
        /// to be returned by the applicable updates operation.
        /// </summary>
        private readonly ExpressionNode _Filter;

        /// <summary>
        /// The well-known manifest location containing updates.
        /// </summary>
        private readonly PluginManager _GlobalPluginManager;

        /// <summary>
        /// The URI of the catalog source to use when performing the
        /// applicable updates operation.
        /// </summary>
        public readonly Uri _CatalogUri;

        /// <summary>
        /// Flag to indicate if client wants result with all error details
        /// </summary>
        private readonly bool _ExtendedResults;

        /// <summary>
        /// Holds extended parameter details
        /// </summary>
        public Dictionary<string, object> _ExtendedParameters;

        /// <summary>
        /// The stages to perform and their perform weight.
        /// </summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new StageWeight[]
                {
                    new StageWeight(ProgressStage.Start,   3),
                    new StageWeight(ProgressStage.Detect,  6),
                    new StageWeight(ProgressStage.Complete, 1),
                };
            }
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="GetPdkUpdates"/>
        /// operation type with the specified options.  Optionally includes
        /// a filter expression used to filter the results of the operation
        /// and describes catalog source to use when performing the operation.
        /// </summary>
        /// <param name="globalPluginManager">
        /// A plugin manager for the well-known manifest location updates.
        /// </param>
        /// <param name="applicationInfo">
        /// The name of the application requesting the operation.
        /// </param>
        /// <param name="catalogUri">
        /// The URI of the well-known manifest location containing updates.
        /// </param>
        /// <param name="filter">
        /// A LINQ filter expression to apply when selecting updates
        /// to be returned by the applicable updates operation.
        /// </param>
        /// <param name="extendedParameters">
        /// Dictionary containing extended field names and values pair
        /// </param>
        /// <param name="extendedResults">
        /// Flag to indicate if client wants result with all error details
        /// </param>
        /// <param name="invocationName">
        /// An optional string used in caller.
        /// </param>
        public GetPdkUpdates(PluginManager globalPluginManager, ApplicationInfo applicationInfo, Uri catalogUri, ExpressionNode filter, ProxyInfo proxyInfo,
                             Dictionary<string, object> extendedParameters = null, bool extendedResults = false, 
                             [System.Runtime.CompilerServices.CallerMemberName] string invocationName = null) : base(new OperationRequest(applicationInfo, invocationName), proxyInfo, extendedParameters)
        {
            _Filter = filter;
            _CatalogUri = catalogUri;
            _GlobalPluginManager = globalPluginManager;
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.FindUpdates;
            _ExtendedParameters = extendedParameters;
            _ExtendedResults = extendedResults;
        }

        /// <summary>
        /// The task body performed when this operation is started.
        /// Performs the applicable updates scan operation and returns the
        /// results via a completion event.
        /// </summary>
        /// <param name="cancellationToken">
        /// An operation cancellation token.
        /// </param>
        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            bool _isCatalogSourceECOnly = false;
            try
            {
                /* Set the base download location for domain models to access, this will be
                 * reset when the operation completes (inside the `finally` block) */
                Domain.RemoteFile.baseDownloadLocation = Domain.RemoteFile.OnlineBaseLocation("downloads.torritix.com");
                if (ExtendedParameters.CheckExtendedParamsExists(_ExtendedParameters))
                {
                    object BaseDownloadLocation = ExtendedParameters.GetValidExtendedParameter("BASE_DOWNLOAD_LOCATION", _ExtendedParameters);

                    if (BaseDownloadLocation != null)
                        Domain.RemoteFile.CheckBaseDownloadLocation((string)BaseDownloadLocation);

                    InventoryCollector.DRIVER_IMAGE_PATH = (string)ExtendedParameters.GetValidExtendedParameter("DRIVER_IMAGE_PATH", _ExtendedParameters);
                    InventoryCollector.DRIVER_IMAGE_VERSION = (string)ExtendedParameters.GetValidExtendedParameter("DRIVER_IMAGE_VERSION", _ExtendedParameters);
                    InventoryCollector.APP_COMPONENT_ID = (string)ExtendedParameters.GetValidExtendedParameter("APP_COMPONENT_ID", _ExtendedParameters);

                    object tmpObj =  ExtendedParameters.GetValidExtendedParameter("FORCE", _ExtendedParameters);
                    // If the force exists, assign the bool value.
                    if (tmpObj != null)
                        _isCatalogSourceECOnly = (bool)tmpObj; 
                        


                    object proxyFallbackToDirectConnectionObj = ExtendedParameters.GetValidExtendedParameter("PROXY_FALLBACK_TO_DIRECT_CONNECTION", _ExtendedParameters);
                    if (proxyFallbackToDirectConnectionObj != null)
                        Domain.RemoteFile._ProxyFallbackToDirectConnection = (bool)proxyFallbackToDirectConnectionObj;

                    if (ExtendedParameters.GetValidExtendedParameter("RING_ENABLED", this._ExtendedParameters) != null)
                    {
                        _Logger.Info("N-1 index catalog using");
                    }
                }
                _Logger.Info($"ForceScan option is set to {_isCatalogSourceECOnly}");

                ExtendedApplicableUpdatesData resultExtended = GetPdkUpdatesWithCaching(UpdateOperationType.GetPdkUpdates, ApplicationIdentifier, this._GlobalPluginManager, this._CatalogUri, false, cancellationToken, this._ExtendedParameters);
                List<TorritixUpdatePackageInfo> updates = resultExtended.PdkUpdates;
                int count = updates.Count;
                _Logger.Info($"{count} updates after initial scan.");
                LogPdkUpdatesList(updates);
                List<string> alreadyUpToDateList = resultExtended.GetUpToDateTorritixUpdatePackageInfoList();
                if (alreadyUpToDateList != null && alreadyUpToDateList.Count() > 0)
                {
                    _Logger.Info("SoftwareComponents which are already Up-To Date :");
                    List<TorritixUpdatePackageInfo> innerList = new List<TorritixUpdatePackageInfo>();
                    foreach(string str in alreadyUpToDateList)
                    {
                        innerList.Add(JsonConvert.DeserializeObject<TorritixUpdatePackageInfo>(str));
                    }
                    LogPdkUpdatesList(innerList);
                }

                
                if (resultExtended.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.Success)
                {
                    _Logger.Info("Deleting previously downloaded update(s) that are currently not applicable.");
                    Domain.Updates.DeleteNotApplicableFiles(updates);
                }
                
                if (count > 0)
                {
                    updates = Applicability.RemoveIsvLocks(updates);
                    int countAfterIsvLock = updates.Count;
                    if (countAfterIsvLock < count)
                    {
                        _Logger.Info($"{countAfterIsvLock} updates after removing ISV locks.");
                        LogPdkUpdatesList(updates);
                    }

                    int InventoryUpdateCountBeforeFilter = updates.Where(u => u.IsInventoryComponent == true).Count();
                    updates = Applicability.ApplyFilter(updates, this._Filter);
                    int countAfterFilter = updates.Count;
                    int InventoryUpdateCountAfterFilter = updates.Where(u => u.IsInventoryComponent == true).Count();

                    if (countAfterFilter < countAfterIsvLock)
                    {
                        _Logger.Info($"{countAfterFilter} total updates after applying filter.");
                        _Logger.Info($"{InventoryUpdateCountAfterFilter} inventoried updates after applying filter.");
                        LogPdkUpdatesList(updates);
                    }

                    if (countAfterFilter == 0)
                    {
                        _Logger.Info($"All results were removed by filtering");
                        resultExtended.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.ApplicabilityFilterRemovedAll);
                    }
                    else if (InventoryUpdateCountAfterFilter == 0 && InventoryUpdateCountBeforeFilter > 0)
                    {
                        resultExtended.SetScanResultCode(ExtendedApplicableUpdatesData.ScanReturnCodes.InventoryApplicabileFilterRemovedAll);
                    }
                    
                    if (InventoryUpdateCountAfterFilter == 0)
                    {
                        //  Request that the driver pack name is taken as the target version string.
                        resultExtended.SetScanAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.FlagRequestForDriverPackNameAsTargetVersionString);
                    }

                    if (countAfterFilter < count)
                    {
                        resultExtended.SetPdkUpdates(updates);
                    }
                }

                _Logger.Info($"Completed {GetType().Name} operation with return code {resultExtended.GetReturnCode()}");

                OperationResult result;
                if (_ExtendedResults)
                {
                    result = resultExtended;
                }
                else
                {
                    result = new ApplicableUpdatesData(updates);
                }
                ReportOperationComplete();
                return result;
            }
            finally
            {
                /* Reset the base download location */
                Domain.RemoteFile.baseDownloadLocation = Domain.RemoteFile.OnlineBaseLocation("downloads.torritix.com");
                /* Reset the INV tool path and version */
                InventoryCollector.DRIVER_IMAGE_PATH = string.Empty;
                InventoryCollector.DRIVER_IMAGE_VERSION = string.Empty;
                InventoryCollector.APP_COMPONENT_ID = string.Empty;
            }
        }
    }
}
