/*
 * Builds the update history list from logged entries: each LogEntry from GetHistory becomes an
 * UpdateHistoryItem, newest first, and the finished list is assigned to HistoryDetail. Loading
 * runs at construction and again on every Initialize call, and each run replaces the whole list.
 */
namespace Torritix.RALTARIO.ViewModels.Concrete
{
    using System;
    using System.Collections.Generic;

    using GUI.Core;
    using GUI.Core.Constants;
    using GUI.Core.Extensions;

    using ViewModels.Base;
    using ViewModels.Extensions;

    /// <summary>
    /// UpdateHistoryViewModel Class
    /// </summary>
    public sealed class UpdateHistoryViewModel : UpdateHistoryViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateHistoryViewModel"/> class.
        /// </summary>
        public UpdateHistoryViewModel() : base()
        {
            LoadHistoryData();
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            LoadHistoryData();
        }

        /// <summary>
        /// Load History Data from the log
        /// </summary>
        private void LoadHistoryData()
        {
            List<UpdateHistoryItem> tempHistory = new List<UpdateHistoryItem>();

            try
            {
                var historyEntries = GetHistory();

                // Calling the Reverse method makes the view show the more recent items at the top.
                historyEntries.Reverse();
                // Example: entries returned as A, B, C become items C, B, A.
                historyEntries.ForEach((entry) =>
                {
                    tempHistory.Add(MakeHistoryItem(entry));
                });
            }
            catch (Exception exception)
            {
                _logger.Error("Error Occurred.", exception);
                // Any failure leaves HistoryDetail null rather than holding a partial list.
                tempHistory = null;
            }

            HistoryDetail = tempHistory;
        }

        private UpdateHistoryItem MakeHistoryItem(LogEntry entry)
        {
            var item = new UpdateHistoryItem();

            try
            {
                // A missing key leaves the title, type or version null, because TryGetValue
                // results are not checked.
                entry.Data.TryGetValue("Name", out string title);
                item.Title = title;

                entry.Data.TryGetValue("UpdateType", out string type);
                item.Type = type;

                item.DateUpdated = entry.Timestamp;

                entry.Data.TryGetValue("VendorVersion", out string vendorVersion);
                item.Version = vendorVersion;
                if (entry.Data.ContainsKey("Process"))
                {
                    // True only when the Process value equals the name of
                    // LogDataProcess.AdvDrvRestore; a missing key gives false.
                    item.IsAdvDrvRestoreUpdate = entry.Data["Process"].Equals(LogDataProcess.AdvDrvRestore.ToString());

                }
                else
                {
                    item.IsAdvDrvRestoreUpdate = false;
                }
            }
            catch (Exception exception)
            {
                // A failure part way returns the item with only the fields set before it.
                _logger.Error("Error Occurred.", exception);
            }

            return item;
        }
    }
}
