using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torritix.GUI.Core.ModelId
{
    /// <summary>Splits the SMBIOS product name (e.g. "Latitude 7420") into the model name and the model id.</summary>
    public static class ModelIdExtraction
    {
        // The model id is the last word of the product name holding a digit (e.g. 7420, 5550, XPS13-9300).
        private static readonly Regex _ModelId = new Regex(@"\s(?<id>\S*\d\S*)\s*$", RegexOptions.Compiled);

        /// <summary>The model id of the product name, or an empty string when it has none.</summary>
        public static string GetModelId(string productName)
        {
            if (string.IsNullOrWhiteSpace(productName))
            {
                return string.Empty;
            }
            Match match = _ModelId.Match(productName.Trim());
            return match.Success ? match.Groups["id"].Value : string.Empty;
        }

        /// <summary>The product name without its model id.</summary>
        public static string GetModelName(string productName)
        {
            if (string.IsNullOrWhiteSpace(productName))
            {
                return string.Empty;
            }
            Match match = _ModelId.Match(productName.Trim());
            return match.Success ? productName.Trim().Substring(0, match.Index).Trim() : productName.Trim();
        }
    }
}
