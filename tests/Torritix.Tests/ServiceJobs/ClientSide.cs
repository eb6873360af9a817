using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update;
using Torritix.Tests.Operations;
using Torritix.Tests.Shell;

namespace Torritix.Tests.ServiceJobs
{
    /// <summary>
    /// A client application of the running shell (in the client AppDomain): each call goes through UpdateClient.
    /// </summary>
    public class ClientSide : ShellClient
    {
        private readonly List<string> _Notifications = new List<string>();
        private bool _LoggerConfigured;

        public DateTime GetLastCheck(string app)
        {
            using (var client = Open(app))
            {
                return client.GetLastCheck();
            }
        }

        public DateTime GetLastUpdate(string app)
        {
            using (var client = Open(app))
            {
                return client.GetLastUpdate();
            }
        }

        /// <summary>"appname|message" of each entry of the application's activity log in the time range.</summary>
        public string[] GetActivityLog(string app, DateTime from, DateTime to)
        {
            using (var client = Open(app))
            using (var stream = client.GetActivityLog(new TimeRange(from, to), Language.English))
            {
                return XDocument.Load(stream).Root.Elements("LogEntry")
                                .Select(entry => entry.Element("appname").Value + "|" + entry.Element("message").Value)
                                .ToArray();
            }
        }

        /// <summary>"ReleaseID|Name|VendorVersion" of each installation in the application's update history.</summary>
        public string[] GetUpdateHistory(string app)
        {
            using (var client = Open(app))
            using (var stream = client.GetUpdateHistory())
            {
                return XDocument.Load(stream).Root.Elements("LogEntry")
                                .Select(entry => entry.Element("data"))
                                .Select(data => data.Element("ReleaseID").Value + "|" + data.Element("Name").Value + "|" + data.Element("VendorVersion").Value)
                                .ToArray();
            }
        }

        /// <summary>The name of the exception the service answered with, or null.</summary>
        public string Refusal(string app, string call)
        {
            using (var client = Open(app))
            {
                try
                {
                    CallService(service =>
                    {
                        service.ExecuteCustomNotificationCommand(new Dictionary<string, string> { { "-heading", "h" }, { "-body", "b" }, { "-timestamp", "1/1/2030 10:00:00 AM" } });
                        return call;
                    });
                    return null;
                }
                catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> fault)
                {
                    return fault.Detail.Type.Substring(fault.Detail.Type.LastIndexOf('.') + 1);
                }
                catch (Exception ex)
                {
                    return ex.GetType().Name;
                }
            }
        }

