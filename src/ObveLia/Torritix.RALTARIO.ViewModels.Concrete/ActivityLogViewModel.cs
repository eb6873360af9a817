/*
 * Loads the update client's activity log as XML and turns it into LogEntryItem rows, and exports
 * the same log to a file the user picks. LoadData works out a range of days from the selected
 * option and asks the client for the log through InstanceHandler. It reads the returned stream as
 * UTF-16, keeps only entries that pass searchFilter, and sets flags from each entry's Data
 * dictionary. DoExport dims the owner window, shows a save dialog and checks the folder. It then
 * fetches the log again and writes the raw XML unchanged, and finally restores the working
 * directory and undims the window.
 */
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Converters;
using Torritix.GUI.Core.Extensions;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class ActivityLogViewModel : ActivityLogViewModelBase
    {
        /// <summary>
        /// Reloads the list using the currently selected date range.
        /// </summary>
        public override void RefreshActivityLog()
        {
            LoadData(LogDateRangeValue);
        }

        protected override void LoadData(LogDateRangeOption logDateRange, bool isExport = false)
        {
            // LogDetail is cleared first, so a failed fetch or parse leaves an empty list rather
            // than rows from an earlier range.
            LogDetail = new System.Collections.Generic.List<LogEntryItem>();
            var details = new System.Collections.Generic.List<LogEntryItem>();

            var logContent = string.Empty;
            // The option's integer value is used as a number of days; for example, a value of 7
            // asks the client for the last seven days.
            var timeRange = TimeRange.Last(new TimeSpan((int)logDateRange, 0, 0, 0));

            try
            {

                var instanceHandler = new InstanceHandler(App.ApplicationInfo);
                // The lambda runs with the client and writes into the captured logContent, which
                // stays empty if the client returns nothing to read.
                instanceHandler.ExecuteClient(
                    T =>
                    {
                        using (var mstream = T.GetActivityLog(timeRange, Language.English, LogFormat.Xml, PackageType.Application))
                        using (var streamReader = new StreamReader(mstream, Encoding.Unicode))
                        {
                            logContent = streamReader.ReadToEnd();
                        }
                    }
                );

                //========================== Perform filtering of the contents obtained in Service BEGIN ==========================//
                if (!string.IsNullOrEmpty(logContent))
                {
                    // Expects a LogEntries root whose LogEntry children each have message, source,
                    // level and timestamp elements. A missing element or an unknown level name
                    // throws, and the whole load then ends in the catch below. Filtering runs
                    // before Select, so only entries that pass are converted.
                    details = XDocument.Parse(logContent)
                            .Element("LogEntries")
                                .Elements("LogEntry")
                                    .Where(xml => searchFilter(xml, (int)logDateRange))
                                    .Select(xml =>
                                        new LogEntryItem()
                                        {
                                            Entry = new LogEntry()
                                            {
                                                Message = xml.Element("message").Value,
                                                Source = xml.Element("source").Value,
                                                Level = (LogLevel)Enum.Parse(typeof(LogLevel), xml.Element("level").Value),
                                                Timestamp = Convert.ToDateTime(xml.Element("timestamp").Value),
                                                Data = XmlToDictionaryConverter.XElementToDictionaryString(xml.Element("data"))
                                            }
                                        })
                                .ToList();

                    // Example: Data {Type: "Error"} gives HasMoreInfo true, DataType "Error" and
                    // IsError true. Data {Status: "Failed"} gives IsError true with an empty
                    // DataType.
                    foreach (LogEntryItem detail in details)
                    {
                        detail.HasMoreInfo = (detail.Entry.Data.Count > 0);
                        detail.DataType = detail.Entry.Data.ContainsKey("Type") ? detail.Entry.Data["Type"] : string.Empty;
                        detail.IsError = (detail.Entry.Data.ContainsKey("Type") && detail.Entry.Data["Type"] == "Error") ||
                                         (detail.Entry.Data.ContainsKey("Status") && detail.Entry.Data["Status"] == "Failed");
                    }
                }
                //========================== Perform filtering of the contents obtained in Service END ==========================//

                LogDetail = details;
            }
            catch (Exception ex)
            {
                // Errors are only logged, and LogDetail keeps the empty list assigned at the
                // start.
                _logger.Error("Error occurred", ex);
            }
        }

        /// <summary>
        /// Keeps an entry only if its level text equals the name of LogLevel.Normal and its
        /// timestamp parses to a time strictly after now minus filterTime days. For example, with
        /// filterTime 7 at noon, entries after noon seven days earlier pass. Entries with an
        /// unparseable timestamp are dropped.
        /// </summary>
        private bool searchFilter(XElement logEntry, int filterTime)
        {
            var retVal = false;
            if (logEntry.Element("level").Value == LogLevel.Normal.ToString() &&
                DateTime.TryParse((string)logEntry.Element("timestamp"), out DateTime actualTime))
            {

                // Measured from DateTime.Now at the time of the check, separately from the
                // TimeRange sent to the client.
                var expectedTime = DateTime.Now - new TimeSpan(filterTime, 0, 0, 0);
                if (actualTime > expectedTime)
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Does nothing when there is no owner window to attach the dialog to.
        /// </summary>
        protected override void DoExport(Torritix_Window owner)
        {
            if (owner == null)
                return;

            // Paired with ShadeUp at the end of the method.
            owner.ShadeDown();

            // Saved here and restored before returning, so any change made while the dialog is
            // open does not last.
            var currentDir = Environment.CurrentDirectory;

            // show save as dialog
            var dialog = new SaveFileDialog
            {
                Title = App.LoadResource<string>("localDiagnosticsExportDialogTitle"),
                FileName = App.LoadResource<string>("localDiagnosticsExportDefaultFileName"),
                DefaultExt = App.LoadResource<string>("localDiagnosticsExportDefaultExtension"),
                Filter = App.LoadResource<string>("localDiagnosticsExportDefaultFilter"),
                FilterIndex = 0,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                CheckPathExists = true,
                OverwritePrompt = true
            };

            // ShowDialog returns a nullable bool; only an explicit true continues, and a cancel
            // goes straight to cleanup.
            var dialogResult = dialog.ShowDialog(owner);

            if (dialogResult == true)
            {
                try
                {
                    var success = true;

                    var folderLocation = Path.GetDirectoryName(dialog.FileName);
                    // Only the folder part of the chosen path is validated; on failure a message
                    // is shown and nothing is fetched or written.
                    if (!App.Current.ViewModelLocator.SettingsViewModel.ValidatePath(folderLocation))
                    {
                        success = false;
                        ActivityExportPathValidationMessage = App.LoadResource<string>("localInaccessibleFolderLocation");
                    }
                    else
                    {
                        // Clears any message left from an earlier failed attempt.
                        ActivityExportPathValidationMessage = string.Empty;

                        // Uses the same range calculation as LoadData, but the export writes the
                        // full raw XML with no level or time filter applied.
                        var timeRange = TimeRange.Last(new TimeSpan((int)LogDateRangeValue, 0, 0, 0));

                        var instanceHandler = new InstanceHandler(App.ApplicationInfo);
                        instanceHandler.ExecuteClient(
                            T =>
                            {
                                using (var mstream = T.GetActivityLog(timeRange, Language.English, LogFormat.Xml, PackageType.Application))
                                using (var streamReader = new StreamReader(mstream, Encoding.Unicode))
                                {
                                    // WriteAllText replaces any existing file, which the dialog's
                                    // overwrite prompt has already confirmed, and writes it as
                                    // UTF-16.
                                    File.WriteAllText(dialog.FileName, streamReader.ReadToEnd(), Encoding.Unicode);
                                }
                            }
                        );
                    }

                    // Three outcomes: the path failed validation, the file now exists (success),
                    // or nothing was written, which is also reported to the main view model as
                    // NotFound.
                    if (!success)
                    {
                        _logger.Info("Export Diagnostics File Failed");
                    }
                    else if (success && File.Exists(dialog.FileName))
                    {
                        _logger.Info("Diagnostics Exported");
                    }
                    else
                    {
                        _logger.Info("Export Diagnostics File Failed");
                        App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.NotFound);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from validation, fetching or writing are only logged; the user is not
                    // shown an error.
                    _logger.Error("Error occurred", ex);
                }
            }

            Environment.CurrentDirectory = currentDir;

            owner.ShadeUp();
        }
    }
}
