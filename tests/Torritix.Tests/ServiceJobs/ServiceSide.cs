using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations;
using Torritix.Tests.Operations;

namespace Torritix.Tests.ServiceJobs
{
    /// <summary>
    /// The module's own code run as the service runs it (in an AppDomain of its own, on the data folder of the
    /// running shell), for the steps that Update.cs starts only for an administrator caller: the named-pipe
    /// binding carries the caller's Windows identity, Mono's NetTcp binding carries none (Update refuses them).
    /// </summary>
    public class ServiceSide : MarshalByRefObject
    {
        private const string REGISTRATIONS = @"HKLM\SOFTWARE\TORRITIX\UpdateService\Service\UpdateRegistration";

        public ServiceSide()
        {
            ConfigManager.Configure(typeof(ServiceCfg), new CacheProvider(new MemoryStorage()));
        }

        /// <summary>IUpdate.RegisterForSelfUpdate past the admin check (SelfUpdateNotification.UpdateRegistration).</summary>
        public bool RegisterForSelfUpdate(string appName, string componentId, UpdateAction action, string callback)
        {
            var client = new SelfUpdateClient { AppName = appName, ComponentID = componentId, UpdateAction = action, Callback = callback };
            return (bool)CallStatic("Torritix.Obviria.Update.Operations.SelfUpdateNotification", "UpdateRegistration", client);
        }

        /// <summary>IUpdate.UnRegisterForSelfUpdate past the admin check (SelfUpdateNotification.DeleteRegistration).</summary>
        public bool UnRegisterForSelfUpdate(string componentId)
        {
            return (bool)CallStatic("Torritix.Obviria.Update.Operations.SelfUpdateNotification", "DeleteRegistration", componentId);
        }

        /// <summary>"ComponentID|UpdateAction|Callback" of each registration in the registry.</summary>
        public string[] Registrations()
        {
            return Registry.EnumerateKeys(REGISTRATIONS)
                           .Select(key => Registry.GetValue(key + @"\ComponentID") + "|" + (UpdateAction)(int)Registry.GetValue(key + @"\UpdateAction")
                                          + "|" + Registry.GetValue(key + @"\Callback"))
                           .ToArray();
        }

        /// <summary>What a scheduled scan does when it found an application update (UpdateOperation.CheckSelfUpdateNotificationForClients).</summary>
        public void ScheduledScanFound(string componentId, string releaseId)
        {
            var results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();
            results.SetPdkUpdates(new List<TorritixUpdatePackageInfo> { OperationsTestKit.Package(releaseId, ComponentType.Application, componentId: componentId) });
            CallStatic("Torritix.Obviria.Update.Operations.UpdateOperation", "CheckSelfUpdateNotificationForClients", results);
        }

        /// <summary>IUpdate.ExecuteCustomNotificationCommand past the admin check.</summary>
        public void ExecuteCustomNotificationCommand(Dictionary<string, string> commands)
        {
            UpdateCustomNotification.SaveCustomNotification(commands);
        }

        /// <summary>Sets the state the service publishes to its clients (as the apply does when a reboot is needed).</summary>
        public void SetServiceState(ServiceStateMonitor.ServiceStates state)
        {
            StateMonitorFactory.GetInstance().CurrentServiceState = state;
        }

        private static object CallStatic(string type, string method, params object[] arguments)
        {
            try
            {
                return OperationsTestKit.ModuleType(type).GetMethod(method).Invoke(null, arguments);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw new InvalidOperationException(ex.InnerException.ToString());
            }
        }
    }
}
