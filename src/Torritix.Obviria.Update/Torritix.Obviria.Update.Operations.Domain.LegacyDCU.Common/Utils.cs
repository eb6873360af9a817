/*
 * Reads the inventory collector file into a ScanInventory, and logs an info line when an older
 * entry is removed because a newer one is already present. Both are static helpers that share one
 * logger.
 */
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using System;
using System.IO;
using Torritix.Obviria.Logger;
using System.Management;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public class Utils
    {
        #region Fields
        public static readonly string LEGACY = "legacy";
        public static readonly string DCH = "dch";
        #endregion
        #region Properties
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Utils));
        #endregion

        /// <summary>
        /// Never returns null: a missing file throws FileNotFoundException and an empty file throws
        /// InvalidDataException, so callers get either a ScanInventory or an exception.
        /// </summary>
        public static ScanInventory GetInventoryData(string icPath)
        {
            string inventoryData = null;
            ScanInventory scanInventory = null;
            if (File.Exists(icPath))
            {
                inventoryData = File.ReadAllText(icPath);
            }
            else
                throw new FileNotFoundException("Inventory file not found", icPath);

            if (!string.IsNullOrEmpty(inventoryData))
            {
                scanInventory = new ScanInventory(inventoryData);
            }
            else
                throw new InvalidDataException();

            return scanInventory;
        }

        public static void Log4RemoveSWBComponents(Tuple<string, string, string> olderswb, Tuple<string, string, string> latestswb)
        {
            // Example: older (A, B, 1.0) and latest (A, B, 2.0) log "Remove A B (version 1.0)
            // already have A B (version 2.0)".
            string logMsg1 = "Remove " + olderswb.Item1 + " " + olderswb.Item2 + " (version " + olderswb.Item3 + ")" +
            " already have " + latestswb.Item1 + " " + latestswb.Item2 + " (version " + latestswb.Item3 + ")";

            _Logger.Info(logMsg1);
        }
    }
}
