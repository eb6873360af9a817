// Stand-in for a DUP installer (the maker's Windows update package .EXE that the update service runs to install a
// driver, application, firmware or BIOS update). The service runs the downloaded package itself with the switches
// of UpdateOperation: /s (silent), /f (force), /i (application), /l="log" (log file), /p="password" (BIOS),
// /e="folder" (extract, used by driver restore). This stand-in takes those switches, writes the log the service reads,
// records the install and exits with the code the test package chose.
//
// A test package is this program with its marker "DUPTEST:EXIT=000" patched (same length) to the exit code wanted,
// e.g. "DUPTEST:EXIT=002" for "reboot required" (see make-test-package.sh), then signed as the shell's signing script
// signs test files. Each run appends one line "<package file name> <arguments>" to the record file named by the
// environment variable TORRITIX_DUP_RECORD (default: <temp>/torritix-dup-record.log).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Torritix.Stubs.DupInstaller
{
    internal static class Program
    {
        /// <summary>Patched in each test package: the exit code the package ends with.</summary>
        private const string Marker = "DUPTEST:EXIT=000";

        private static int Main(string[] args)
        {
            var switches = new List<string>();
            string logPath = null;
            string extractPath = null;
            bool silent = false;
            string invalid = null;

            foreach (var arg in args)
            {
                var lower = arg.ToLowerInvariant();
                if (lower == "/s") { silent = true; switches.Add("/s"); }
                else if (lower == "/f" || lower == "/i") { switches.Add(lower); }
                else if (lower.StartsWith("/l=")) { logPath = arg.Substring(3).Trim('"'); switches.Add("/l"); }
                else if (lower.StartsWith("/p=")) { switches.Add("/p"); }
                else if (lower.StartsWith("/e=")) { extractPath = arg.Substring(3).Trim('"'); switches.Add("/e"); }
                else if (invalid == null) { invalid = arg; }
            }

            int exitCode = int.Parse(Marker.Substring(Marker.IndexOf('=') + 1), CultureInfo.InvariantCulture);
            var self = Environment.GetCommandLineArgs()[0];
            var packageName = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? self);

            string message;
            if (invalid != null)
            {
                message = "Invalid option: " + invalid;
                exitCode = 1;
            }
            else if (!silent)
            {
                message = "Interactive install is not supported by this package";
                exitCode = 1;
            }
            else if (extractPath != null)
            {
                Directory.CreateDirectory(extractPath);
                File.Copy(System.Reflection.Assembly.GetEntryAssembly().Location, Path.Combine(extractPath, packageName), true);
                message = "Extracted to " + extractPath;
                exitCode = 0;
            }
            else
            {
                message = "Installed, exit code " + exitCode;
            }

            if (logPath != null)
            {
                var directory = Path.GetDirectoryName(logPath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.AppendAllText(logPath, DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + " " + packageName + ": " + message + Environment.NewLine);
            }

            var record = Environment.GetEnvironmentVariable("TORRITIX_DUP_RECORD");
            if (string.IsNullOrEmpty(record))
            {
                record = Path.Combine(Path.GetTempPath(), "torritix-dup-record.log");
            }
            File.AppendAllText(record, packageName + " " + string.Join(" ", switches) + " => " + exitCode + Environment.NewLine);
            return exitCode;
        }
    }
}
