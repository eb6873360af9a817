/*
 * Runs one download pass for a caller-supplied list of update packages, in a scanning stage
 * followed by a downloading stage. Main first applies optional extended parameters to static
 * settings on RemoteFile. It then narrows the requested packages through ValidatePdkUpdates, using
 * a prescribed list only for consumer clients, and downloads the packages that pass. Packages that
 * come back paused or suspended are recorded as an interrupted operation when AUTO_RESUME is true.
 * RemoteFile's base download location is static and shared, so it is reset to the default both
 * before the run and in a finally block after it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using Torritix.Obviria.Configuration;
using Torritix.Obviria.InterruptOperations;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Client = Torritix.Obviria.ServiceShell.Configuration.ClientApplicationInfo;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    ///     An operation that downloads the package/payload for the series of given updates.
    /// </summary>
    internal class DownloadOperation : UpdateOperation
    {
        #region fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DownloadOperation));

        /// <summary>
        /// Never null after construction; it holds the caller's list itself rather than a copy, so
        /// later changes by the caller are seen by Main.
        /// </summary>
        public readonly List<TorritixUpdatePackageInfo> _UpdateComponents;
        private readonly PluginManager _GlobalPluginManager;
        /// <summary>
        /// May be null; it is passed as is to validation and download, and is also read for
        /// BASE_DOWNLOAD_LOCATION, PROXY_FALLBACK_TO_DIRECT_CONNECTION and AUTO_RESUME.
        /// </summary>
        public Dictionary<string, object> _ExtendedParameters;
        /// <summary>
        /// Passed to validation; when null, the interrupted-operation record gets an empty string
        /// in its place.
        /// </summary>
        public readonly System.Uri _CatalogUri;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadOperation"/> class.
        /// </summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <param name="updateComponents">The update components.</param>
        /// <param name="globalPluginManager">The global plugin manager.</param>
        /// <param name="proxyInfo">The proxy info.</param>
        /// <param name="catalogUri">The catalog URI.</param>
        /// <param name="extendedParameters">The extendedParameters(retryCount,resumeRequestId)</param>
        /// <param name="invocationName">Name of the invocation.</param>
        public DownloadOperation(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, PluginManager globalPluginManager, ProxyInfo proxyInfo = null, System.Uri catalogUri = null, Dictionary<string, object> extendedParameters=null, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            // A null list is replaced with an empty one, so the count logging and validation in
            // Main never see null.
            if (updateComponents == null)
            {
                _Logger.Debug("The list of updates to process was null");
                _UpdateComponents = new List<TorritixUpdatePackageInfo>();
            }
            else
            {
                _UpdateComponents = updateComponents;
            }

            _GlobalPluginManager = globalPluginManager;
            _CatalogUri = catalogUri;
            _Monitor.BusyCategory = ServiceStateMonitor.OperationCategory.Busy;
            _ExtendedParameters = extendedParameters;
        }

        #endregion

        #region overrides

        /// <summary>
        /// Scanning has weight 20 and downloading 80, four times as much; when nothing is
        /// applicable, the downloading stage is never entered.
        /// </summary>
        protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                {
                    new StageWeight(ProgressStage.ScanningForUpdates, 20),
                    new StageWeight(ProgressStage.DownloadingUpdates, 80)
                };
            }
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            try
            {
                UpdatesDownloadResult result;

                var suspendedIds = new List<TorritixUpdatePackageInfo>();

                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.ScanningForUpdates, "Scanning Updates");

                _Logger.Info("Application name: " + ApplicationName);

                _Logger.Info(string.Format("Updates [{0}] received to process", _UpdateComponents.Count));

                //Reset to the default download location before using the DownloadOperation.
                Torritix.Obviria.Update.Operations.Domain.RemoteFile.baseDownloadLocation = Torritix.Obviria.Update.Operations.Domain.RemoteFile.OnlineBaseLocation("downloads.torritix.com");

                var isAutoResume = false;

                // Extended parameters are applied after the default location is restored, so
                // BASE_DOWNLOAD_LOCATION overrides it for this run only; the finally block puts
                // the default back.
                if (ExtendedParameters.CheckExtendedParamsExists(_ExtendedParameters))
                {
                    ApplyUpdateOperation.LogExtendedParameters(_ExtendedParameters);
                    
                    var downloadLocation = ExtendedParameters.GetValidExtendedParameter("BASE_DOWNLOAD_LOCATION", _ExtendedParameters);
                    if (downloadLocation != null)
                    {
                        // The entry is cast to string, so a value of any other type throws
                        // InvalidCastException here, and the finally reset still runs.
                        Domain.RemoteFile.CheckBaseDownloadLocation((string)downloadLocation);
                    }

                    var proxyfallbackToDirectConnection = ExtendedParameters.GetValidExtendedParameter("PROXY_FALLBACK_TO_DIRECT_CONNECTION", _ExtendedParameters);
                    if (proxyfallbackToDirectConnection != null)
                    {
                        // Unlike the download location, this static setting is not restored by the
                        // finally block, so it stays in effect after the operation.
                        RemoteFile._ProxyFallbackToDirectConnection = (bool)proxyfallbackToDirectConnection;
                    }
                    // A missing or null entry casts to a null bool?, which does not equal true, so
                    // only an explicit true turns auto-resume on.
                    isAutoResume = (bool?)ExtendedParameters.GetValidExtendedParameter("AUTO_RESUME", _ExtendedParameters) == true;
                }

                List<TorritixUpdatePackageInfo> prescribed;
                // Only consumer clients fetch a prescribed list, passing true; other clients
                // validate against an empty set.
                if (Torritix.Obviria.UserSettings.Configuration.Constants.Client.IsConsumerClient(ApplicationName))
                {
                    _Logger.Debug("Consumer client getting prescribed updates list");
                    prescribed = GetPrescribedUpdates(this.ApplicationIdentifier, true, cancellationToken);
                }
                else
                {
                    prescribed = new List<TorritixUpdatePackageInfo>();
                    _Logger.Debug("Non consumer client ignores prescribed updates list");
                }

                var prescribedUpdates = new HashSet<TorritixUpdatePackageInfo>(prescribed);
                List<TorritixUpdatePackageInfo> invalidUpdates;
                ExtendedApplicableUpdatesData extendedApplicableUpdatesData;
                // The packages to download are returned; the rejected packages and the scan status
                // come back through the out parameters.
                var applicableUpdates = ValidatePdkUpdates(ApplicationIdentifier, prescribedUpdates, _UpdateComponents, _GlobalPluginManager, _CatalogUri, cancellationToken, out invalidUpdates, out extendedApplicableUpdatesData, _ExtendedParameters);

                _Logger.Info(string.Format("Valid Updates [{0}]", applicableUpdates.Count));
                for (int i = 0; i < applicableUpdates.Count; i++)
                {
                    _Logger.Info(string.Format("[{0}] {1}, {2}, {3}", i + 1, applicableUpdates[i].ReleaseId, applicableUpdates[i].Name, applicableUpdates[i].VendorVersion));
                }

                // The invalid list is logged only after a successful scan; otherwise a single
                // scan-error message is logged instead.
                if (extendedApplicableUpdatesData.GetReturnCode() == ExtendedApplicableUpdatesData.ScanReturnCodes.ScanSuccessful)
                {
                    _Logger.Info(string.Format("Invalid Updates [{0}]", invalidUpdates.Count));

                    if (invalidUpdates.Count > 0)
                    {
                        for (int i = 0; i < invalidUpdates.Count; i++)
                        {
                            _Logger.Info(string.Format("[{0}] {1}, {2}, {3}", i + 1, invalidUpdates[i].ReleaseId, invalidUpdates[i].Name, invalidUpdates[i].VendorVersion));
                        }
                    }
                }
                else
                {
                    _Logger.Info("Requested updates could not be validated, due to scan errors.");
                }

                ExitStage(ProgressStage.ScanningForUpdates);

                AbortIfCanceled(cancellationToken);

                // Starts empty so that, with nothing applicable, the result still wraps an empty
                // list.
                var list = new List<UpdateComponentDownloadResult>();
                if (applicableUpdates.Count > 0)
                {
                    EnterStage(ProgressStage.DownloadingUpdates, "Downloading Updates");

                    list = Download(applicableUpdates, _ExtendedParameters, cancellationToken);

                    // Only results coded Paused or SuspendedDownloading are kept for resumption.
                    suspendedIds = list.Where(item => item.Code == DownloadResultCode.Paused || item.Code == DownloadResultCode.SuspendedDownloading).Select(item => item.UpdateComponent).ToList();

                    // Recorded only when AUTO_RESUME was true and at least one package stopped
                    // early; the record is marked system-initiated with request type Apply.
                    if (isAutoResume && suspendedIds.Count > 0)
                    {
                        var operation = new InterruptedOperations();
                        operation.AddInterruptedOperation(InterruptedOperationsTypes.Download, InterruptionTypes.SystemInitiated, suspendedIds, _CatalogUri?.ToString() ?? string.Empty, ApplicationInfo, SuspendedRequestType.Apply);
                    }

                    ExitStage(ProgressStage.DownloadingUpdates);
                }

                result = new UpdatesDownloadResult(list);

                ReportOperationComplete();
                return result;
            }
            finally
            {
                //Use to default value after download operation.
                Torritix.Obviria.Update.Operations.Domain.RemoteFile.baseDownloadLocation = Torritix.Obviria.Update.Operations.Domain.RemoteFile.OnlineBaseLocation("downloads.torritix.com");
            }
        }

        #endregion
    }
}
