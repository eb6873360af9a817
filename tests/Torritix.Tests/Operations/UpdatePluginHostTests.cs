using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// The update module's plugin host as the service runs it (PluginManager, PluginContainer, EmbeddedPluginContainer,
    /// MarshalTask across AppDomains, RequestItemInfoEx/ResponseItemInfoEx): plugins registered under
    /// HKLM\SOFTWARE\TORRITIX\UpdatePlugins are loaded when signed, asked for their update, handed the fetched file
    /// (refused when its hash does not match) and run, which writes the stand-in plugin's marker file.
    /// Runs in a process of its own (Data/Operations/PluginHostRunner.cs.txt) with its own registry and data folder.
    /// </summary>
    public class UpdatePluginHostTests
    {
        private const string PLUGIN_GUID = "5f0b7c2e-3d4a-4b6e-9a51-7e2c1d8f0a11";

        [Fact]
        public void FetchedFileWithAnotherHashIsRefusedAndNotInstalled()
        {
            var root = ShellTestFiles.NewFolder();
            var registry = Path.Combine(root, "registry");
            Register(registry, "TestPlugin", Sign(BuildPlugin(root), Path.Combine(root, "signed")));

            var marker = Path.Combine(root, "marker.txt");
            var lines = RunHost(root, registry, marker, alter: true);

            Assert.Contains(lines, line => line.StartsWith("file HashMismatch TSTPLG01 "));
            Assert.Contains("update Failed False", lines);
            Assert.False(File.Exists(marker));
        }

        internal static string BuildPlugin(string root)
        {
            var folder = Directory.CreateDirectory(Path.Combine(root, "plugin")).FullName;
            var source = Path.Combine(ShellTestFiles.RepositoryRoot, "stubs", "TestUpdatePlugin");
            var guid = Path.Combine(folder, "AssemblyGuid.cs");
            File.WriteAllText(guid, $"[assembly: System.Runtime.InteropServices.Guid(\"{PLUGIN_GUID}\")]");
            var target = Path.Combine(folder, "Torritix.Stubs.TestUpdatePlugin.dll");
            ShellTestFiles.Run("mcs", $"-target:library -nowarn:1685 -out:\"{target}\" \"{Path.Combine(source, "TestUpdatePlugin.cs")}\" \"{guid}\" {OperationsProcess.References()}");
            File.Copy(Path.Combine(source, "TestUpdatePayload.txt"), Path.Combine(folder, "TestUpdatePayload.txt"));
            return target;
        }

        internal static string Sign(string plugin, string folder)
        {
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, Path.GetFileName(plugin));
            ShellTestFiles.Sign(plugin, target);
            File.Copy(Path.Combine(Path.GetDirectoryName(plugin), "TestUpdatePayload.txt"), Path.Combine(folder, "TestUpdatePayload.txt"));
            return target;
        }

        internal static void Register(string registry, string name, string location)
        {
            var key = $@"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\UpdatePlugins\{name}";
            var script = $"Microsoft.Win32.Registry.SetValue(@\"{key}\", \"Location\", @\"{location}\"); " +
                         $"Microsoft.Win32.Registry.SetValue(@\"{key}\", \"Group\", \"Global\");";
            OperationsProcess.RunLines("csharp", "-e '" + script + "'", registry, null);
        }

        private static string[] RunHost(string root, string registry, string marker, bool alter)
        {
            var runner = OperationsProcess.CompileRunner(root, "PluginHostRunner");
            return OperationsProcess.RunLines("mono", $"--debug \"{runner}\" Global{(alter ? " alter" : string.Empty)}", registry, Path.Combine(root, "data"),
                "TORRITIX_PLUGIN_MARKER", marker);
        }
    }
}
