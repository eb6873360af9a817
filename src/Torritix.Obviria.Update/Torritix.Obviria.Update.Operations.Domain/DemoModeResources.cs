using System;
using System.Collections.Generic;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// This class stores information about the proprietary 
    /// files required for Demo Mode and how they are verified & used.
    /// </summary>
    public static class DemoModeResources
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DemoModeResources));
        private const string DemoModeFolder = "DemoMode";
        private const string DemoModeFileExtension = "CAB";

        private const string BiosAndDriverDupDemoFile = "DemoDupv2.exe";
        private const string DupDemoFile = "DemoDupv3.exe";
        private const string CAB_EXTENSION = ".cab";
        private const string DUP_EXTENSION = ".exe";

        private static Dictionary<string, string> FileHashes
        {
            get
            {
                // A new dictionary is built on each access; the values are upper-case hex SHA-256
                // digests keyed by extracted file name.
                return new Dictionary<string, string>
                {
                    // These represent the requisite hash of the extracted proprietary file
                    {BiosAndDriverDupDemoFile, "C1FA27800F21450CC7F27FFFBF741E03564EBD97CC009D1892CF1382103F003B"},
                    {DupDemoFile, "334A13D842561124FF903261E7933689B6F30B1AD4A4A6A7948C76C656BEB5E7"}
                };
            }
        }

        private static string ExtractLocation
        {
            get
            {
                // Extraction, verification and the returned DUP path all use this folder, so they
                // must stay in step.
                return Path.Combine(FilePathUtility.TempPath, DemoModeFolder);
            }
        }

        /// <summary>
        /// Extracts the configured Demo Mode CAB file, checks that the
        /// proprietary files are present, then returns the local location
        /// of the demo DUP file.
        /// </summary>
        /// <param name="dupCategory">The Category of the DUP that Demo Mode uses</param>
        /// <returns>The path to the demo DUP that must be used</returns>
        public static string GetDemoDupResource(Category dupCategory)
        {
            Logger.Debug("Demo Mode: Checking registry for Demo DUP resources.");
            ConfigValue<string> demoResourceLocationConfig = ServiceCfg.DemoModeResourceLocation;

            if (!IsValidDemoCabLocation(demoResourceLocationConfig))
            {
                Logger.Debug("Demo Mode: Did not get a valid demo DUP resource location: "
                    + string.Format("{0}", demoResourceLocationConfig));

                // An empty string, never null, is returned whenever Demo Mode resources cannot be
                // used.
                return string.Empty;
            }

            // Extraction runs only after the location is checked, and the files are verified
            // afterwards because the returned path is built, not read from the CAB.
            RemoteFile.ExtractAllFilesFromCab(demoResourceLocationConfig, ExtractLocation, null, null);

            if (!VerifyDemoFiles())
            {
                Logger.Error("Demo Mode: Unable to find proprietary demo mode files at:"
                    + ExtractLocation + ".");

                return string.Empty;
            }

            string fileVersion = GetDemoDupFile(dupCategory);
            Logger.Debug("Demo Mode: File Version: " + fileVersion);

            return fileVersion;
        }

        /// <summary>
        /// Takes the known hash of the demo file and compares it with
        /// the hash of the DUP file.
        /// </summary>
        /// <param name="demoDupFilePath">Path to the demo dup</param>
        /// <param name="updateDupFile">Path to the dup itself</param>
        /// <returns>True if the hash is valid, False otherwise</returns>
        public static bool IsValidDemoDup(string demoDupFilePath, string updateDupFile)
        {
            Logger.Debug("Demo Mode: Validating hash.");

            // A null path or one ending in a directory separator yields no file name, and the
            // check fails instead of throwing.
            string fileName = Path.GetFileName(demoDupFilePath) ?? string.Empty;

            if (fileName == string.Empty)
            {
                Logger.Error("Demo Mode: Cannot get demo filename from path.");
                return false;
            }

            // Get the hash
            if (!FileHashes.ContainsKey(fileName))
            {
                Logger.Error("Demo Mode: " + "Unable to find the hash for demo file: " + fileName);
                return false;
            }

            // This is the expected SHA-256 from the table, matched against the contents of
            // updateDupFile, not demoDupFilePath; the demo path only picks the table entry.
            string actualHash = FileHashes[fileName];
            Logger.Debug("Demo Mode: Checking against hash: " + actualHash);

            return VerificationProvider.VerifyHash(updateDupFile, actualHash, HashType.Sha256);
        }

        private static bool IsValidDemoCabLocation(string demoResourceLocation)
        {
            Logger.Debug("Demo Mode: Validating resource location: " + demoResourceLocation + ".");
            if (string.IsNullOrWhiteSpace(demoResourceLocation))
            {
                Logger.Error("Demo Mode: Demo Resource Location cannot be blank.");
                return false;
            }

            string demoResourceFile = Path.GetFileName(demoResourceLocation);
            string demoResourceLocationDir = Path.GetDirectoryName(demoResourceLocation);

            if (!System.IO.File.Exists(demoResourceLocation))
            {
                Logger.Error("Demo Mode: File: " + demoResourceFile + " does not exist in directory: "
                    + demoResourceLocationDir);
                return false;
            }

            // Validate file extension
            if (Path.GetExtension(demoResourceLocation).Replace(".", string.Empty)
                .Equals(DemoModeFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            Logger.Error("Demo Mode: File: " + demoResourceFile + " must be a CAB file.");
            return false;
        }

        /// <summary>
        /// Gets the location of the extracted demo DUP file for the update category.
        /// </summary>
        /// <param name="dupCategory">The category of the demo-ed DUP</param>
        /// <returns>Demo DUP file location appropriate for the update category</returns>
        private static string GetDemoDupFile(Category dupCategory)
        {
            // Bios and Firmware use the v2 demo file; every other category, including any added
            // later, falls through to the v3 file.
            string demoDupFileName = (dupCategory == Category.Bios || dupCategory == Category.Firmware)
                ? BiosAndDriverDupDemoFile : DupDemoFile;

            return Path.Combine(ExtractLocation, demoDupFileName);
        }

        private static bool VerifyDemoFiles()
        {
            // Every key in FileHashes must exist after extraction, whatever the category, so a CAB
            // missing either demo DUP fails here on the first absent file.
            foreach (string file in FileHashes.Keys)
            {
                string demoFile = Path.Combine(ExtractLocation, file);
                if (!System.IO.File.Exists(demoFile))
                {
                    Logger.Error("Demo Mode: Could not find required proprietary file: " + demoFile + ".");
                    return false;
                }
            }

            return true;
        }
    }
}
