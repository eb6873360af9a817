using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Client.Framework.Agent;
using Torritix.DCF.UA.Bradbury.API.Interfaces;
using Torritix.DCF.UA.Bradbury.API.Models;
using Torritix.DCF.UA.Bradbury.API.SubAgent;
using Torritix.DTM.Client.Platinum;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Tests.Shell;

namespace Torritix.Tests.Bradbury
{
    /// <summary>
    /// A caller of the Bradbury API on this machine, in an AppDomain of its own whose registry and data folder are the
    /// running shell's (MONO_REGISTRY_PATH / TORRITIX_DATA_PATH / TORRITIX_NETTCP_PORT set before the domain starts): it
    /// starts the sub-agent as the starter does, finds IBradburyAPIs through the (stand-in) agent and follows the
    /// progress events of its requests. Answers are returned as text (the models do not cross AppDomains).
    /// </summary>
    public class BradburyCaller : MarshalByRefObject
    {
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(120);

        /// <summary>Request id and line of each progress event, written when it is raised (the plugin reuses one event object an operation).</summary>
        private readonly BlockingCollection<Tuple<string, string>> _Progress = new BlockingCollection<Tuple<string, string>>();
        private Thread _AgentThread;
        private IBradburyAPIs _Api;
        private List<TorritixUpdatePackageInfo> _Updates;

        public override object InitializeLifetimeService() => null;

        /// <summary>Starts the sub-agent; the update module is found in the Service folder of <paramref name="installPath"/>.</summary>
        public void Start(string installPath)
        {
            File.Delete(PlatinumClientSdkPlugin.RecordFile);
            _AgentThread = new Thread(BradburyAPISubAgent.StartSubAgent) { IsBackground = true };
            _AgentThread.Start();
            _Api = (IBradburyAPIs)Agent.FindPublishedInterface(typeof(IBradburyAPIs), TimeSpan.FromSeconds(60))
                   ?? throw new TimeoutException("IBradburyAPIs was not published");
            _Api.RaiseProgressChangedEvent += (sender, e) => _Progress.Add(Tuple.Create(e.ClientRequestID, Line(e)));
            // the caller's own service settings (the sub-agent bound them to the registry): the shell's folder, where
            // UpdateClient finds the update module to register, without changing the shell's own InstallPath
            Torritix.Obviria.Configuration.ConfigManager.Configure(typeof(ServiceCfg), new CacheProvider(new MemoryStorage()));
            ServiceCfg.InstallPath = installPath;
        }

        /// <summary>
        /// The user's telemetry consent (taken by the service when the application gives none), written to the shell's
        /// registry before the update module reads it.
        /// </summary>
        public void GiveTelemetryConsent()
        {
            Settings.General.UserConsent = true;
            // Mono writes a changed registry key to its file a few seconds later
            var registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            for (var watch = System.Diagnostics.Stopwatch.StartNew(); watch.Elapsed < TIMEOUT; Thread.Sleep(200))
            {
                if (Directory.EnumerateFiles(registry, "values.xml", SearchOption.AllDirectories).Any(file => File.ReadAllText(file).Contains("UserConsent")))
                {
                    return;
                }
            }
            throw new TimeoutException("the consent was not written");
        }

        public void Stop()
        {
            BradburyAPISubAgent.StoptSubAgent();
            _AgentThread?.Join(TimeSpan.FromSeconds(30));
        }

        /// <summary>"success|state|version|error code" of CheckServiceStateAsync.</summary>
        public string CheckServiceState()
        {
            var info = _Api.CheckServiceStateAsync().Result;
            return $"{info.IsSuccess}|{info.ServiceState}|{info.serviceVersion}|{info.ErrorDetails?.Code}";
        }

        public DateTime GetLastCheck(string app) => _Api.GetLastCheckForUpdateAsync("last-" + app, App(app)).Result;

        public string[] GetInstalledComponentList(string app) => _Api.GetInstalledComponentListAsync("installed-" + app, App(app)).Result.ToArray();

