using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// The hashes registered for the custom catalogs (path → SHA-256 hex), kept as JSON in ServiceCfg.CatalogHashValues.
    /// </summary>
    public class CatalogHashData
    {
        public Dictionary<string, string> CatalogHashValues { get; set; } = new Dictionary<string, string>();
    }

    internal static class CatalogHashDataOperations
    {
        /// <summary>True when no catalog hash is registered.</summary>
        public static bool IsEmpty
        {
            get { return string.IsNullOrWhiteSpace((string)ServiceCfg.CatalogHashValues); }
        }

        /// <summary>The registered catalog hashes; null when none.</summary>
        public static CatalogHashData Get()
        {
            string json = ServiceCfg.CatalogHashValues;
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return new CatalogHashData
            {
                CatalogHashValues = new Dictionary<string, string>(
                    JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>(),
                    StringComparer.OrdinalIgnoreCase)
            };
        }
    }
}
