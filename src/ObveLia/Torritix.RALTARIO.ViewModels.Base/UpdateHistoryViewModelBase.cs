/*
 * Holds the state of the update-history view: the sort column and direction, copied into stored
 * configuration whenever they change, and a history list raised through change notification.
 * GetHistory connects to the update service through an InstanceHandler, reads the history stream
 * as UTF-16 text, parses it as XML and turns each LogEntry element into a LogEntry object. Any
 * failure while fetching or parsing is logged and stops the work, so callers get whatever entries
 * were built before the error, possibly none. Initialize is an empty virtual hook for derived
 * classes.
 */
using Torritix.App.Core;
using Torritix.App.Core.Configuration;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UpdateClient;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Converters;
using Torritix.GUI.Core.Extensions;
using LogLevel = Torritix.GUI.Core.Constants.LogLevel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Torritix.RALTARIO.ViewModels.Base
{
    public class UpdateHistoryViewModelBase : ViewModel, IUpdateHistoryViewModel
    {
        protected readonly ILog _logger = LogManager.GetLogger(typeof(UpdateHistoryViewModelBase));

        /// <summary>
        /// Starts from the value stored in configuration, so the last chosen sort survives between
        /// runs; SortDirection below works the same way.
        /// </summary>
        private string _sortColumn = (string)DCUCfg.UpdateHistorySortColumn;

        /// <summary>
        /// Sort column
        /// </summary>
        public string SortColumn
        {
            get
            {
                return _sortColumn;
            }
            set
            {
                // Configuration is written only when the value actually differs, so setting the
                // same column again causes no write.
                if (_sortColumn != value)
                {
                    DCUCfg.UpdateHistorySortColumn = (ConfigValue<string>)value;
                }
                this.SetProperty(ref _sortColumn, value, "SortColumn");
            }
        }

        private ListSortDirection _sortDirection = (ListSortDirection)DCUCfg.UpdateHistorySortDirection;

        /// <summary>
        /// Sort direction
        /// </summary>
        public ListSortDirection SortDirection
        {
            get
            {
                return _sortDirection;
            }
            set
            {
                if (_sortDirection != value)
                {
                    DCUCfg.UpdateHistorySortDirection = (ConfigValue<ListSortDirection>)value;
                }
                this.SetProperty(ref _sortDirection, value, "SortDirection");
            }
        }

        private List<UpdateHistoryItem> _historyItem;

        public List<UpdateHistoryItem> HistoryDetail
        {
            get
            {
                if (_historyItem == null)
                {
                    HistoryDetail = _historyItem;
                }
                return _historyItem;
            }
            set
            {
                this.SetProperty(ref _historyItem, value, "HistoryDetail");
            }
        }
        public virtual void Initialize()
        {
        }
        public List<LogEntry> GetHistory()
        {
            List<LogEntry> historyEntries = new List<LogEntry>();
            try
            {
                string xmlHistoryContent = string.Empty;

                // Create service accessor.
                InstanceHandler instanceHandler = new InstanceHandler(App.ApplicationInfo);

                // Connect to service.
                instanceHandler.ExecuteClient(delegate (UpdateClient T)
                {
                    // The delegate fills the captured xmlHistoryContent; if it never runs, the
                    // string stays empty, XDocument.Parse throws, and the catch below returns an
                    // empty list.
                    using (Stream stream = T.GetUpdateHistory())
                    {
                        using (StreamReader stramReader = new StreamReader(stream, Encoding.Unicode))
                        {
                            xmlHistoryContent = stramReader.ReadToEnd();
                        }
                    }
                });

                // If the root element is not named LogEntries, Element returns null and the
                // Elements call throws, which the catch below also turns into an empty result.
                var updateHistoryq = from queryElement in XDocument.Parse(xmlHistoryContent).Element("LogEntries").Elements("LogEntry")
                                     select queryElement;


                foreach (var item in updateHistoryq)
                {
                    LogLevel logLevelResult;
                    // The explicit string cast yields null when the level element is missing, so
                    // it is turned into an empty string before comparing.
                    string levelValue = (string)item.Element("level");
                    if (levelValue == null)
                    {
                        levelValue = string.Empty;
                    }

                    // Only the exact text "Error" maps to Error; "Info", an empty level or any
                    // other value such as "Warning" all fall back to Info.
                    if (levelValue == LogLevel.Error.ToString())
                    {
                        logLevelResult = LogLevel.Error;
                    }
                    else if (levelValue == LogLevel.Info.ToString())
                    {
                        logLevelResult = LogLevel.Info;
                    }
                    else
                    {
                        logLevelResult = LogLevel.Info;
                    }

                    DateTime newTime;
                    // The parse result is ignored, so a missing or unreadable timestamp leaves
                    // newTime at DateTime.MinValue; parsing follows the current culture.
                    DateTime.TryParse((string)item.Element("timestamp"), out newTime);

                    //Adding items to history details
                    LogEntry historyItem = new LogEntry
                    {
                        Level = logLevelResult,
                        Timestamp = newTime,
                        Source = (string)item.Element("source"),
                        Message = (string)item.Element("message"),
                        Data = XmlToDictionaryConverter.XElementToDictionaryString(item.Element("data"))
                    };
                    historyEntries.Add(historyItem);
                }
            }
            catch (Exception ex)
            {
                // An exception partway through the loop keeps the entries already added, so the
                // returned list can be partial.
                _logger.Error("Error Occurred.", ex);
            }
            return historyEntries;
        }
    }
}
