/*
 * Supplies fake activity-log data and a working XML export for the mock view models. LoadData
 * builds one synthetic entry per day for the chosen range and stores it as the displayed list, and
 * also as the export list when asked. DoExport gets a file path from a save dialog and passes it
 * to ExportDiagnostics, which writes the export list as XML and reports the result.
 */
namespace Torritix.RALTARIO.ViewModels.Mock
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml.Linq;

    using Torritix.RALTARIO.ViewModels.Interface;

    using Torritix.RALTARIO.ViewModels.Base;
    using Torritix.RALTARIO.ViewModels.Extensions;

    using Torritix.Obviria.ServiceShell.Configuration;

    using Torritix.Clarity.Controls;

    using Torritix.GUI.Core;
    using Torritix.GUI.Core.Constants;
    using Torritix.GUI.Core.Extensions;

    using Microsoft.Win32;

    /// <summary>
    /// ActivityLogViewModel.
    /// </summary>
    /// <seealso cref="Torritix.RALTARIO.ViewModels.Base.ActivityLogViewModelBase" />
    public sealed class ActivityLogViewModel : ActivityLogViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityLogViewModel"/> class.
        /// </summary>
        public ActivityLogViewModel()
        {
        }

        /// <summary>
        /// This method loads mock log entries for the given date range.
        /// </summary>
        /// <param name="logDateRange">Range of the Log Data required.</param>
        protected override void LoadData(LogDateRangeOption logDateRange, bool isExport = false)
        {
            List<LogEntryItem> mockLogList = new List<LogEntryItem>();
            // The range option's underlying integer is the entry count. A value of 7 gives counts
            // 0 to 6, one entry per day going back from today. Zero or below gives an empty list.
            for (int count = 0; count < (int)logDateRange; count++)
            {
                // Only Message and Timestamp vary with count: entry 3 reads "Test message for
                // Activity Log view 3" and is stamped three days before now.
                LogEntry mockLogEntry = new LogEntry()
                {
                    Source = "RALTARIO.Classic",
                    Data = new Dictionary<string, string> { { "Data", "Mock Log Info Data" }, { "Version", "Mock Version" } },
                    Level = LogLevel.Info,
                    Timestamp = DateTime.Now.AddDays(-count),
                    Message = "Test message for Activity Log view " + count,
                };
                mockLogList.Add(new LogEntryItem { Entry = mockLogEntry, HasMoreInfo = true, DataType = string.Empty, IsError = false });
            }

            LogDetail = mockLogList;

            if (isExport)
            {
                // ExportDetail is set only here, and ExportDiagnostics reads it, so a load with
                // isExport true has to run before the file is written.
                ExportDetail = mockLogList;
            }
        }

        /// <summary>
        /// This method will export the Diagnostics.
        /// </summary>
        /// <param name="owner">Parent window</param>
        protected override void DoExport(Torritix_Window owner)
        {
            // A null owner returns before ShadeDown, so no dialog opens and the window is
            // untouched.
            if (owner == null)
            {
                return;
            }

            Torritix_Window currentWindow = owner;
            currentWindow.ShadeDown();
            // The save dialog can change the process working directory while the user browses, so
            // it is saved here and restored once the dialog closes.
            string prevDir = Environment.CurrentDirectory;
            SaveFileDialog saveFileDlg = new SaveFileDialog
            {
                Title = App.LoadResource<string>("localDiagnosticsExportDialogTitle"),
                FileName = App.LoadResource<string>("localDiagnosticsExportDefaultFileName"),
                DefaultExt = App.LoadResource<string>("localDiagnosticsExportDefaultExtension"),
                Filter = App.LoadResource<string>("localDiagnosticsExportDefaultFilter"),
                FilterIndex = 0,
                InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory),
                CheckPathExists = true,
                OverwritePrompt = true,
            };

            // True only when the user confirms a file name; cancelling skips the export but still
            // restores state below.
            bool? retVal = saveFileDlg.ShowDialog(owner);

            if (retVal == true)
            {
                this.ExportDiagnostics(saveFileDlg.FileName);
            }

            Environment.CurrentDirectory = prevDir;
            currentWindow.ShadeUp();
        }

        /// <summary>
        ///     Exports diagnostic info to a file at the specified location.
        /// </summary>
        /// <param name="exportPath">The full file path where the diagnostic info is to be exported.</param>
        private void ExportDiagnostics(string exportPath)
        {
            try
            {
                // Each Data dictionary key becomes an element name, so a key that is not a valid
                // XML name throws and lands in the catch.
                XDocument xmlExportDoc = new XDocument(
                    new XElement(
                        "LogEntries",
                        new XAttribute("version", "1.0"),
                        new XAttribute("appname", ClientApplicationInfo.AppDisplayName),
                        new XAttribute("appversion", "3.0.0"),
                        ExportDetail.Select(
                            item => new XElement(
                                "LogEntry",
                                new XElement("Message", item.Entry.Message),
                                new XElement("Level", item.Entry.Level),
                                new XElement("Timestamp", item.Entry.Timestamp),
                                new XElement("Source", item.Entry.Source),
                                new XElement(
                                    "Data",
                                    item.Entry.Data.Select(x => new XElement(x.Key.ToString(), x.Value)))))));

                xmlExportDoc.Save(exportPath);

                // Only this missing-file branch raises LogsExportFailed on the main view model.
                if (File.Exists(exportPath))
                {
                    this._logger.Info("Activity log Successfully exported.");
                }
                else
                {
                    this._logger.Info("Activity log Export failed.");
                    App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.LogsExportFailed, true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building or saving the document are only logged, with no
                // application error raised.
                this._logger.Error("Exception occurred", ex);
            }
        }
    }
}
