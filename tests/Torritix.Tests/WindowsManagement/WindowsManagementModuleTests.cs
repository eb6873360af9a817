using System.IO;
using Torritix.Obviria.Update.Operations;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.WindowsManagement
{
    /// <summary>
    /// The WindowsManagement.Principal module through the running shell (signed in its Service folder, the WMI stand-in
    /// beside ServiceShell.exe): a client's first ServiceFactoryPool.Get("WindowsManagement.Principal") registers it,
    /// and WmiQuery's system details are this machine's.
    /// </summary>
    public class WindowsManagementModuleTests
    {
        private const string SYSTEM_ID = "0A1B";

        [Fact]
        public void WmiQueryGivesThisMachinesSystemThroughTheModule()
        {
            using (var shell = new TestShell())
            {
                shell.InstallWindowsManagementModule();
                shell.Variables["INVCOLPC_SYSTEM_ID"] = SYSTEM_ID;
                shell.Start();
                var client = shell.CreateInDomain<WindowsManagementClient>("windows-management-client");

                var version = File.ReadAllText("/proc/sys/kernel/osrelease").Trim().Split('-')[0];
                var machine = File.ReadAllText("/proc/sys/kernel/arch").Trim();
                var architecture = machine == "aarch64" ? "arm64" : machine == "x86_64" ? "x64" : "x86";
                Assert.Equal($"{SYSTEM_ID}|{version}|{architecture}", client.GetSystemDetails());
            }
        }
    }

    /// <summary>A client application of the running shell, in its own AppDomain.</summary>
    public class WindowsManagementClient : ShellClient
    {
        /// <summary>"system ID|OS version|architecture" of WmiQuery.</summary>
        public string GetSystemDetails()
        {
            var system = WmiQuery.GetSystemDetailsWmi();
            return string.Join("|", system.SystemId, system.Version, system.Architecture);
        }
    }
}
