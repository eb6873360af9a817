using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Serialize.Linq.Nodes;
using Torritix.Obviria.Update.Operations.Requests;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The update service: the WCF contract the update module's <c>Update</c> class implements and the service
    /// shell hosts. Operations that take time start on the service and return an operation id; the client polls
    /// <see cref="GetOperationProgress"/> and then <see cref="GetOperationResult"/>.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(nameof(UpdateKnownTypes.GetKnownTypes), typeof(UpdateKnownTypes))]
    public interface IUpdate
    {
        #region Logs and state

        [OperationContract]
        Stream GetActivityLog(ApplicationInfo applicationInfo, TimeRange timeRange, Language language, LogFormat logFormat = default(LogFormat), PackageType packageType = default(PackageType));

        [OperationContract]
        Stream GetUpdateHistory(ApplicationInfo applicationInfo);

        [OperationContract]
        DateTime GetLastCheck(ApplicationInfo applicationInfo);

        [OperationContract]
        DateTime GetLastUpdate(ApplicationInfo applicationInfo);

        [OperationContract]
        PendingInstallUpdatesData GetPendingInstallUpdates(ApplicationInfo applicationInfo);

        [OperationContract]
        List<string> GetInstalledComponentList(ApplicationInfo applicationInfo);

        #endregion

        #region Operations (each returns the operation id)

        [OperationContract]
        Guid GetInventoryData(ApplicationInfo applicationInfo);

        [OperationContract]
        Guid GetApplicableUpdatesData(
                ApplicationInfo applicationInfo,
                ExpressionNode filter = null,
                ProxyInfo proxyInfo = null,
                Uri catalogLocation = null,
                Dictionary<string, object> extendedParameters = null,
                bool extendedResults = false,
                bool overrideState = false);

        [OperationContract]
        Guid GetMandatoryUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null, Dictionary<string, object> extendedParameters = null);

        [OperationContract]
        Guid GetApplicableUpdatesIncludeIsvIgnoreData(ApplicationInfo applicationInfo, ExpressionNode filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null);

        [OperationContract]
        Guid GetApplicableISVUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null);

        [OperationContract]
        Guid DownloadUpdates(
                ApplicationInfo applicationInfo,
                List<TorritixUpdatePackageInfo> updateComponents,
                ProxyInfo proxyInfo = null,
                Uri catalogLocation = null,
                Dictionary<string, object> extendedParameters = null);

        [OperationContract]
        Guid ApplyUpdates(
                ApplicationInfo applicationInfo,
                List<TorritixUpdatePackageInfo> updateComponents,
                bool rebootConsent = false,
                ProxyInfo proxyInfo = null,
                Uri catalogLocation = null,
                Dictionary<string, object> extendedParameters = null,
                bool overrideState = false,
                bool extendedResults = false);

        [OperationContract]
        Guid ApplyDriverRestore(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri cabFilePath = null);

        [OperationContract]
        Guid ApplyDriverRestoreExtParams(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri cabFilePath = null, Dictionary<string, object> extendedParameters = null);

        [OperationContract]
        Guid ApplyAndLockISVUpdates(ApplicationInfo applicationInfo, List<IsvDevice> updateComponents, bool rebootConsent = false, ProxyInfo proxyInfo = null);

        [OperationContract]
        Guid IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo);

        #endregion

        #region Progress, result and control

        [OperationContract]
        OperationProgress GetCurrentOperationProgress();

        [OperationContract]
        OperationProgress GetOperationProgress(Guid operationId);

        [OperationContract]
        OperationRequest GetCurrentOperationRequest();

        [OperationContract]
        OperationResult GetOperationResult(Guid operationId);

        [OperationContract]
        void CancelCurrentOperation(ApplicationInfo applicationInfo);

        [OperationContract]
        void SetScheduledActionState(bool active);

        #endregion

        #region ISV locks

        [OperationContract]
        List<ISVComponent> GetISVLocks();

        [OperationContract]
        void UnlockISVComponent(ISVComponent isvComponent);

        [OperationContract]
        void UnlockAllISVComponents();

        #endregion

        #region Security, notifications, self-update

        [OperationContract]
        void InitSecurity(string mainModuleName, long initialSequence);

        [OperationContract]
        void ExecuteCustomNotificationCommand(Dictionary<string, string> commandsList);

        [OperationContract]
        CustomNotificationXML GetCustomNotificationDetails();

        [OperationContract]
        bool RegisterForSelfUpdate(ApplicationInfo applicationInfo, SelfUpdateClient client);

        [OperationContract]
        bool UnRegisterForSelfUpdate(ApplicationInfo applicationInfo, string componentId);

        #endregion
    }
}
