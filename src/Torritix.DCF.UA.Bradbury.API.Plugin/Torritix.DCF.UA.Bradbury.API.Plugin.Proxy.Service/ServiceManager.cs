/*
 * Makes sure the local service is running before the API proxy uses it, and brings back a service
 * left disabled. CheckServiceAvailability calls InitiateServiceStart. That method reads the
 * configured start mode and the controller status, starts the service or waits for it, and turns
 * the outcome into true, false or an exception. CheckServiceAvailability then waits briefly for
 * the shared state monitor to report availability. When the start mode is Disabled, the last
 * disable time found in the System event log decides the next step: enable the service at once
 * through sc.exe, or run a background WMI wait that enables it later. A flag guarded by a lock
 * keeps at most one such background wait running.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Execution;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.DCF.UA.Bradbury.API.Plugin.Proxy.Service
{
    /// <summary>
    /// All members are static, so every caller in the process shares the monitor and the waiting
    /// flag.
    /// </summary>
    internal class ServiceManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceManager));
        /// <summary>
        /// Created once per process. CheckServiceAvailability subscribes to its
        /// ServiceAvailableEvent and reads its CurrentServiceState.
        /// </summary>
        private static ServiceStateMonitor _monitor = StateMonitorFactory.CreateClientInstance();
        /// <summary>
        /// True while a WaitForDisabledServiceAndEnable run owns the WMI wait. It is read and
        /// written only under _WaitDisabledServiceLock, so a second caller returns instead of
        /// starting another watcher.
        /// </summary>
        private static bool _IsWaitingForDisabledService = false;
        private static readonly object _WaitDisabledServiceLock = new object();

        /// <summary>
        /// Minutes after the last recorded disable before the service is re-enabled: a disable
        /// logged at time T gives a deadline of T plus 5 minutes.
        /// </summary>
        private const int DisabledServiceTimeout = 5;
        /// <summary>
        /// Seconds, used as the WITHIN interval of the WQL event query, so a start-mode change can
        /// be noticed up to 30 seconds late.
        /// </summary>
        private const int WmiPollingInterval = 30;
        private const string ServiceControlExe = "sc.exe";

        /// <summary>
        /// Throws when the start fails or when the service is disabled or not installed. A monitor
        /// that stays in Starting past the timeout is only logged, not thrown.
        /// </summary>
        internal static void CheckServiceAvailability()
        {
            ManualResetEventSlim stateMonitorReady = new ManualResetEventSlim(false);
            EventHandler<ServiceStateChangedEventArgs> ready = (sender, e) =>
            {
                stateMonitorReady.Set();
            };
            // Subscribed before the start attempt so that an availability event raised while the
            // service comes up still sets the event. The finally block always removes the handler
            // again.
            _monitor.ServiceAvailableEvent += ready;

            try
            {
                if (!InitiateServiceStart())
                {
                    throw new Exception(Constants.ServiceStartFailedMessage);
                }
                // Only a monitor still in Starting is waited on, for up to SSMAvailableTimeout (5)
                // seconds; any other state returns at once.
                if (_monitor.CurrentServiceState == ServiceStateMonitor.ServiceStates.Starting)
                {
                    _Logger.Info($"[ThreadId #{Thread.CurrentThread.ManagedThreadId}] Service state monitor is in Starting state. Waiting for service to be available...");
                    string message = $"[ThreadId #{Thread.CurrentThread.ManagedThreadId}] " + (stateMonitorReady.Wait(TimeSpan.FromSeconds(Constants.SSMAvailableTimeout)) ? "Service is available and ready to take requests" : "Service is not ready to take requests");
                    _Logger.Info(message);
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"[ThreadId #{Thread.CurrentThread.ManagedThreadId}] Error - Service is not in running state:  " + e.ToString());
                // Rethrown after logging so the caller sees ServiceNotInstalledException,
                // ServiceDisabledException, the start failure or any other error unchanged.
                throw;
            }
            finally
            {
                _monitor.ServiceAvailableEvent -= ready;
            }
        }

        /// <summary>
        /// Returns true when the service ends up Running and false when it could not be brought
        /// there. Throws for the not-installed and disabled outcomes.
        /// </summary>
        private static bool InitiateServiceStart()
        {
            // The wait for Running runs on its own long-running task, started before Start is
            // called, and the caller blocks until that task signals. The result is the
            // controller's status afterwards, so a failed Start, which is only logged, leads to a
            // timed-out wait and false.
            bool Activate(ServiceController svcController, TimeSpan tmout)
            {
                ManualResetEventSlim statusReady = new ManualResetEventSlim(false);
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        svcController.WaitForStatus(ServiceControllerStatus.Running, tmout);
                    }
                    catch (System.ServiceProcess.TimeoutException e)
                    {
                        _Logger.Error($"[ThreadId #{Thread.CurrentThread.ManagedThreadId}] Service didn't start within the specified timeout: {e}");
                    }
                    statusReady.Set();
                }, TaskCreationOptions.LongRunning);
                try
                {
                    _Logger.Info($"[ThreadId #{Thread.CurrentThread.ManagedThreadId}] Service is stopped. Trying to start the service...");
                    svcController.Start();
                }
                catch (Exception e)
                {
                    _Logger.Error($"[ThreadId #{Thread.CurrentThread.ManagedThreadId}] Error in attempting to start the service: {e}");
                }
                statusReady.Wait(); // wait for the operation to complete
                return svcController.Status == ServiceControllerStatus.Running;
            }

            ActivateResult PreReqForActivate(string serviceName, TimeSpan timeout)
            {
                if (Type.GetType("Mono.Runtime") != null) return ActivateResult.Succeeded; // No service control manager under Mono (no Start value, event log, sc.exe, ServiceController): the API goes on to the service run by mono-service.
                // Each wait below takes its time from this object through Next(). The StopPending
                // path calls Next() twice: once for the stop wait and once for Activate.
                var multDuration = new MultiPartTimeout(timeout);
                using (var controller = new ServiceController(serviceName))
                {
                    // An absent configuration value gives -1, which is not a ServiceStartup value,
                    // so it ends in ServiceNotInstalled.
                    var startMode = (int)ServiceProperties.Start;
                    if (Enum.IsDefined(typeof(ServiceStartup), startMode))
                    {
                        if (startMode == (int)ServiceStartup.Disabled)
                        {
                            _Logger.Warn("Service is disabled. Fetching last service disabled time...");
                            DateTime lastDisabledTime = GetLastServiceDisabledTime();
                            _Logger.Info($"Last service disabled time: {lastDisabledTime}");
                            var enableTime = lastDisabledTime.AddMinutes(DisabledServiceTimeout);
                            // Example: a disable 7 minutes ago puts the deadline 2 minutes in the
                            // past, so the service is enabled now and the code falls through to
                            // the status switch below. A disable 2 minutes ago leads to the
                            // background wait instead.
                            if (enableTime < DateTime.Now)
                            {
                                // Try to immediately enable the service if the service should be enabled by now and start it
                                _Logger.Info($"Enabling the service immediately as the service should be enabled by now");
                                EnableServceStartService();
                            }
                            else
                            {
                                // Rounded to the nearest whole minute: 2.6 minutes left becomes 3,
                                // which then becomes the WMI watcher timeout.
                                int remainTime = Convert.ToInt32((enableTime - DateTime.Now).TotalMinutes);
                                _Logger.Info($"Waiting for service to get enabled by {enableTime}");
                                // Not awaited: the caller gets ServiceDisabled at once while the
                                // wait continues on a pool thread.
                                Task.Run(() => WaitForDisabledServiceAndEnable(remainTime));
                                return ActivateResult.ServiceDisabled;
                            }
                        }
                    }
                    else
                    {
                        return ActivateResult.ServiceNotInstalled;
                    }
                    try
                    {
                        // Paused, and the pause or continue transitions, count as failure. A
                        // TimeoutException from any WaitForStatus call here also maps to Failed.
                        switch (controller.Status)
                        {
                            case ServiceControllerStatus.ContinuePending:
                            case ServiceControllerStatus.PausePending:
                            case ServiceControllerStatus.Paused:
                                return ActivateResult.Failed;
                            case ServiceControllerStatus.StopPending:
                                controller.WaitForStatus(ServiceControllerStatus.Stopped, multDuration.Next());
                                goto case ServiceControllerStatus.Stopped;
                            case ServiceControllerStatus.Stopped:
                                return Activate(controller, multDuration.Next())
                                    ? ActivateResult.Succeeded
                                    : ActivateResult.Failed;
                            case ServiceControllerStatus.StartPending:
                                controller.WaitForStatus(ServiceControllerStatus.Running, multDuration.Next());
                                goto case ServiceControllerStatus.Running;
                            case ServiceControllerStatus.Running:
                                return ActivateResult.Succeeded;
                            default:
                                // Any other status throws ArgumentOutOfRangeException. It is not
                                // caught here, and CheckServiceAvailability logs it and rethrows
                                // it.
                                throw new ArgumentOutOfRangeException("status");
                        }
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        return ActivateResult.Failed;
                    }
                }
            }
            // The whole check shares one ServiceTriggerTimeout budget of 30 seconds.
            var result = PreReqForActivate(Asimov.ServiceShell.Core.Constants.Service.Name, TimeSpan.FromSeconds(Constants.ServiceTriggerTimeout));
            switch (result)
            {
                case ActivateResult.Succeeded:
                    return true;
                case ActivateResult.Failed:
                    return false;
                case ActivateResult.ServiceNotInstalled:
                    throw new ServiceNotInstalledException();
                case ActivateResult.ServiceDisabled:
                    throw new ServiceDisabledException();
                default:
                    throw new ArgumentOutOfRangeException("activateResult");
            }
        }

        /// <summary>
        /// Runs on a pool thread, started by PreReqForActivate, with the number of minutes left
        /// until the disable deadline.
        /// </summary>
        private static void WaitForDisabledServiceAndEnable(int waitTime)
        {
            lock (_WaitDisabledServiceLock)
            {
                if (_IsWaitingForDisabledService)
                {
                    _Logger.Info("Already waiting for the service to get enabled.");
                    return;
                }
                _IsWaitingForDisabledService = true;
            }

            // Reads the start mode again because it may have changed between scheduling and
            // running. If it is now a defined value other than Disabled, the flag is cleared right
            // here, because this return comes before the try whose finally clears it.
            using (var controller = new ServiceController(Asimov.ServiceShell.Core.Constants.Service.Name))
            {
                var startMode = (int)ServiceProperties.Start;
                if (Enum.IsDefined(typeof(ServiceStartup), startMode) && startMode != (int)ServiceStartup.Disabled)
                {
                    _Logger.Info($"Service is not disabled, current startup type: {(ServiceStartup)startMode}.");
                    lock (_WaitDisabledServiceLock)
                    {
                        _IsWaitingForDisabledService = false;
                    }
                    return;
                }
            }

            try
            {
                var query = new EventQuery();
                // Matches a modification of the Win32_Service instance with this service's name
                // whose StartMode differs from its previous value, polled every WmiPollingInterval
                // seconds.
                query.QueryString = string.Format("SELECT * FROM __InstanceModificationEvent within {0} WHERE targetinstance isa 'Win32_Service' and TargetInstance.name = '{1}' and PreviousInstance.StartMode != TargetInstance.StartMode", WmiPollingInterval, Asimov.ServiceShell.Core.Constants.Service.Name);

                using (var watcher = new ManagementEventWatcher(query))
                {
                    // waitTime is in minutes: with 3, the watcher gives up after 3 minutes.
                    watcher.Options.Timeout = new TimeSpan(0, waitTime, 0);
                    _Logger.Info($"Service is disabled. Waiting for service to be enabled...");
                    // Blocks until the start mode changes or the timeout expires. On a change it
                    // only logs the new mode; it does not start the service.
                    var eventArg = watcher.WaitForNextEvent();
                    _Logger.Info($"The service startup type has changed to {((ManagementBaseObject)eventArg["TargetInstance"])["StartMode"]}");
                    watcher.Stop();
                }
            }
            catch (ManagementException me)
            {
                // A timed-out WaitForNextEvent surfaces as a ManagementException. Reaching this
                // catch therefore means the deadline passed with no start-mode change, so the
                // service is forced back on.
                _Logger.Error($"Service is not enabled after waiting for {waitTime} mins. Error: {me.Message}");
                _Logger.Info($"Current startup type from registry: {ServiceProperties.Start}.");
                EnableServceStartService();
            }
            catch (Exception e)
            {
                // Other failures are only logged, and the service is left as it is.
                _Logger.Error($"Error in waiting for service to enable {e}");
            }
            finally
            {
                // Cleared on every path through the try, so a later disabled check can schedule a
                // new wait.
                lock (_WaitDisabledServiceLock)
                {
                    _IsWaitingForDisabledService = false;
                }
            }
        }

        /// <summary>
        /// Falls back to the current time when no matching event exists or the read fails. The
        /// caller then waits the full DisabledServiceTimeout.
        /// </summary>
        private static DateTime GetLastServiceDisabledTime()
        {
            var eventProvider = Constants.ServiceControlManagerProvider;
            var lastDisabledTime = DateTime.Now;
            try
            {
                // XPath filter over the System log: the Service Control Manager provider, event ID
                // Constants.ServiceStatusChangeEventId, and the service name among the event data.
                var queryString = $"*[System/Provider/@Name='{eventProvider}'][System/EventID='{Constants.ServiceStatusChangeEventId}'][EventData/Data='{Asimov.ServiceShell.Core.Constants.Service.Name}']";
                EventLogQuery eventQuery = new EventLogQuery(Constants.System, PathType.LogName, queryString);
                // Newest first, so the single ReadEvent below returns the most recent matching
                // event.
                eventQuery.ReverseDirection = true;
                using (EventLogReader logReader = new EventLogReader(eventQuery))
                {
                    var nextEvent = logReader.ReadEvent();
                    // The time is used only when that newest event's third data value equals
                    // Disabled, ignoring case. An older disable that sits behind a newer event of
                    // another kind is not used.
                    if (nextEvent != null && nextEvent.Properties.Count >= 3 && string.Equals(nextEvent.Properties[2].Value.ToString(), Constants.Disabled, StringComparison.OrdinalIgnoreCase))
                    {
                        lastDisabledTime = nextEvent.TimeCreated.Value;
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"Exception while trying to fetch the last time service was disabled {e}");
            }
            return lastDisabledTime;
        }

        /// <summary>
        /// Two sc.exe steps: set the start type to delayed-auto, then start the service only if the
        /// first step exited with 0. Errors are logged and never thrown, so callers continue either
        /// way.
        /// </summary>
        private static void EnableServceStartService()
        {
            try
            {
                _Logger.Warn($"Service has been disabled for more than {DisabledServiceTimeout} minutes. Enabling the service...");
                string config = $"config {Asimov.ServiceShell.Core.Constants.Service.Name} start=delayed-auto";

                IExecutionOperation exec = ExecutionFactory.CreateExecution(ServiceControlExe, config, true, true);
                exec.Start();

                if (exec.ExitCode == 0)
                {
                    _Logger.Info($"The startup type of the service has been changed to Automatic Delayed Start. Starting the service...");
                    var start = $"start {Asimov.ServiceShell.Core.Constants.Service.Name}";
                    IExecutionOperation execStart = ExecutionFactory.CreateExecution(ServiceControlExe, start, true, true);
                    execStart.Start();
                    if (execStart.ExitCode == 0)
                    {
                        _Logger.Info("Service start has been triggered successfully");
                    }
                    else
                    {
                        _Logger.Error($"Unable to start the service. Error: {execStart.StandardExecutionOutput}");
                    }
                }
                else
                {
                    _Logger.Error($"Unable to change the startup type of the service. Error: {exec.StandardExecutionOutput}");
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"Exception while trying to enable/start the service {e}");
            }
        }
    }

    /// <summary>
    /// Typed accessors over this class's configuration handler; every read goes through
    /// ConfigHandler.Get.
    /// </summary>
    public static class ServiceProperties
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ServiceProperties));
        /// <summary>
        /// Defaults to -1 when the value is absent.
        /// </summary>
        public static ConfigValue<int> Start { get { return _ConfigHandler.Get(-1, nameof(Start), rootId: nameof(Start)); } }
        public static ConfigValue<string> DisplayName { get { return _ConfigHandler.Get(string.Empty, nameof(DisplayName), rootId: nameof(DisplayName)); } }
    }
}
