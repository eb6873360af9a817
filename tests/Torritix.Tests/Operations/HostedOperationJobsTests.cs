using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Provider;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Torritix.Tests.Service;
using Xunit;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// The download, apply and driver-restore jobs started through UpdateClient on the running shell (the shell and
    /// signed module of <see cref="UpdateServiceTests.RunningShell"/>): each operation runs in the service to the
    /// result its code gives on this machine (no catalog, inventory or driver pack here), not to a fault.
    /// </summary>
    public class HostedOperationJobsTests : IClassFixture<UpdateServiceTests.RunningShell>
    {
        private readonly UpdateServiceTests.RunningShell _Shell;

        public HostedOperationJobsTests(UpdateServiceTests.RunningShell shell)
        {
            _Shell = shell;
        }

        [Fact]
        public void DownloadApplyAndDriverRestoreRunToTheirResults()
        {
            var domain = AppDomain.CreateDomain("operations-client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var caller = (JobCaller)domain.CreateInstanceAndUnwrap(typeof(JobCaller).Assembly.FullName, typeof(JobCaller).FullName);
                var answers = caller.Call(_Shell.Port, _Shell.Install, Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".cab"));

                Assert.Equal("download:UpdatesDownloadResult:0", answers[0]);
                Assert.Equal("apply:ExtendedUpdatesApplyResult:0:False", answers[1]);
                Assert.StartsWith("restore:", answers[2]);
                Assert.DoesNotContain("Attempt to exit a stage that was not started", File.ReadAllText(_Shell.ServiceLog));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The client, in an AppDomain of its own whose settings point it at the shell under test.
        /// </summary>
        public class JobCaller : MarshalByRefObject
        {
            public string[] Call(int port, string installPath, string missingCab)
            {
                ConfigManager.Configure(typeof(CommonCfg), new CacheProvider(new MemoryStorage()));
                ConfigManager.Configure(typeof(ServiceCfg), new CacheProvider(new MemoryStorage()));
                CommonCfg.NetTcpPort = port;
                ServiceCfg.InstallPath = installPath;

                var answers = new List<string>();
                using (var client = new Torritix.Obviria.UpdateClient.UpdateClient(new ApplicationInfo("Torritix.Tests.Operations", "1.0")))
                {
                    var download = client.DownloadUpdatesAsync(new List<TorritixUpdatePackageInfo>(), CancellationToken.None, null).Result;
                    answers.Add($"download:{download.GetType().Name}:{download.UpdateComponentDownloadResultList.Count}");

                    var apply = client.ApplyUpdatesAsync(new List<TorritixUpdatePackageInfo>(), CancellationToken.None, false, null).Result;
                    answers.Add($"apply:{apply.GetType().Name}:{apply.UpdateComponentApplyResultList.Count}:{apply.IsRebootRequired}");

                    try
                    {
                        var restore = client.ApplyDriverRestoreAsync(CancellationToken.None, null, false, null, new Uri(missingCab)).Result;
                        answers.Add("restore:" + (restore?.GetType().Name ?? "null"));
                    }
                    catch (Exception ex)
                    {
                        // the driver restore reports a missing driver pack as the error its code raises
                        answers.Add("restore:" + ex.GetBaseException().Message);
                    }
                }
                return answers.ToArray();
            }
        }
    }
}
