/*
 * Update package whose success and argument-error checks read its exit code, with extra codes
 * allowed when its file version starts with 3 or 4. That version comes from the version resource
 * of the file at FilePath, is read on first use and then cached. While the file is missing nothing
 * is cached, so each read tries again.
 */
using Torritix.GUI.Core.Constants;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class TorritixUpdatePackage : DriverUpdate
    {
        /// <summary>
        /// Log texts that show the package rejected its command line arguments
        /// </summary>
        private static readonly string[] _argErrorPatterns =
        {
            "error converting following parameter",
            "invalid option",
            "invalid param"
        };

        private FileVersionInfo _fileVersionInfo;

        public TorritixUpdatePackage()
        {
            UpdateType = string.Empty;
            MD5Checksum = string.Empty;
            Type = DriverUpdateType.dup;
        }

        public string UpdateType { get; set; }

        public string MD5Checksum { get; set; }

        public bool RequiresRebootToContinue { get; set; }

        /// <summary>
        /// File version of the package executable, read on first use
        /// </summary>
        public string DupFrameworkVersion
        {
            get
            {
                string version = string.Empty;

                // Once loaded, the cached info is kept even if FilePath later changes.
                if (_fileVersionInfo == null)
                {
                    GetFileVersionInfo(FilePath);
                }

                if (_fileVersionInfo != null)
                {
                    version = string.Format("{0}.{1}.{2}.{3}",
                        _fileVersionInfo.FileMajorPart,
                        _fileVersionInfo.FileMinorPart,
                        _fileVersionInfo.FileBuildPart,
                        _fileVersionInfo.FilePrivatePart);
                }

                return version;
            }
        }

        public bool Is3xDUP
        {
            get
            {
                return Type == DriverUpdateType.dup
                    && (DupFrameworkVersion.StartsWith("3") || DupFrameworkVersion.StartsWith("4"));
            }
        }

        public override bool IsResultSuccess
        {
            get
            {
                if (Results == null)
                {
                    throw new System.Exception("Cannot calculate value, results never assigned.");
                }

                // Exit codes 0 and 2 count as success for every package; 9 counts only when
                // Is3xDUP holds.
                return Results.ExitCode == 0
                    || Results.ExitCode == 2
                    || (Is3xDUP && Results.ExitCode == 9);
            }
        }

        public override bool IsResultIsArgError
        {
            get
            {
                if (Results == null)
                {
                    throw new System.Exception("Cannot calculate value, results never assigned.");
                }

                // For these packages, codes 10 and 11 alone decide the result and the log text is
                // not consulted.
                if (Is3xDUP)
                {
                    return Results.ExitCode == 10 || Results.ExitCode == 11;
                }

                if (string.IsNullOrEmpty(Results.LogOutput))
                {
                    return false;
                }

                // Any case-insensitive match of the listed phrases in the log output marks an
                // argument error; the phrases contain no regex metacharacters, so they match
                // literally.
                return _argErrorPatterns.Any(pattern =>
                    Regex.IsMatch(Results.LogOutput, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled));
            }
        }

        private void GetFileVersionInfo(string path)
        {
            // A missing file leaves the info null, so DupFrameworkVersion returns empty and
            // Is3xDUP is false.
            if (File.Exists(path))
            {
                _fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
            }
        }
    }
}
