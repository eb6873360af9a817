using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Torritix.Tests.Shell
{
    /// <summary>
    /// Files the shell tests need: temporary folders, signed copies (stubs/signing) and a module compiled from
    /// Data/Shell/TestModule.cs.txt.
    /// </summary>
    internal static class ShellTestFiles
    {
        private static readonly object _Sync = new object();

        /// <summary>
        /// The repository: above the test's output folder, or (output elsewhere, TORRITIX_OBJ) above this source file.
        /// </summary>
        public static string RepositoryRoot
        {
            get { return FindRoot(AppDomain.CurrentDomain.BaseDirectory) ?? FindRoot(SourceFolder()) ?? throw new InvalidOperationException("stubs/signing/sign.sh not found"); }
        }

        private static string FindRoot(string start)
        {
            var directory = new DirectoryInfo(start);
            while (directory != null && !File.Exists(Path.Combine(directory.FullName, "stubs", "signing", "sign.sh")))
            {
                directory = directory.Parent;
            }

            return directory?.FullName;
        }

        private static string SourceFolder([CallerFilePath] string sourceFile = null)
        {
            return Path.GetDirectoryName(sourceFile);
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "torritix-shell-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Signs the file with the test maker's (or another vendor's) certificate, into target.
        /// </summary>
        public static void Sign(string file, string target, bool byMaker = true)
        {
            lock (_Sync)
            {
                Run(Path.Combine(RepositoryRoot, "stubs", "signing", "sign.sh"), $"\"{file}\" \"{target}\" {(byMaker ? "signer" : "other")}");
            }
        }

        /// <summary>
        /// Compiles the test module (a WCF service with a module GUID; without the GUID when not asModule) into folder.
        /// </summary>
        public static string CompileTestModule(string folder, bool asModule = true)
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Shell", "TestModule.cs.txt");
            var target = Path.Combine(folder, "Torritix.Tests.ShellModule.dll");
            Run("mcs", $"-target:library {(asModule ? string.Empty : "-define:NOT_A_MODULE ")}-r:System.ServiceModel.dll -out:\"{target}\" \"{source}\"");
            return target;
        }

        public static string Run(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{fileName} {arguments} failed ({process.ExitCode}): {error}");
                }

                return output.Result;
            }
        }
    }
}
