using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.DCF.UA.Bradbury.API.Models;

namespace Torritix.DCF.UA.Bradbury.API.Interfaces
{
    /// <summary>
    /// The Bradbury update client APIs that the Bradbury API plugin publishes through the Unified Agent.
    /// Scan, download and apply return once the request is taken; their progress and final result (IsFinalResponse)
    /// arrive through <see cref="RaiseProgressChangedEvent"/>.
    /// </summary>
    public interface IBradburyAPIs
    {
        /// <summary>Progress of a scan, download or apply; the last one of a request carries its result or error.</summary>
        event EventHandler<OperationProgressChangedEventArgs> RaiseProgressChangedEvent;

        /// <summary>A telemetry event of the update service.</summary>
        event EventHandler<TelemetryEvent> TelemetryEvent;

        /// <summary>The update service's catalog has changed.</summary>
        event EventHandler CatalogChangedEvent;

        /// <summary>An update is available for an application registered for self update.</summary>
        event EventHandler<SelfUpdateNotificationInfo> SelfUpdateNotification;

        Task<CurrentProgressInfo> CheckServiceStateAsync();

        Task GetApplicableUpdatesDataAsync(string clientRequestID, ApplicationInfo appinfo, ProxyInfo proxyCredentials = null,
            Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null);

        Task ApplyUpdatesAsync(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents,
            ProxyInfo proxyCredentials = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null);

        Task DownloadUpdatesAsync(string clientRequestID, ApplicationInfo appinfo, List<TorritixUpdatePackageInfo> updateComponents,
            ProxyInfo proxyCredentials = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null);

        Task<DateTime> GetLastCheckForUpdateAsync(string clientRequestID, ApplicationInfo appinfo);

        Task<List<string>> GetInstalledComponentListAsync(string clientRequestID, ApplicationInfo appinfo);

        Task CancelCurrentOperationAsync(string clientRequestID, ApplicationInfo appinfo);

        Task<bool> RegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, SelfUpdateClient client);

        Task<bool> UnRegisterForSelfUpdate(string clientRequestID, ApplicationInfo appinfo, string componentId);
    }
}
