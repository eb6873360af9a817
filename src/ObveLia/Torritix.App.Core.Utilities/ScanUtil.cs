using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;

namespace Torritix.App.Core.Utilities
{
    /// <summary>Writes the outcome of a scan to the client's log.</summary>
    public static class ScanUtil
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ScanUtil));

        /// <summary>Logs the scan's return code, flags, failed catalogs, messages and the updates found.</summary>
        public static void LogExtendedScanResults(ExtendedApplicableUpdatesData data, ILog logger = null)
        {
            ILog log = logger ?? _Logger;
            if (data == null)
            {
                log.Warn("The scan returned no result");
                return;
            }

            log.Info(string.Format("Scan result: {0}", data.GetReturnCode()));
            foreach (var flag in data.GetAllAuxiliaryFlags())
            {
                log.Info(string.Format("Scan flag: {0}", flag));
            }
            foreach (var code in data.GetExtendedAuxiliaryScanCodes())
            {
                log.Info(string.Format("Scan error code: {0}", code));
            }
            foreach (string catalog in data.GetFailedCatalogList())
            {
                log.Warn(string.Format("Catalog could not be used: {0}", catalog));
            }
            foreach (string message in data.GetDiagnosticMessageList())
            {
                log.Info(string.Format("Scan message: {0}", message));
            }

            var updates = data.PdkUpdates;
            log.Info(string.Format("{0} applicable update(s)", updates == null ? 0 : updates.Count));
            if (updates != null)
            {
                foreach (var update in updates.Where(u => u != null))
                {
                    log.Info(string.Format("  {0} {1} ({2}, {3})", update.ReleaseId, update.Name, update.ComponentType?.Value, update.Criticality));
                }
            }
        }
    }
}
