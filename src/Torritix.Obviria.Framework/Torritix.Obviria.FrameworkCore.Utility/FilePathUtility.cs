using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.Utility
{
    /// <summary>
    /// The service's folders and files, and checks of the paths users and catalogs give.
    /// The data folder is %ProgramData% on Windows; elsewhere (Mono) the folder named by the environment variable
    /// TORRITIX_DATA_PATH, or by default the user's local application data folder (e.g. /root/.local/share).
    /// TORRITIX_DATA_PATH, when set, is taken on Windows as well.
    /// </summary>
    public static class FilePathUtility
    {
        #region Nested

        /// <summary>
        /// Result of a path check. IsValid, Valid, PathValid, Success and Ok are the names callers use for OK (they
        /// stand where Enum.ToString still gives OK).
        /// </summary>
        public enum PathValidationResult
        {
            IsValid = OK,

            /// <summary>The path is valid.</summary>
            OK = 0,

            Valid = OK,

            PathValid = OK,

            /// <summary>The path is empty or malformed.</summary>
            InvalidPath = 1,

            /// <summary>The file or folder does not exist.</summary>
            DoesNotExist = 2,

            /// <summary>The folder cannot be read or written.</summary>
            InaccessibleFolder = 3,

            /// <summary>The file's extension is not one of those allowed.</summary>
            InvalidExtension = 4,

            /// <summary>A remote (http, ftp or UNC) path where only local ones are allowed.</summary>
            RemoteNotAllowed = 5,

            /// <summary>The path is relative where an absolute one is needed.</summary>
            RelativePath = 6,

            /// <summary>Names the client's views give <see cref="OK"/>.</summary>
            Success = OK,
            Ok = OK,
        }

        #endregion

        #region Constants

        /// <summary>Environment variable naming the data folder (in place of %ProgramData%).</summary>
        private const string DATA_PATH_VARIABLE = "TORRITIX_DATA_PATH";

        /// <summary>Folder (under the update service folder) of the downloads.</summary>
        public const string DOWNLOADS_DIRECTORY = "Downloads";

        /// <summary>Folder (under the download folder) of the plugins' downloads.</summary>
        public const string PLUGIN_DOWNLOADS_DIRECTORY = "PluginDownloads";

        #endregion

        #region Folders

        /// <summary>
        /// The data folder: TORRITIX_DATA_PATH when set, else %ProgramData% on Windows and the local application data folder elsewhere.
        /// </summary>
        public static string RootPath
        {
            get
            {
                var configured = Environment.GetEnvironmentVariable(DATA_PATH_VARIABLE);
                if (!string.IsNullOrWhiteSpace(configured))
                {
                    return configured;
                }

                return Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                    : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            }
        }

        /// <summary>The update service's folder: RootPath/Torritix/UpdateService.</summary>
        public static string UpdateServiceFullPath
        {
            get { return Path.Combine(RootPath, "Torritix", "UpdateService"); }
        }

        /// <summary>Folder of the catalogs shared with the client applications.</summary>
        public static string ClientsPath
        {
            get { return Path.Combine(UpdateServiceFullPath, "Clients"); }
        }

        /// <summary>The service's temporary folder (created when missing, as the callers write into it at once).</summary>
        public static string TempPath
        {
            get { return Directory.CreateDirectory(Path.Combine(UpdateServiceFullPath, "Temp")).FullName; }
        }

        /// <summary>Folder of the service's logs.</summary>
        public static string LogPath
        {
            get { return Path.Combine(UpdateServiceFullPath, "Log"); }
        }

        /// <summary>Folder of the logs the update packages write.</summary>
        public static string UpdatePackageLogPath
        {
            get { return Path.Combine(LogPath, "UpdatePackages"); }
        }

        /// <summary>The service log.</summary>
        public static string ServiceLogPathName
        {
            get { return Path.Combine(LogPath, "Service.log"); }
        }

        /// <summary>The log of the service's start (kept until the main log is set up).</summary>
        public static string ServiceStartLogPathName
        {
            get { return Path.Combine(LogPath, "ServiceStart.log"); }
        }

        /// <summary>The activity log (the XML entries GetActivityLog returns).</summary>
        public static string ActivityLogPathName
        {
            get { return Path.Combine(LogPath, "Activity.log"); }
        }

        /// <summary>The log of the inventory collector's downloads.</summary>
        public static string ICDownloadLogPathName
        {
            get { return Path.Combine(LogPath, "ICDownload.log"); }
        }

        /// <summary>Folder of the custom notification.</summary>
        public static string NotificationDirectoryPath
        {
            get { return Path.Combine(UpdateServiceFullPath, "Notification"); }
        }

        /// <summary>The custom notification file.</summary>
        public static string NotificationFilePath
        {
            get { return Path.Combine(NotificationDirectoryPath, "CustomNotification.xml"); }
        }

        #endregion

        #region Checks

        /// <summary>
        /// Whether a file exists; an exception while checking is handed to onError and answers false.
        /// </summary>
        /// <param name="path">file path (environment variables are expanded)</param>
        /// <param name="onError">receives an exception raised by the check</param>
        /// <param name="expand">whether to expand environment variables first</param>
        public static bool CheckFileExists(string path, Action<Exception> onError = null, bool expand = false)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return false;
                }

                return File.Exists(expand ? Environment.ExpandEnvironmentVariables(path) : path);
            }
            catch (Exception exception)
            {
                onError?.Invoke(exception);
                return false;
            }
        }

        /// <summary>
        /// Whether an extension (with or without its dot) is the one expected, ignoring case.
        /// </summary>
        public static bool ExtensionMatch(string extension, string expected)
        {
            return string.Equals((extension ?? string.Empty).TrimStart('.'), (expected ?? string.Empty).TrimStart('.'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks a folder path.
        /// </summary>
        /// <param name="path">the path (environment variables are expanded)</param>
        /// <param name="result">the full path when valid, else the reason it is not</param>
        /// <param name="allowRemote">whether http, ftp and UNC locations are accepted</param>
        /// <param name="onError">receives an exception raised by the check</param>
        /// <param name="mustExist">whether the folder must exist</param>
        public static PathValidationResult ValidateDirectoryPath(string path, out string result, bool allowRemote = false, Action<Exception> onError = null, bool mustExist = false)
        {
            var check = Check(path, allowRemote, onError, out string fullPath, out bool isRemote, out bool isUnc);
            if (check == PathValidationResult.OK && !isRemote && mustExist && !Directory.Exists(fullPath))
            {
                check = PathValidationResult.DoesNotExist;
            }

            if (check == PathValidationResult.OK && !isRemote && mustExist && !CanList(fullPath, onError))
            {
                check = PathValidationResult.InaccessibleFolder;
            }

            result = check == PathValidationResult.OK ? fullPath : Describe(check, path);
            return check;
        }

        /// <summary>
        /// Checks a file path.
        /// </summary>
        /// <param name="path">the path (environment variables are expanded)</param>
        /// <param name="result">the full path when valid, else the reason it is not</param>
        /// <param name="allowRemote">whether http, ftp and UNC locations are accepted</param>
        /// <param name="extensions">the extension allowed (a string, "" for any) or those allowed (a string array); null for any</param>
        /// <param name="mustExist">whether a local file must exist</param>
        /// <param name="mustBeAbsolute">whether a relative path is refused</param>
        public static PathValidationResult ValidateFilePath(string path, out string result, bool allowRemote, object extensions, bool mustExist, bool mustBeAbsolute)
        {
            string fullPath = null;
            bool isRemote = false;
            bool isUnc = false;
            var check = ValidateFilePath(path, ref fullPath, ref isRemote, ref isUnc, allowRemote, ToExtensions(extensions), null, mustExist);
            // a file URI (file:///...) is absolute; a plain path must be rooted
            if (check == PathValidationResult.OK && mustBeAbsolute && !isRemote && !Path.IsPathRooted(Environment.ExpandEnvironmentVariables(path.Trim()))
                && !(Uri.TryCreate(path.Trim(), UriKind.Absolute, out Uri fileUri) && fileUri.IsFile))
            {
                check = PathValidationResult.RelativePath;
            }

            result = check == PathValidationResult.OK ? fullPath : Describe(check, path);
            return check;
        }

        /// <summary>
        /// Checks a file path, local or remote.
        /// </summary>
        /// <param name="path">the path or URL</param>
        /// <param name="expandedPath">the full path (or URL) when valid</param>
        /// <param name="isRemote">set when the location is http, https or ftp</param>
        /// <param name="isUnc">set when the location is a UNC path</param>
        /// <param name="allowRemote">whether remote locations are accepted</param>
        /// <param name="extensions">the extensions allowed; null or empty for any</param>
        /// <param name="onError">receives an exception raised by the check</param>
        /// <param name="mustExist">whether a local file must exist</param>
        public static PathValidationResult ValidateFilePath(string path, ref string expandedPath, ref bool isRemote, ref bool isUnc, bool allowRemote, string[] extensions, Action<Exception> onError, bool mustExist = true)
        {
            var check = Check(path, allowRemote, onError, out string fullPath, out isRemote, out isUnc);
            if (check == PathValidationResult.OK && extensions != null && extensions.Length > 0
                && !extensions.Any(e => ExtensionMatch(Path.GetExtension(fullPath.Split('?')[0]), e)))
            {
                check = PathValidationResult.InvalidExtension;
            }

            if (check == PathValidationResult.OK && !isRemote && mustExist && !CheckFileExists(fullPath, onError))
            {
                check = PathValidationResult.DoesNotExist;
            }

            if (check == PathValidationResult.OK)
            {
                expandedPath = fullPath;
            }

            return check;
        }

        /// <summary>
        /// Checks a local output file path and gives its full path; its folder must be creatable.
        /// </summary>
        public static PathValidationResult ValidateOutputPath(string path, out string fullPath)
        {
            var check = Check(path, false, null, out fullPath, out _, out _);
            if (check != PathValidationResult.OK)
            {
                return check;
            }

            try
            {
                var folder = Path.GetDirectoryName(fullPath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                return PathValidationResult.OK;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is NotSupportedException)
            {
                return PathValidationResult.InaccessibleFolder;
            }
        }

        #endregion

        #region Folder maintenance

        /// <summary>
        /// Deletes the empty folders below a folder (deepest first); each deleted folder is handed to onDeleted.
        /// </summary>
        public static void DeleteEmptySubDirectories(string path, Action<string> onDeleted = null)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }

            foreach (var directory in Directory.GetDirectories(path))
            {
                DeleteEmptySubDirectories(directory, onDeleted);
                if (!Directory.EnumerateFileSystemEntries(directory).Any())
                {
                    Directory.Delete(directory);
                    onDeleted?.Invoke(directory);
                }
            }
        }

        #endregion

        #region Helpers

        private static PathValidationResult Check(string path, bool allowRemote, Action<Exception> onError, out string fullPath, out bool isRemote, out bool isUnc)
        {
            fullPath = null;
            isRemote = false;
            isUnc = false;
            if (string.IsNullOrWhiteSpace(path))
            {
                return PathValidationResult.InvalidPath;
            }

            try
            {
                var expanded = Environment.ExpandEnvironmentVariables(path.Trim());
                if (Uri.TryCreate(expanded, UriKind.Absolute, out Uri uri) && !uri.IsFile)
                {
                    isRemote = true;
                    fullPath = uri.ToString();
                    return allowRemote ? PathValidationResult.OK : PathValidationResult.RemoteNotAllowed;
                }

                isUnc = expanded.StartsWith(@"\\", StringComparison.Ordinal) || (uri != null && uri.IsFile && uri.IsUnc);
                if (isUnc && !allowRemote)
                {
                    return PathValidationResult.RemoteNotAllowed;
                }

                if (uri != null && uri.IsFile && !expanded.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    expanded = uri.LocalPath;
                }

                if (expanded.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    return PathValidationResult.InvalidPath;
                }

                fullPath = Path.GetFullPath(expanded);
                return PathValidationResult.OK;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is NotSupportedException
                                               || exception is PathTooLongException || exception is System.Security.SecurityException)
            {
                onError?.Invoke(exception);
                return PathValidationResult.InvalidPath;
            }
        }

        private static bool CanList(string folder, Action<Exception> onError)
        {
            try
            {
                Directory.EnumerateFileSystemEntries(folder).Any();
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                onError?.Invoke(exception);
                return false;
            }
        }

        private static string[] ToExtensions(object extensions)
        {
            switch (extensions)
            {
                case string single:
                    return single.Length == 0 ? null : new[] { single };
                case IEnumerable<string> many:
                    return many.ToArray();
                default:
                    return null;
            }
        }

        private static string Describe(PathValidationResult check, string path)
        {
            switch (check)
            {
                case PathValidationResult.DoesNotExist:
                    return $"The path '{path}' does not exist.";
                case PathValidationResult.InaccessibleFolder:
                    return $"The folder '{path}' cannot be accessed.";
                case PathValidationResult.InvalidExtension:
                    return $"The file '{path}' does not have an allowed extension.";
                case PathValidationResult.RemoteNotAllowed:
                    return $"The path '{path}' is not a local path.";
                case PathValidationResult.RelativePath:
                    return $"The path '{path}' is not an absolute path.";
                default:
                    return $"The path '{path}' is not valid.";
            }
        }

        #endregion
    }
}
