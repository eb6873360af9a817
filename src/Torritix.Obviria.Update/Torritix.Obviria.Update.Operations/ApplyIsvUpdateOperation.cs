/*
 * Applies a chosen set of ISV device updates in four weighted stages: validating and scanning,
 * downloading, creating a system restore point, then applying. Cancellation is checked before each
 * stage, so a cancel never interrupts a stage that has started. Each valid device supplies only
 * its first listed update. A device whose update installs is locked in the ISV ignore list. If
 * apply returns any results, the ISV and PDK applicability caches are cleared and the inventory
 * XML file is archived.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain;

namespace Torritix.Obviria.Update.Operations
{
    class ApplyIsvUpdateOperation : UpdateOperation
    {
        public ApplyIsvUpdateOperation(ApplicationInfo applicationInfo, List<IsvDevice> updateComponents,
            ProxyInfo proxyInfo = null, Dictionary<string, object> extendedParameters = null,
            [System.Runtime.CompilerServices.CallerMemberName] string invocationName = null)
            :base(new UpdatesApplyRequest(applicationInfo, invocationName, new List<TorritixUpdatePackageInfo>(), false, extendedParameters), proxyInfo)
        {
            _UpdateComponents = updateComponents;
            // Marks the service monitor as busy with the ISV-update category while this operation
            // runs.
            _Monitor.BusyCategory = Configuration.ServiceStateMonitor.OperationCategory.UpdateIsv;
            _ExtendedParameters = extendedParameters;
        }

        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // The weights sum to 10, so Apply counts for half of the total progress.
                return new[]
                {
                    new StageWeight(ProgressStage.Scan, 1),
                    new StageWeight(ProgressStage.Download, 2),
                    new StageWeight(ProgressStage.PreApplyRestorePoint, 2),
                    new StageWeight(ProgressStage.Apply, 5),
                };
            }
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.Scan, "Scanning Isv Updates");

            // Only components that pass validation go on to download and apply; the invalid ones
            // are returned separately.
            List<IsvDevice> validIsvComponents = ValidateIsvUpdates(ApplicationIdentifier, _UpdateComponents, cancellationToken, 
                out List<IsvDevice> invalidIsvComponents);

            // The first entry of each device's Updates is the package used, and results are later
            // matched to devices on that same entry's ReleaseId.
            List<TorritixUpdatePackageInfo> updatePackageList = validIsvComponents.Select(
                isvComponent => isvComponent.Updates.First()).ToList();

            ExitStage(ProgressStage.Scan);

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.Download, "Downloading Isv Updates");
            List<UpdateComponentDownloadResult> downloadResults = Download(updatePackageList, _ExtendedParameters, cancellationToken);
            ExitStage(ProgressStage.Download);

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.PreApplyRestorePoint, "Creating system restore point");
            CreateSystemRestore();
            ExitStage(ProgressStage.PreApplyRestorePoint);
            // This check is the last point where cancelling avoids any change from applying
            // updates.
            AbortIfCanceled(cancellationToken);


            EnterStage(ProgressStage.Apply, "Applying Isv Updates");
            ExtendedUpdatesApplyResult applyResult = Apply(downloadResults, cancellationToken);

            var resultList = new List<ISVUpdateComponentApplyResult>();
            int totalInstalled = 0;

            foreach (ExtensibleUpdateComponentApplyResult result in applyResult.UpdateComponentApplyResultList)
            {
                resultList.Add(new ISVUpdateComponentApplyResult(result.Code, result.UpdateComponent));
                // The result code is decoded to decide whether the package was installed; other
                // outcomes are reported but add nothing to the count or the ignore list.
                var unitResult = new ApplyResultCodeUnit(result.Code);
                if (!unitResult.IsPackageInstalled)
                    continue;

                // If no valid device has this ReleaseId, the install is still counted but no lock
                // is added. For example, with two results of which one installed and matched,
                // totalInstalled ends at 1 and one lock is added.
                IsvDevice componentWithResult = validIsvComponents.Find(device => device.Updates[0].ReleaseId == result.UpdateComponent.ReleaseId);
                if (componentWithResult != null)
                {
                    IgnoreList.AddIsvLock(componentWithResult.ComponentId.ToString(), componentWithResult.Name);
                    _Logger.Info($"Id: {componentWithResult.ComponentId} Description: '{componentWithResult.Name}', added to ISV ignore list.");
                }
                totalInstalled++;
            }

            _Logger.Info($"Successfully installed [{totalInstalled}] of [{resultList.Count}] ISV updates");

            // The caches are cleared whenever any result exists, even if none installed.
            if (resultList.Count > 0)
            {
                ApplicabilityCache cache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Isv);
                if (cache != null)
                {
                    _Logger.Info("Clearing the ISV applicability cache.");
                    cache.ClearCache();
                    _Logger.ActivityNormal(ApplicationName, "Cleared the ISV applicability cache.", null, "Main");
                }
                cache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);
                if (cache != null)
                {
                    _Logger.Info("Clearing the PDK applicability cache.");
                    cache.ClearCache();
                    _Logger.ActivityNormal(ApplicationName, "Cleared the PDK applicability cache.", null, "Main");
                }
                ArchiveInventoryXmlFile();
            }
            ExitStage(ProgressStage.Apply);

            ReportOperationComplete();
            // The reboot flag is true if the code of any one result says a reboot is required.
            return new ISVUpdatesApplyResult(resultList, resultList.Any(item => new ApplyResultCodeUnit(item.Code).IsRebootRequired));
        }

        #region privateMembers
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplyIsvUpdateOperation));
        private readonly List<IsvDevice> _UpdateComponents;
        private Dictionary<string, object> _ExtendedParameters;
        #endregion

    }
}