        /// <summary>
        /// Asks as <paramref name="owner"/> for scans on the catalog given (refused: not an administrator), starts a scan
        /// (IUpdate.GetApplicableUpdatesIncludeIsvIgnoreData over the channel UpdateClient opened), follows it, tries a
        /// second operation and a cancel as <paramref name="other"/>, then cancels it as the owner. Returns what was seen,
        /// in order.
        /// </summary>
        public string[] ScanFollowedAndCanceled(string owner, string other, Uri catalog)
        {
            var seen = new List<string>();
            using (var ownerClient = Open(owner))
            using (var otherClient = Open(other))
            {
                // a custom catalog needs an administrator (Update.RaiseExceptionForNonAdminUser)
                seen.Add("scan with catalog: " + Outcome(() => ownerClient.GetApplicableUpdatesDataAsync(System.Threading.CancellationToken.None, null, catalogLocation: catalog).GetAwaiter().GetResult()));

                var service = (IUpdate)OperationsTestKit.CallPrivate(ownerClient, "GetChannel");
                try
                {
                    service.GetApplicableUpdatesIncludeIsvIgnoreData(new ApplicationInfo(owner, "1.0"), null, null, catalog);
                    seen.Add("scan including ignored updates with catalog: none");
                }
                catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> fault)
                {
                    seen.Add("scan including ignored updates with catalog: " + fault.Detail.Type.Substring(fault.Detail.Type.LastIndexOf('.') + 1));
                }
                var id = service.GetApplicableUpdatesIncludeIsvIgnoreData(new ApplicationInfo(owner, "1.0"));

                var reports = new Reports();
                var following = otherClient.MonitorCurrentOperationProgressAsync<OperationResult>(reports, System.Threading.CancellationToken.None);
                var watch = System.Diagnostics.Stopwatch.StartNew();
                while (!reports.Any(id) && watch.Elapsed.TotalSeconds < 20)
                {
                    System.Threading.Thread.Sleep(100);
                }
                seen.Add("progress seen: " + reports.Any(id));
                seen.Add("request of: " + otherClient.GetCurrentOperationRequest().ApplicationName);

                seen.Add("second operation: " + Outcome(() => otherClient.GetInventoryDataAsync(System.Threading.CancellationToken.None, null).Wait()));
                seen.Add("cancel by other: " + Outcome(() => otherClient.CancelCurrentOperation()));
                seen.Add("cancel by owner: " + Outcome(() => ownerClient.CancelCurrentOperation()));
                seen.Add("end: " + Outcome(() => following.GetAwaiter().GetResult()));
                seen.Add("canceled: " + service.GetOperationProgress(id).IsCanceled);
            }
            return seen.ToArray();
        }

        /// <summary>The answer to an operation <paramref name="app"/> starts now ("none" when it ran).</summary>
        public string StartOperation(string app)
        {
            using (var client = Open(app))
            {
                return Outcome(() => client.GetInventoryDataAsync(System.Threading.CancellationToken.None, null).Wait());
            }
        }

        private sealed class Reports : IProgress<OperationProgress>
        {
            private readonly List<OperationProgress> _Reports = new List<OperationProgress>();

            public void Report(OperationProgress value)
            {
                lock (_Reports)
                {
                    _Reports.Add(value);
                }
            }

            /// <summary>A report of the operation while it ran.</summary>
            public bool Any(Guid operationId)
            {
                lock (_Reports)
                {
                    return _Reports.Any(item => item.OperationId == operationId && !item.IsCompleted);
                }
            }
        }

        /// <summary>"heading|body|timestamp" of the custom notification the service holds, or null.</summary>
        public string GetCustomNotificationDetails(string app)
        {
            using (var client = Open(app))
            {
                var details = client.GetCustomNotificationDetails();
                return details == null ? null : details.heading + "|" + details.body + "|" + details.timestamp;
            }
        }

        /// <summary>
        /// Starts following the service as a client does: its notifications ("content"), state changes
        /// ("state:NewState") and progress ("progress:stage:canceled").
        /// </summary>
        public void WatchNotifications()
        {
            var monitor = StateMonitorFactory.CreateClientInstance();
            monitor.NotificationEvent += (sender, e) => Seen(e.Content);
            monitor.StateChangedEvent += (sender, e) => Seen("state:" + e.NewState);
            monitor.ProgressChangedEvent += (sender, e) => Seen("progress:" + e.Stage + ":" + e.Canceled);
        }

        private void Seen(string item)
        {
            lock (_Notifications)
            {
                _Notifications.Add(item);
            }
        }

        public string[] Notifications()
        {
            lock (_Notifications)
            {
                return _Notifications.ToArray();
            }
        }

        /// <summary>
        /// Records the end of an installation as the apply operation does when a package's installer exits
        /// (UpdateOperation.LogExecutionStatus), into the activity log of the service's data folder.
        /// </summary>
        public void RecordInstallation(string app, string releaseId, string name, int exitCode)
        {
            if (!_LoggerConfigured)
            {
                ConfigureLogManager.Default();
                _LoggerConfigured = true;
            }
            var operation = FormatterServices.GetUninitializedObject(OperationsTestKit.ModuleType("Torritix.Obviria.Update.Operations.ApplyUpdateOperation"));
            var package = OperationsTestKit.Package(releaseId, ComponentType.Driver, name: name);
            OperationsTestKit.CallPrivate(operation, "LogExecutionStatus", app, package, exitCode);
        }

        private static Torritix.Obviria.UpdateClient.UpdateClient Open(string app)
        {
            return new Torritix.Obviria.UpdateClient.UpdateClient(new ApplicationInfo(app, "1.0"));
        }
    }
}
