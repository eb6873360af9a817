/*
 * Plain data record for one update history entry, including its IsAdvDrvRestoreUpdate flag.
 */
using System;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class UpdateHistoryItem
    {
        public string Title { get; set; }

        public string Type { get; set; }

        public DateTime DateUpdated { get; set; }
        public string Version { get; set; }
        public bool IsAdvDrvRestoreUpdate { get; set; }
    }
}