        /// <summary>The name of the exception the call ended with, or "none".</summary>
        public string Cancel(string app) => ShellClient.Outcome(() => _Api.CancelCurrentOperationAsync("cancel-" + app, App(app)).Wait());

        public string RegisterForSelfUpdate(string app) =>
            ShellClient.Outcome(() => _Api.RegisterForSelfUpdate("register-" + app, App(app), new SelfUpdateClient { AppName = app, ComponentID = "C1" }).Wait());

        public string UnRegisterForSelfUpdate(string app) => ShellClient.Outcome(() => _Api.UnRegisterForSelfUpdate("unregister-" + app, App(app), "C1").Wait());

        /// <summary>
        /// Runs a job ("scan", "download" of the scan's updates, "apply" of them) and returns what the progress events
        /// told: one line a progress event ("progress|stage|operation name"), the final one last
        /// ("final|error code|result"), where the result is the scan's return code and release ids, or the code of
        /// each update downloaded / applied.
        /// </summary>
        public string[] Run(string job, string app)
        {
            var request = job + "-" + Guid.NewGuid().ToString("N");
            Task call;
            switch (job)
            {
                case "scan":
                    call = _Api.GetApplicableUpdatesDataAsync(request, App(app));
                    break;
                case "download":
                    call = _Api.DownloadUpdatesAsync(request, App(app), _Updates);
                    break;
                default:
                    call = _Api.ApplyUpdatesAsync(request, App(app), _Updates);
                    break;
            }
            var seen = new List<string>();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed < TIMEOUT && !(seen.LastOrDefault()?.StartsWith("final|") ?? false))
            {
                if (_Progress.TryTake(out var e, TimeSpan.FromSeconds(1)) && e.Item1 == request)
                {
                    seen.Add(e.Item2);
                }
            }
            call.Wait(TIMEOUT);
            return seen.ToArray();
        }

        /// <summary>"tag|key=value;…" of each event the Platinum client SDK plugin recorded (time, id, tag, class, values).</summary>
        public string[] PlatinumEvents() =>
            File.Exists(PlatinumClientSdkPlugin.RecordFile)
                ? File.ReadAllLines(PlatinumClientSdkPlugin.RecordFile).Select(line => line.Split('\t')).Select(f => f[2] + "|" + f[4]).ToArray()
                : new string[0];

        private string Line(OperationProgressChangedEventArgs e)
        {
            return !e.IsFinalResponse && e.ErrorInfo == null
                ? $"progress|{e.Stage}|{e.OperationInfo?.OperationName}"
                : $"final|{e.ErrorInfo?.Code}|{Result(e)}";
        }

        private string Result(OperationProgressChangedEventArgs e)
        {
            if (e.ExtendedApplicableUpdatesData != null)
            {
                _Updates = e.ExtendedApplicableUpdatesData.PdkUpdates;
                // the scan's return code and failed catalogs as the service set them (ExtendedResults)
                var results = e.ExtendedApplicableUpdatesData.ExtendedResults;
                return "code=" + results["SCAN_RETURN_CODE"]
                       + " updates=" + string.Join(",", _Updates?.Select(update => update.ReleaseId).OrderBy(id => id) ?? Enumerable.Empty<string>())
                       + " failed=" + (results.TryGetValue("SCAN_INVALID_CATALOG_LIST", out var failed) ? string.Join(",", JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(failed)).Distinct()) : string.Empty);
            }
            if (e.UpdatesDownloadResult != null)
            {
                return string.Join(",", e.UpdatesDownloadResult.UpdateComponentDownloadResultList.Select(item => item.UpdateComponent.ReleaseId + "=" + item.Code).OrderBy(item => item));
            }
            if (e.ExtendedUpdatesApplyResult != null)
            {
                return string.Join(",", e.ExtendedUpdatesApplyResult.UpdateComponentApplyResultList.Select(item => item.UpdateComponent.ReleaseId + "=" + item.Code).OrderBy(item => item));
            }
            return e.ErrorInfo?.Message;
        }

        private static ApplicationInfo App(string name) => new ApplicationInfo { Name = name, Version = "1.0" };
    }
}
