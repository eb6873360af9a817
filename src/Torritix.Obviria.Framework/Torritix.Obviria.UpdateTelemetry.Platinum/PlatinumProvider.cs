/*
 * Sends update and download telemetry events through a queue-based message client built from a
 * PlatinumConfiguration. The constructor builds the client configuration, obtains a client,
 * subscribes to its exception event and starts its schedule. Each Send overload then skips events
 * that flag themselves incomplete and passes the rest to LogEventAsync, logging any failure
 * instead of rethrowing it. The client and its configuration are shared state that the SDK
 * exception handler may stop, or replace with a new client that has no user proxy. Stop,
 * ClearConfig and Dispose act on whichever client is current at the time.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient;
using Torritix.Obviria.UpdateTelemetry.Telemetry;
using Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    public class PlatinumProvider : ITelemetryProvider
    {
        /// <summary>
        /// Every message in this class, failures included, is written at Info level through this
        /// logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LogManager));

        private const string IncompleteMessage = "Cannot send incomplete message.";
        /// <summary>
        /// Resolved against the application base directory, so Quartz.dll is expected next to the
        /// running executable. QUARTZ_DLL is a compile-time constant, so using it before its
        /// declaration is fine.
        /// </summary>
        private static string QuartzPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, QUARTZ_DLL);
        private const string QUARTZ_DLL = "Quartz.dll";

        private QueueMessageClient _client;
        private MessageClientConfiguration _clientConfiguration;
        /// <summary>
        /// Loaded per instance before the constructor body runs. Assembly.LoadFrom throws if the
        /// file is absent, so construction fails in that case. The assembly is used only to resolve
        /// Quartz exception types by name in SdkExceptionHandler.
        /// </summary>
        private System.Reflection.Assembly QuartzAssembly = System.Reflection.Assembly.LoadFrom(QuartzPath);
        private const string DATASTORE_DIRECTORY = "DataStore";
        /// <summary>
        /// The SDK's own log files are capped at 5,000,000 bytes each and 5 are kept, so they take
        /// up roughly 25 MB at most.
        /// </summary>
        private const long TELEMETRY_FILESIZE_LIMIT = 5000000;
        private const int TELEMETRY_FILECOUNT_LIMIT = 5;

        /// <summary>
        /// The order of steps matters. The configuration must be complete before GetInstance, and
        /// the handler is attached before ScheduleStart so that exceptions from scheduled work
        /// reach it.
        /// </summary>
        public PlatinumProvider(PlatinumConfiguration config)
        {
            _clientConfiguration = new MessageClientConfiguration()
            {
                ApiKey = config.ApiKey,
                ApplicationVersion = config.ApplicationVersion,
                SecretKey = config.SecretKey,
                Timeout = config.Timeout,
                WebSvcEndPoint = config.WebSvcEndPoint,
                FolderPath = Path.Combine(FilePathUtility.UpdateServiceFullPath, DATASTORE_DIRECTORY)
            };
            // The proxy is set only when one is configured. SdkExceptionHandler clears it again if
            // the SDK rejects the proxy.
            if (config.UserProxy != null)
            {
                _clientConfiguration.UserProxy = new ProxySettings()
                {
                    Proxy = config.UserProxy
                };
            }

            _clientConfiguration._sdkLogConfig = new SDKLogs()
            {
                FileSizeLimitInBytes = TELEMETRY_FILESIZE_LIMIT,
                RetainedFileCountLimit = TELEMETRY_FILECOUNT_LIMIT,
                LogLevel = 1
            };
            
            // The same _clientConfiguration object is kept so the handler can alter it and request
            // a new client.
            _client = QueueMessageClient.GetInstance(_clientConfiguration);
            _client.ExceptionEvent += SdkExceptionHandler;
            _client.ScheduleStart();
        }

        /// <summary>
        /// Because the method is async void, the caller resumes at the first await and cannot
        /// observe completion or errors. Every exception, including one from LogEventAsync, is
        /// caught and logged here. The other Send overloads follow the same pattern.
        /// </summary>
        public async void Send(UpdateStarted updateStarted)
        {
            try
            {
                // When the event reports incomplete data, nothing reaches the client, and only the
                // event's state string is logged.
                if (!updateStarted.HasIncompleteData)
                {
                    // ConfigureAwait(false) means the rest of the method does not need the
                    // caller's synchronization context. After this point only the catch can run.
                    await _client.LogEventAsync(updateStarted.EventTag, updateStarted.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + updateStarted.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send update started", e);
            }
        }

        public async void Send(UpdateFailed updateFailed)
        {
            try
            {
                if (!updateFailed.HasIncompleteData)
                {
                    await _client.LogEventAsync(updateFailed.EventTag, updateFailed.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + updateFailed.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send update failed", e);
            }
        }

        public async void Send(UpdateCompleted updateCompleted)
        {
            try
            {
                if (!updateCompleted.HasIncompleteData)
                {
                    await _client.LogEventAsync(updateCompleted.EventTag, updateCompleted.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + updateCompleted.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send update completed", e);
            }
        }

        /// <summary>
        /// There is no event object here, so no completeness check is made before the heartbeat.
        /// </summary>
        public async void SendHeartbeat()
        {
            try
            {
                await _client.HeartbeatAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send heartbeat", e);
            }
        }

        public async void Send(DownloadStarted downloadStarted)
        {
            try
            {
                if(!downloadStarted.HasIncompleteData)
                {
                    await _client.LogEventAsync(downloadStarted.EventTag, downloadStarted.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + downloadStarted.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send download started", e);
            }
        }

        public async void Send(DownloadCompleted downloadCompleted)
        {
            try
            {
                if (!downloadCompleted.HasIncompleteData)
                {
                    await _client.LogEventAsync(downloadCompleted.EventTag, downloadCompleted.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + downloadCompleted.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send download completed", e);
            }
        }

        public async void Send(DownloadFailed downloadFailed)
        {
            try
            {
                if (!downloadFailed.HasIncompleteData)
                {
                    await _client.LogEventAsync(downloadFailed.EventTag, downloadFailed.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + downloadFailed.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send download failed", e);
            }
        }

        public async void Send(BiosUpdated biosUpdated)
        {
            try
            {
                if (!biosUpdated.HasIncompleteData)
                {
                    await _client.LogEventAsync(biosUpdated.EventTag, biosUpdated.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + biosUpdated.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send BIOS updated", e);
            }
        }

        public async void Send(RingIdAssigned ringIdAssigned)
        {
            try
            {
                if (!ringIdAssigned.HasIncompleteData)
                {
                    await _client.LogEventAsync(ringIdAssigned.EventTag, ringIdAssigned.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + ringIdAssigned.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send ring id assigned", e);
            }
        }

        public async void Send(ApplicationHeartbeat applicationHeartbeat)
        {
            try
            {
                if (!applicationHeartbeat.HasIncompleteData)
                {
                    await _client.LogEventAsync(applicationHeartbeat.EventTag, applicationHeartbeat.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + applicationHeartbeat.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send application heartbeat", e);
            }
        }

        public async void Send(BKCComplianceData bKCComplianceData)
        {
			// This overload returns silently, with no log entry, when there is no client.
			if(_client == null)
			{
				return;
			}
			
            try
            {
                if (!bKCComplianceData.HasIncompleteData)
                {
                    await _client.LogEventAsync(bKCComplianceData.EventTag, bKCComplianceData.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + bKCComplianceData.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send bkc compliance data", e);
            }
        }

        public async void Send(NCUpdateListData ncUpdateListData)
        {
			// This overload uses the same silent guard against a missing client as the
			// compliance-data overload.
			if(_client == null)
			{
				return;
			}
			
            try
            {
                if (!ncUpdateListData.HasIncompleteData)
                {
                    await _client.LogEventAsync(ncUpdateListData.EventTag, ncUpdateListData.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + ncUpdateListData.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send nc update list data", e);
            }
        }

        public async void Send(ApplicationOneTimePing applicationOneTimePing)
        {
            try
            {
                if (!applicationOneTimePing.HasIncompleteData)
                {
                    await _client.LogEventAsync(applicationOneTimePing.EventTag, applicationOneTimePing.EventData).ConfigureAwait(false);
                }
                else
                {
                    _Logger.Info("Eventing: Cannot send incomplete message " + applicationOneTimePing.GetStateAsString());
                }
            }
            catch (Exception e)
            {
                _Logger.Info("Eventing: " + "Unable to send application one time ping", e);
            }
        }

        /// <summary>
        /// The client's task is returned directly, so unlike the Send methods, any failure
        /// propagates to whoever awaits it.
        /// </summary>
        internal Task OneTimePing()
        {
            return _client.OneTimePingAsync();
        }

        /// <summary>
        /// Stops the current client's scheduled work without disposing of it. Dispose does both.
        /// </summary>
        internal void Stop()
        {
            _client.ScheduleStop();
        }

        /// <summary>
        /// Clears the current client. The proxy reset in SdkExceptionHandler also calls Clear on
        /// the old client before replacing it.
        /// </summary>
        internal void ClearConfig()
        {
            _client.Clear();
        }

        /// <summary>
        /// Checks are made in order, and the first match returns: folder-path failure, proxy
        /// failure, then service-policy exceptions. Anything else is only logged.
        /// </summary>
        private void SdkExceptionHandler(Object sender, ExceptionReachedEventArgs ex)
        {
            // The type is compared exactly against the name resolved in the message client
            // assembly, so subclasses do not match here.
            if (ex.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.FolderPathException"))
            {
                // The client is stopped but kept, with no restart, so telemetry stays stopped
                // until a new provider is built.
                _client.ScheduleStop();
                _Logger.Info("Eventing folder path not found.");
                return;
            }

            // The proxy case matches only a Quartz JobExecutionException whose inner exception is
            // a SchedulerException, whose own inner exception is the client's
            // ProxySettingException. The ?. operators stop the chain check when an inner exception
            // is missing.
            if (ex.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.FolderPathException")
                || (ex.ExceptionDetails.GetType() == QuartzAssembly.GetType("Quartz.JobExecutionException") && ex.ExceptionDetails.InnerException?.GetType() == QuartzAssembly.GetType("Quartz.SchedulerException") && ex.ExceptionDetails.InnerException.InnerException?.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ProxySettingException")))
            {
                _client.ScheduleStop();
                _client.Clear();
                // Clearing UserProxy means the replacement client is built from the same settings
                // but without the proxy.
                _clientConfiguration.UserProxy = null;
                _client = QueueMessageClient.GetInstance(_clientConfiguration);
                // The replacement client is subscribed as well, so its later exceptions still
                // reach this handler.
                _client.ExceptionEvent += SdkExceptionHandler;
                _client.ScheduleStart();
                _Logger.Info("Resetting proxy configuration.");
                return;
            }

            // IsInstanceOfType also matches subclasses. If the type name cannot be resolved, ?.
            // yields null, the comparison is false, and the exception is logged in the else
            // branch.
            if (MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ServicePolicyException")?.IsInstanceOfType(ex.ExceptionDetails) == true)
            {
                // Only a ServiceDisabledException stops the client. Any other policy exception
                // returns without being logged.
                if (ex.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ServiceDisabledException"))
                {
                    _client.ScheduleStop();
                    _Logger.Info("SDK has been disabled and messaging client was shutdown.");
                }
                return;
            }
            else
            {
                // Any other exception is only logged, and the client keeps running.
                _Logger.Info(ex.ExceptionDetails);
            }
        }

        /// <summary>
        /// The schedule is stopped before the client is disposed.
        /// </summary>
        public void Dispose()
        {
            _client.ScheduleStop();
            _client.Dispose();
        }
    }

}
