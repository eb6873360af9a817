using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Torritix.GUI.Core;
using Torritix.Obviria.Logger;
using LogLevel = Torritix.GUI.Core.Constants.LogLevel;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>Looks up the application's (localized) resources.</summary>
    public static class ResourceLookUps
    {
        /// <summary>The localized strings, per culture, under Resources/Localization in the client's assembly.</summary>
        private const string LOCALIZATION_FOLDER = "resources/localization/";

        /// <summary>
        /// Merges the localized strings into the application's resources: the dictionary of the UI culture when the
        /// client ships one, else the neutral one (Strings.xaml). Strings already merged are not merged again, so the
        /// early call (before the configuration) and the one that finishes the setup give the same resources.
        /// </summary>
        public static void SetupLocalization(ResourceDictionary resources, Application application, bool finish = false)
        {
            if (resources == null || application == null)
            {
                return;
            }
            if (resources.MergedDictionaries.Any(d => d.Source != null && d.Source.OriginalString.IndexOf(LOCALIZATION_FOLDER, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return;
            }

            string assembly = application.GetType().Assembly.GetName().Name;
            CultureInfo culture = CultureInfo.CurrentUICulture;
            foreach (string name in new[] { "strings." + culture.Name + ".xaml", "strings." + culture.TwoLetterISOLanguageName + ".xaml", "strings.xaml" })
            {
                try
                {
                    var dictionary = new ResourceDictionary { Source = new Uri("/" + assembly + ";component/" + LOCALIZATION_FOLDER + name, UriKind.Relative) };
                    resources.MergedDictionaries.Add(dictionary);
                    return;
                }
                catch (Exception)
                {
                    // No dictionary for that culture: try the next one.
                }
            }
        }

        /// <summary>Finds a resource of the application by its key.</summary>
        public static T LoadResource<T>(string resourceId, Application application)
        {
            return (T)application.FindResource(resourceId);
        }
    }

    /// <summary>Start-up handling of the application shared by its start paths.</summary>
    public static class AppHandler
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AppHandler));

        /// <summary>Whether the application was started to execute a notification's action.</summary>
        public static bool IsExecuteNotification { get; set; }

        /// <summary>Ends the application unless its start succeeded.</summary>
        public static void StartUpEventHandler(StartupResult result, Application application)
        {
            _Logger.Debug("Startup result: " + result);
            switch (result)
            {
                case StartupResult.Succeeded:
                case StartupResult.HelpLoaded:
                    break;
                case StartupResult.AlreadyRunning:
                    application.Shutdown(2);
                    break;
                default:
                    application.Shutdown(3);
                    break;
            }
        }
    }

    /// <summary>Whether the client shows its window (false when it runs for the command line only).</summary>
    public static class MVVOperatingMode
    {
        public static bool? ShowGUI { get; set; } = true;
    }

    /// <summary>The progress of a download of several files.</summary>
    public class DownloadProgress
    {
        public DownloadProgress(int currentDownloads, int totalDownloads, long downloadedBytes, long totalBytes)
        {
            CurrentDownloads = currentDownloads;
            TotalDownloads = totalDownloads;
            DownloadedBytes = downloadedBytes;
            TotalBytes = totalBytes;
        }

        public int CurrentDownloads { get; }

        public int TotalDownloads { get; }

        public long DownloadedBytes { get; }

        public long TotalBytes { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} of {1} ({2} of {3} bytes)", CurrentDownloads, TotalDownloads, DownloadedBytes, TotalBytes);
        }
    }

    /// <summary>How a download ended (the mock view model reads these names in upper case from its settings).</summary>
    public enum DownloadStatusValue
    {
        SUCCESS,
        DOWNLOAD_QUEUED,
        FAILED,
        Success = SUCCESS
    }

    /// <summary>The status of a finished download.</summary>
    public class DownloadStatus
    {
        public DownloadStatus(DownloadStatusValue status, string message, int errorCode = 0)
        {
            Status = status;
            Message = message;
            ErrorCode = errorCode;
        }

        public DownloadStatusValue Status { get; }

        public string Message { get; }

        public int ErrorCode { get; }
    }

    /// <summary>The progress of installing the selected updates.</summary>
    public class UpdatesProgress
    {
    }

    /// <summary>One entry of the activity log or of the update history.</summary>
    public class LogEntry
    {
        public DateTime Timestamp { get; set; }

        public LogLevel Level { get; set; }

        public string Source { get; set; }

        public string Message { get; set; }

        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>One line of the system details (a device or software component and its version).</summary>
    public class SystemDetailsEntryItem
    {
        public string ComponentType { get; set; }

        public string Device { get; set; }

        public string Display { get; set; }

        public string Version { get; set; }

        public string HardwareID { get; set; }

        public string ServiceTag { get; set; }

        public string PackageFamilyName { get; set; }

        public string ExtensionID { get; set; }

        public string SoftwareComponentClassID { get; set; }
    }
}
