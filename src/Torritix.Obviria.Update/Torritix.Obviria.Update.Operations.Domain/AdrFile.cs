using Torritix.Obviria.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Contains methods wrapping the adr installer file.
    /// </summary>
    public static class AdrFile
    {
        /// <summary>
        /// Local Logger
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AdrFile));

        /// <summary>
        /// Expected values for the installer's version resource. The product name only has to
        /// contain its value, while the original file name must match it exactly, ignoring case.
        /// </summary>
        private static readonly Dictionary<string, string> AdrDupPropertyCheckItems =
            new Dictionary<string, string>
        {
            {"Product Name", "Command Deploy Driver Pack"},
            {"Original FileName", "DUPFramework.exe"}
        };

        /// <summary>
        /// Parses the extended file property value for command deploy from 
        /// the file path provided.
        /// </summary>
        /// <param name="filePath">File path to file we use to verify the
        /// extended file properties for. </param>
        public static bool ValidateAdrDupExtendedFileProperties(string filePath)
        {
            // Any failure to read the file, including a missing path, returns false rather than
            // throwing to the caller.
            try
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);
                // A null OriginalFilename or ProductName throws on Trim, so it ends in the catch
                // below and yields false without reaching the blank check.
                string originalFileName = fileVersionInfo.OriginalFilename.Trim();
                string productName = fileVersionInfo.ProductName.Trim();

                if (String.IsNullOrWhiteSpace(originalFileName) ||
                    String.IsNullOrWhiteSpace(productName))
                {
                    _Logger.Error("Required extended properties does not exist for the file.");
                    return false;
                }

                //Verify the extended properties and property values are correct.
                if (productName.Contains(AdrDupPropertyCheckItems["Product Name"]) &&
                    originalFileName.Equals(AdrDupPropertyCheckItems["Original FileName"], StringComparison.OrdinalIgnoreCase))
                {
                    _Logger.Info("Extended file properties check completed successfully.");
                    return true;
                }

                _Logger.Error("Extended file property values are incorrect.");
                return false;
            }
            catch (Exception ex)
            {
                _Logger.Error("Unable to read extended file property values.", ex);
                return false;
            }
        }
    }
}
