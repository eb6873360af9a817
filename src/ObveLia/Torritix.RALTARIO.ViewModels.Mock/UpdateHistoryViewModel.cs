/*
 * Builds a fixed update history when an instance is created and publishes it through the inherited
 * HistoryDetail member, so a view bound to this view model has rows to show without reading any
 * data source. The single constructor creates 49 UpdateHistoryItem entries in one local list and
 * assigns that list to HistoryDetail as its last step. Five entries have Type "BIOS" and 44 have
 * Type "Driver". No entry depends on any input, so every instance holds the same entries. The
 * entries are in neither date order nor version order, so any ordering a reader of HistoryDetail
 * shows must be applied by that reader.
 */
using System;
using System.Collections.Generic;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    /// <summary>
    /// Sealed, and adds no fields or properties of its own; all the state it fills lives in
    /// UpdateHistoryViewModelBase.
    /// </summary>
    public sealed class UpdateHistoryViewModel : Torritix.RALTARIO.ViewModels.Base.UpdateHistoryViewModelBase
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public UpdateHistoryViewModel()
        {
            // The list is filled completely before it is handed to HistoryDetail, so this
            // constructor sets the property only once, with every entry already added.
            var mockItems = new List<UpdateHistoryItem>();
            // Every entry sets the same five properties: DateUpdated, IsAdvDrvRestoreUpdate,
            // Title, Type and Version. new DateTime(year, month, day) gives midnight with
            // unspecified kind, so new DateTime(2017,12,02) is 2 December 2017 at 00:00.
            // IsAdvDrvRestoreUpdate is true in all 49 entries, so no row covers the false case.
            mockItems.Add(new UpdateHistoryItem {DateUpdated = new DateTime(2017,12,02), IsAdvDrvRestoreUpdate = true, Title = "Torritix OptiPlex 3020 System BIOS", Type = "BIOS"
                , Version = "A15"});
            // Same Title, Type and Version "A15" as the entry above and the one below, and only
            // DateUpdated differs: 28 December against 2 December and 22 November 2017. Title plus
            // Version is therefore not a unique key here, and grouping or deduplicating on it
            // would merge these three rows into one.
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 12, 28), IsAdvDrvRestoreUpdate = true, Title = "Torritix OptiPlex 3020 System BIOS", Type = "BIOS", Version = "A15" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 11, 22), IsAdvDrvRestoreUpdate = true, Title = "Torritix OptiPlex 3020 System BIOS", Type = "BIOS", Version = "A15" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 10, 15), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.8" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 09, 24), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.9" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 08, 16), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.10" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 07, 23), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.11" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 06, 15), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.12" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 05, 12), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.13" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 04, 26), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.14" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 03, 16), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.15" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 02, 24), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.16" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 01, 13), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.17" });
            // Dated 26 January 2017, which is later than the entry above it (13 January) even
            // though it comes after it, so adjacent entries are not in descending date order.
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 01, 26), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.18" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 02, 18), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.19" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 03, 25), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.20" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 04, 30), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.21" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 05, 27), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.22" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 06, 13), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.23" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 07, 16), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.24" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 08, 28), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.25" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 09, 19), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.26" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 10, 22), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.27" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 11, 18), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.28" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 12, 22), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.29" });
            // BIOS versions "A16" and "A17" are dated 16 December and 27 November 2017, so the
            // higher version has the earlier date. Picking the "latest" BIOS entry by date gives
            // A15 (28 December), while picking it by version gives A17.
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 12, 16), IsAdvDrvRestoreUpdate = true, Title = "Torritix OptiPlex 3020 System BIOS", Type = "BIOS", Version = "A16" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 11, 27), IsAdvDrvRestoreUpdate = true, Title = "Torritix OptiPlex 3020 System BIOS", Type = "BIOS", Version = "A17" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 10, 11), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.51" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 09, 02), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.50" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 08, 26), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.49" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 07, 03), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.48" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 06, 05), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.47" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 05, 02), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.46" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 04, 06), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.45" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 03, 06), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.44" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2017, 02, 04), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.43" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 01, 03), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.30" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 01, 06), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.31" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 02, 08), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.32" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 03, 05), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.33" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 04, 01), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.34" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 05, 07), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.35" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 06, 03), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.36" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 07, 06), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.37" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 08, 08), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.38" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 09, 09), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.39" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 10, 02), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.40" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 11, 08), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.41" });
            mockItems.Add(new UpdateHistoryItem { DateUpdated = new DateTime(2016, 12, 02), IsAdvDrvRestoreUpdate = true, Title = "Intel Chipset Device Software", Type = "Driver", Version = "10.1.1.42" });
            // This is the constructor's last step, and the local list is not used after it, so
            // HistoryDetail is the only route by which the 49 entries reach the rest of the view
            // model.
            HistoryDetail = mockItems;
        }
    }
}
