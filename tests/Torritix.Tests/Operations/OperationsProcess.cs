using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.Tests.Shell;
using Xunit;

namespace Torritix.Tests.Operations
{
    /// <summary>
    /// Runs a part of the update module in a process of its own (a runner compiled from Data/Operations/*.cs.txt),
    /// with its own registry (MONO_REGISTRY_PATH) and data folder (TORRITIX_DATA_PATH).
    /// </summary>
    internal static class OperationsProcess
    {
        public static string References()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            return $"-r:\"{Path.Combine(bin, "Torritix.Obviria.Update.dll")}\" -r:\"{Path.Combine(bin, "Torritix.Obviria.Framework.dll")}\"";
        }

        /// <summary>
        /// Compiles Data/Operations/NAME.cs.txt into ROOT/NAME.exe beside copies of the module's assemblies.
        /// </summary>
        public static string CompileRunner(string root, string name)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var runner = Path.Combine(root, name + ".exe");
            ShellTestFiles.Run("mcs", $"-out:\"{runner}\" -nowarn:1685 \"{Path.Combine(bin, "Data", "Operations", name + ".cs.txt")}\" {References()} -r:System.Runtime.Serialization.dll");
            foreach (var file in Directory.EnumerateFiles(bin, "*.dll"))
            {
                File.Copy(file, Path.Combine(root, Path.GetFileName(file)), true);
            }
            return runner;
        }

        /// <summary>
        /// Runs the program (exit code 0 expected) and returns its output lines.
        /// </summary>
        public static string[] RunLines(string program, string arguments, string registry, string data, params string[] environment)
        {
            var startInfo = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            if (data != null)
            {
                startInfo.EnvironmentVariables["TORRITIX_DATA_PATH"] = data;
            }
            for (int index = 0; index + 1 < environment.Length; index += 2)
            {
                startInfo.EnvironmentVariables[environment[index]] = environment[index + 1];
            }
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    Assert.Fail($"{program} {arguments} did not end: {output.Result}");
                }
                Assert.True(process.ExitCode == 0, $"{program} {arguments} exited with {process.ExitCode}: {output.Result}{error.Result}");
                return output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim()).ToArray();
            }
        }
    }
}
