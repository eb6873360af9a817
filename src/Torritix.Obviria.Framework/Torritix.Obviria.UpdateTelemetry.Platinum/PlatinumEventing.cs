/*
 * Sends update, download, BIOS, ring, heartbeat, ping and compliance telemetry events to a
 * telemetry provider, and sends a copy of each through a second event route. An instance is built
 * with the application name, version, a holding folder and a consent flag; nothing is set up until
 * the first Send call. Each Send method checks consent, then calls Initialize, which writes folder
 * and start-delay keys into the executable's config file, reads the hosting service's file version
 * over WMI and builds the provider. Each event is then passed to the provider and to
 * SendTelemetryEvent, which turns it into a tagged dictionary. Dispose releases the provider.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UpdateTelemetry.Telemetry;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    /// <summary>
    /// Send methods can be called in any order, since each one calls Initialize itself; Initialize
    /// only needs an explicit call to set up the provider before the first send.
    /// </summary>
    public class PlatinumEventing : IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LogManager));
        private readonly string _applicationName;
        private readonly string _applicationVersion;
        private readonly int _timeout;
        private readonly IWebProxy _proxy;
        /// <summary>
        /// Null until Initialize succeeds; every Send method checks it together with _isInitialized
        /// before building an event.
        /// </summary>
        private ITelemetryProvider _telemetryProvider;
        /// <summary>
        /// Fixed at construction. When false, every Send method except SendBKCData returns at once,
        /// so no config file is written and no provider is built.
        /// </summary>
        private readonly bool _userConsent;
        /// <summary>
        /// Folder that is created if missing and written to the PlatinumFolderPath appSetting
        /// during Initialize.
        /// </summary>
        private readonly string _telemetryPath;
        /// <summary>
        /// Set to true only after the provider is built, so a failed Initialize leaves it false and
        /// the next Send call tries again.
        /// </summary>
        private bool _isInitialized;
        static readonly ServiceStateMonitor _monitor = StateMonitorFactory.GetInstance();

        public const string ConnectionUrl = "https://tm-sdk.platinumai.net";

        /// <summary>
        /// The telemetry server: the appSetting PlatinumConnectionUrl, else <see cref="ConnectionUrl"/>.
        /// </summary>
        public static string ServerUrl => ConfigurationManager.AppSettings["PlatinumConnectionUrl"] ?? ConnectionUrl;

        public void Initialize()
        {
            // Repeat calls do nothing once a provider exists, so every Send method can call this
            // without building a second provider.
            if (_isInitialized) return;

            try
            {
                _Logger.Info("Eventing: Initialization started");

                // This assignment replaces the process-wide protocol set rather than adding to it,
                // so every ServicePointManager connection in the process is limited to TLS 1.2
                // from here on.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The two appSettings are written and refreshed before the provider is
                // constructed. This method swallows its own errors, so a read-only config file
                // does not stop initialization.
                ConfigureTelemetryApplicationSettings();

                var torritixConnect = new Guid("00000000-0000-0000-0000-000000000000");
                var torritixSecret = new Guid("00000000-0000-0000-0000-000000000000");

                // Guid.ToString gives the 36-character hyphenated form, which is uppercased here
                // to make the ApiKey and Secret strings.
                string digits = torritixConnect.ToString().ToUpperInvariant();
                string hexKey = torritixSecret.ToString().ToUpperInvariant();
                var onboardingSettings = new OnboardingConfig()
                {

                    ApiKey = digits,
                    Secret = hexKey,
                    SecurityApiUrl = ServerUrl
                };
                // Empty when the process is not a service or its executable cannot be read; see
                // GetServiceVersion.
                var version = GetServiceVersion();
                var configuration = new PlatinumConfiguration(onboardingSettings)
                {
                    UserProxy = _proxy,
                    Timeout = _timeout,
                    ApplicationVersion = version
                };

                _telemetryProvider = new PlatinumProvider(configuration);
                _isInitialized = true;

                _Logger.Info("Eventing: Initialization completed");
            }
            catch (Exception ex)
            {

                // The failure is logged at Info level and swallowed, so callers never see it. The
                // Send method that called Initialize then returns quietly because the flag is
                // false.
                _Logger.Info("Eventing: Initialization failed", ex);
                // The provider is assigned only on the line before the flag is set, so it is
                // usually still null here. The null-conditional call covers that case.
                _telemetryProvider?.Dispose();
                _isInitialized = false;
            }

        }

        /// <summary>
        /// Returns the FileVersion of the executable of the Windows service running in this
        /// process, or an empty string when there is no match or an error occurs.
        /// </summary>
        private static string GetServiceVersion()
        {
            try
            {
                var pid = Process.GetCurrentProcess().Id;
                // Win32_Service rows carry the hosting process id, so this finds the service or
                // services whose process is the current one.
                var service = string.Format("SELECT * FROM Win32_Service WHERE ProcessId = {0}", pid);

                var search = new ManagementObjectSearcher(service);
                // Only the first row is used: it either returns a version or breaks out, and the
                // method falls through to return an empty string.
                foreach (var mc in search.Get())
                {
                    // PathName is often quoted, for example "C:\Svc\svc.exe" with quotes;
                    // stripping invalid path characters removes the quotes so the result can be
                    // used as a file path.
                    var data = RemoveInvalidPathCharacters(mc["PathName"].ToString());
                    if (string.IsNullOrWhiteSpace(data)) break;
                    // FileVersion can itself be null when the file has no version resource, and
                    // that null is returned as is.
                    return FileVersionInfo.GetVersionInfo(data).FileVersion;

                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Unable to query Win32_Service");
                Trace.WriteLine(e.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a copy of the path without any character found in Path.GetInvalidPathChars,
        /// keeping the other characters in their original order. An empty input gives an empty
        /// result, and a null input throws in the foreach.
        /// </summary>
        private static string RemoveInvalidPathCharacters(string path)
        {
            var result = new StringBuilder();
            var invalidChars = Path.GetInvalidPathChars();
            foreach (char c in path)
            {
                if (invalidChars.Contains(c))
                    continue;
                result.Append(c);
            }
            return result.ToString();
        }

        //Directory may already exist. Hence returning a bool value.
        private bool CreateTelemetryHoldingDirectory()
        {
            try
            {
                // Returns true only when this call created the folder. An existing folder and a
                // failed creation both return false.
                if (!Directory.Exists(_telemetryPath))
                {
                    Directory.CreateDirectory(_telemetryPath);
                    Trace.WriteLine("Created directory " + _telemetryPath);
                    return true;
                }
            }
            catch
            {
                Trace.WriteLine("Unable to create directory " + _telemetryPath);
            }
            return false;
        }

        /// <summary>
        /// Writes PlatinumFolderPath and DelayedStartInSeconds (set to 1) into the executable's
        /// config. If writing the first key throws, the second is skipped, and the error goes only
        /// to Trace.
        /// </summary>
        private void ConfigureTelemetryApplicationSettings()
        {
            try
            {
                CreateTelemetryHoldingDirectory();
                SetAppSettingsKeyValue("PlatinumFolderPath", _telemetryPath);
                SetAppSettingsKeyValue("DelayedStartInSeconds", "1");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        private void SetAppSettingsKeyValue(string key, string value)
        {
            // The config file is reopened on each call, so each key is saved separately.
            System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // An existing key is overwritten and a missing one is added, so calling this again
            // with the same key never creates a duplicate entry.
            if (configuration.AppSettings.Settings.AllKeys.Contains(key))
            {
                configuration.AppSettings.Settings[key].Value = value;
            }
            else
            {
                configuration.AppSettings.Settings
                    .Add(new KeyValueConfigurationElement(key, value));
            }

            // Saving in Modified mode writes only the changed entries. RefreshSection drops the
            // cached section so that ConfigurationManager.AppSettings in this process reads the
            // new value.
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Only stores the arguments; no file, network or provider work happens here. With the
        /// default userConsent of false, most Send methods never do anything.
        /// </summary>
        public PlatinumEventing(string applicationName, string applicationVersion, string telemetryPath, IWebProxy proxy = null, bool userConsent = false, int timeout = 60)
        {
            _applicationName = applicationName;
            _applicationVersion = applicationVersion;
            _telemetryPath = telemetryPath;
            _userConsent = userConsent;
            _timeout = timeout;
            _proxy = proxy;
        }

        public void SendUpdateStartedEvent(string componentId, string componentType, string releaseId, string installedVersion, string customCatalog, 
            string systemID, string ringEnabled)
        {

            // This is the consent gate; Initialize is not reached without it.
            if (!_userConsent) return;
            Initialize();

            // Covers a failed Initialize: the event is dropped without any error.
            if (_isInitialized == false || _telemetryProvider == null) return;

            var updateStartedEvent = new UpdateStarted
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                ComponentId = componentId,
                ComponentType = componentType,
                InstalledVersion = installedVersion,
                ReleaseId = releaseId,
                CustomCatalog = customCatalog,
                SystemID = systemID,
                RingEnabled = ringEnabled

            };

            // The same event object goes to two routes in turn. Exceptions from the provider call
            // are not caught here and reach the caller, while the second route catches and logs
            // its own.
            _telemetryProvider.Send(updateStartedEvent);
            SendTelemetryEvent(updateStartedEvent);
        }

        /// <summary>
        /// The optional arguments default to the text N/A, so the event always carries a value for
        /// them.
        /// </summary>
        public void SendUpdateCompletedEvent(string componentId, string componentType, string releaseId, string installedVersion,
            string returnCode, string customCatalog, string systemID, string ringEnabled, string executionArguments = "N/A", string cyclesCompleted = "N/A",
            string attemptsCompleted = "N/A", string customData = "N/A")
        {

            if (!_userConsent) return;
            Initialize();
			
            // Drops the event when the provider could not be built.
            if (_isInitialized == false || _telemetryProvider == null) return;

            var updateCompletedEvent = new UpdateCompleted
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                ComponentId = componentId,
                ComponentType = componentType,
                CustomReturnData = customData,
                ExecutionReturnCode = returnCode,
                InstalledVersion = installedVersion,
                ReleaseId = releaseId,
                ArgList = executionArguments,
                CustomCatalog = customCatalog,
                SystemID = systemID,
                RingEnabled = ringEnabled,
                Attempt = cyclesCompleted,
                Session = attemptsCompleted
            };
            // Sent to the provider first, then copied into the second route by SendTelemetryEvent.
            _telemetryProvider.Send(updateCompletedEvent);
            SendTelemetryEvent(updateCompletedEvent);
        }

        /// <summary>
        /// customData defaults to N/A; returnCode is passed through as text without any checks.
        /// </summary>
        public void SendUpdateFailedEvent(string componentId, string componentType, string releaseId, string installedVersion, string returnCode, string customCatalog,
            string systemID, string ringEnabled, string customData = "N/A")
        {
            if (!_userConsent) return;
            Initialize();

            if (_isInitialized == false || _telemetryProvider == null) return;

            var updateFailedEvent = new UpdateFailed
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                ComponentId = componentId,
                ComponentType = componentType,
                CustomReturnData = customData,
                ExecutionReturnCode = returnCode,
                InstalledVersion = installedVersion,
                ReleaseId = releaseId,
                CustomCatalog = customCatalog,
                SystemID = systemID,
                RingEnabled = ringEnabled

            };

            // Exceptions from the provider reach the caller; SendTelemetryEvent catches its own.
            _telemetryProvider.Send(updateFailedEvent);
            SendTelemetryEvent(updateFailedEvent);
        }

        /// <summary>
        /// Unlike the update events, download events carry no component, catalog or system fields,
        /// only file, release and URL.
        /// </summary>
        public void SendDownloadStartedEvent(string url, string fileName, string releaseId)
        {
            if (!_userConsent) return;
            Initialize();
            if (_isInitialized == false || _telemetryProvider == null) return;

            var downloadRequestEvent = new DownloadStarted
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                FileName = fileName,
                ReleaseId = releaseId,
                Url = url
            };
            _telemetryProvider.Send(downloadRequestEvent);
            SendTelemetryEvent(downloadRequestEvent);
        }

        /// <summary>
        /// FileSize and FailureCode are strings, copied into the event without any parsing.
        /// </summary>
        public void SendDownloadFailedEvent(string failureCode, string fileHash, string fileName, string fileSize, string releaseId, string url)
        {
            if (!_userConsent) return;
            Initialize();
            if (_isInitialized == false || _telemetryProvider == null) return;

            var downloadFailedEvent = new DownloadFailed
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                FailureCode = failureCode,
                FileHash = fileHash,
                FileName = fileName,
                FileSize = fileSize,
                ReleaseId = releaseId,
                Url = url,
            };
            // Goes to the provider and to the second route, in the same order as the other Send
            // methods.
            _telemetryProvider.Send(downloadFailedEvent);
            SendTelemetryEvent(downloadFailedEvent);
        }

        public void SendDownloadCompletedEvent(string fileName, string fileHash, string releaseId, string url)
        {
            if (!_userConsent) return;
            Initialize();
            if (_isInitialized == false || _telemetryProvider == null) return;

            var downloadCompleted = new DownloadCompleted
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                FileHash = fileHash,
                FileName = fileName,
                ReleaseId = releaseId,
                Url = url
            };
            _telemetryProvider.Send(downloadCompleted);
            SendTelemetryEvent(downloadCompleted);
        }
        
        /// <summary>
        /// The two counters default to N/A when the caller does not pass them.
        /// </summary>
        public void SendBiosUpdatedEvent(string installedVersion, string releaseId, string executionArguments, string systemID, string cyclesCompleted = "N/A",
            string attemptsCompleted = "N/A")
        {
            if (!_userConsent) return;
            Initialize();
            if (_isInitialized == false || _telemetryProvider == null) return;

            var updatedBios = new BiosUpdated
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                InstalledVersion = installedVersion,
                ReleaseId = releaseId,
                ArgList = executionArguments,
                SystemID = systemID,
                Attempt = cyclesCompleted,
                Session = attemptsCompleted
            };
            _telemetryProvider.Send(updatedBios);
            SendTelemetryEvent(updatedBios);
        }
        
        /// <summary>
        /// Carries only the ring id besides the application name and version.
        /// </summary>
        public void SendRingIdAssignedEvent(string ringId)
        {
            if (!_userConsent) return;
            Initialize();
            if (_isInitialized == false || _telemetryProvider == null) return;

            var ringIdAssigned = new RingIdAssigned
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                RingId = ringId
            };
            _telemetryProvider.Send(ringIdAssigned);
            SendTelemetryEvent(ringIdAssigned);
        }
        
        /// <summary>
        /// Consent is logged before the check, so a log entry is written even when no heartbeat is
        /// sent.
        /// </summary>
        public void SendApplicationHeartbeat()
        {
            _Logger.Info($"User Consent for AppHeartBeat is: {_userConsent}");
            if (!_userConsent) return;
            Initialize();
            if (_isInitialized == false || _telemetryProvider == null) return;

            var appHeartbeat = new ApplicationHeartbeat
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion
            };
            _telemetryProvider.Send(appHeartbeat);
            SendTelemetryEvent(appHeartbeat);
        }
       
        public void SendBKCData()
        {  
          
            // Registry.GetValue returns the default "false" when the value is missing and null
            // when the key is missing. bool.TryParse turns null or unparsable text into false, so
            // only true (in any letter case) counts as agent consent.
            string telemetryConsent = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\SupportAssistAgent\IsEulaAccepted", "false");
            bool.TryParse(telemetryConsent, out var agentTelemetryConsent);
            // Proceeds when either this instance's consent or the agent's consent is true, and
            // BkcCompliant is also true. For example, no instance consent, an agent value of True
            // and BkcCompliant true all lead to sending.
            if ((!_userConsent && !agentTelemetryConsent) || (!(bool)ServiceCfg.BestKnownCfg.BkcCompliant))
            {
                // The same line is logged on both branches, so the log shows all three inputs
                // whether or not the data is sent.
                _Logger.Info($"User Consent : {_userConsent} , SupportAssist Telemetry User Consent : {telemetryConsent} , BkcCompliant:{ServiceCfg.BestKnownCfg.BkcCompliant} ");
                return;
            }
            else
            {
                _Logger.Info($"User Consent : {_userConsent} , SupportAssist Telemetry User Consent : {telemetryConsent} , BkcCompliant:{ServiceCfg.BestKnownCfg.BkcCompliant} ");
            }
            // Initialize runs only after the consent and compliance check passes, as in the other
            // Send methods.
            Initialize();
            if (_isInitialized == false || _telemetryProvider == null) return;
            // The config value is logged, then cast to string for the event.
            ConfigValue<string> penetrationRate = ServiceCfg.BestKnownCfg.PenetrationRate;
            _Logger.Info($"Penetration Rate : {penetrationRate}");
            var bkcComplianceData = new BKCComplianceData
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                PenetrationRate = (string)penetrationRate
            };
            // Two events are sent in turn: the compliance data first, then the list of BKC updates
            // that are not installed. Each goes to both routes, and an exception from the first
            // provider call stops the second event.
            _telemetryProvider.Send(bkcComplianceData);
            SendTelemetryEvent(bkcComplianceData);
            // The JSON text is passed on as one string; it is not parsed here.
            ConfigValue<string> notInstalledBKCUpdatesJson = ServiceCfg.BestKnownCfg.NotInstalledBkcUpdatesJson;
            _Logger.Info($"NCUpdateList : {notInstalledBKCUpdatesJson}");
            var ncUpdateListData = new NCUpdateListData
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion,
                NCUpdateList = (string)notInstalledBKCUpdatesJson
            };
            _telemetryProvider.Send(ncUpdateListData);
            SendTelemetryEvent(ncUpdateListData);
        }

        /// <summary>
        /// Same flow as the heartbeat, but with an ApplicationOneTimePing event and without the
        /// consent log line.
        /// </summary>
        public void SendApplicationOneTimePing()
        {
            if (!_userConsent) return;
            Initialize();
            if (_isInitialized == false || _telemetryProvider == null) return;

            var appOneTimePing = new ApplicationOneTimePing
            {
                AppName = _applicationName,
                AppVersion = _applicationVersion
            };
            _telemetryProvider.Send(appOneTimePing);
            SendTelemetryEvent(appOneTimePing);
        }

        /// <summary>
        /// Disposes the provider if one was built. Nothing is done when Initialize never succeeded.
        /// </summary>
        public void Dispose()
        {
            _telemetryProvider?.Dispose();
        }

        /// <summary>
        /// Public entry for the second route. The first type test that matches wins, and each
        /// branch copies EventTag and EventData into a DTPTelemetryEvents of type Complex and
        /// triggers it.
        /// </summary>
        public void SendTelemetryEvent(object TelemetryEvent)
        {
            try
            {
                // ToDictionary makes a new dictionary from the event's data. A duplicate key
                // throws, and the catch below logs it, so that event is not sent on this route.
                if (TelemetryEvent is DownloadStarted downloadStarted)
                {
                    _Logger.Info("Triggering DTP Event for DownloadStarted");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = downloadStarted.EventTag,
                        EventInfo = downloadStarted.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }

                else if (TelemetryEvent is DownloadCompleted downloadCompleted)
                {
                    _Logger.Info("Triggering DTP Event for DownloadCompleted");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = downloadCompleted.EventTag,
                        EventInfo = downloadCompleted.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();

                }

                else if (TelemetryEvent is UpdateStarted updateStarted)
                {
                    _Logger.Info("Triggering DTP Event for UpdateStarted");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = updateStarted.EventTag,
                        EventInfo = updateStarted.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }

                else if (TelemetryEvent is UpdateCompleted updateCompleted)
                {
                    _Logger.Info("Triggering DTP Event for UpdateCompleted");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = updateCompleted.EventTag,
                        EventInfo = updateCompleted.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }

                else if (TelemetryEvent is UpdateFailed updateFailed)
                {
                    _Logger.Info("Triggering DTP Event for UpdateFailed");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = updateFailed.EventTag,
                        EventInfo = updateFailed.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }

                else if (TelemetryEvent is DownloadFailed downloadFailed)
                {
                    _Logger.Info("Triggering DTP Event for DownloadFailed");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = downloadFailed.EventTag,
                        EventInfo = downloadFailed.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }
                else if (TelemetryEvent is BiosUpdated biosUpdated)
                {
                    _Logger.Info("Triggering DTP Event for BiosUpdated");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = biosUpdated.EventTag,
                        EventInfo = biosUpdated.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }
                else if (TelemetryEvent is RingIdAssigned ringIdAssigned)
                {
                    _Logger.Info("Triggering DTP Event for RingIdAssigned");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = ringIdAssigned.EventTag,
                        EventInfo = ringIdAssigned.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }
                else if (TelemetryEvent is ApplicationHeartbeat applicationHeartbeat)
                {
                    _Logger.Info("Triggering DTP Event for ApplicationHeartbeat");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = applicationHeartbeat.EventTag,
                        EventInfo = applicationHeartbeat.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }
                else if (TelemetryEvent is BKCComplianceData BKCComplianceData)
                {
                    _Logger.Info($"Triggering DTP Event for BKCComplianceData");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = BKCComplianceData.EventTag,
                        EventInfo = BKCComplianceData.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }
                else if (TelemetryEvent is NCUpdateListData NCUpdateListData)
                {
                    _Logger.Info($"Triggering DTP Event for NCUpdateListData");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = NCUpdateListData.EventTag,
                        EventInfo = NCUpdateListData.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }
                else if (TelemetryEvent is ApplicationOneTimePing applicationOneTimePing)
                {
                    _Logger.Info("Triggering DTP Event for ApplicationOneTimePing");
                    DTPTelemetryEvents evt = new DTPTelemetryEvents
                    {
                        EventTag = applicationOneTimePing.EventTag,
                        EventInfo = applicationOneTimePing.EventData.ToDictionary(x => x.Key, x => x.Value),
                        TelemetryType = TelemetryType.Complex
                    };
                    evt.TriggerDTPTelemetryEvent();
                }
                else
                {
                    // Types without a branch are logged and skipped. A null argument makes GetType
                    // throw, and the catch below logs that error.
                    _Logger.Error($"{TelemetryEvent.GetType().Name} is not a valid Telemetry Event");
                }
            }
            catch (Exception ex)
            {
                // The catch covers both dictionary building and triggering, so this method never
                // throws to the Send method that called it.
                _Logger.Error($"Error sending telemetry events: {ex}");
            }
        }
    }
}
