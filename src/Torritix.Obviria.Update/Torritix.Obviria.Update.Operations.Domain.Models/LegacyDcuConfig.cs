/*
 * Two data holders for configuring the legacy update analysis: LegacyDcuConfig has a public setter
 * on every property and performs no checks, while LegacyDcuConfigParameters exposes read-only
 * properties that its constructor fixes once.
 */
using System;
using System.Collections.Generic;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    public class LegacyDcuConfig
    {
        public string InventoryFilePath { get; set; }
        public string PdkCatalogFilePath { get; set; }
        public string IsvCatalogFilePath { get; set; }
        public Uri BaseLocationUri { get; set; }
        public ClientCatalogType CatalogType { get; set; }
        public PrecedenceFlags PrecedenceFlags { get; set; }
        public string PrecedenceCatalogFilePath { get; set; }
        /// <summary>
        /// Settable like the rest; the class creates no list, so this stays null until a caller
        /// assigns one.
        /// </summary>
        public List<string> IgnoredComponentIds { get; set; }
        public string SingleUpdateId { get; set; }
        public int InstallDelayInDays { get; set; }
        public bool IsCustomListsIgnored { get; set; }
        public CatalogInfo SelectedCatalog { get; set; }
        public ExtendedApplicableUpdatesData Results { get; set; }
    }

    public class LegacyDcuConfigParameters
    {
        public ExtendedApplicableUpdatesData Results { get; }
        public string InventoryFilePath { get; }
        public Uri ClientCatalogUri { get; }
        public string ForceUpdateReleaseId { get; }
        public bool IsCustomListsIgnored { get; }
        public CatalogInfo SelectedCatalog { get; }
        public Uri BaseLocationUri { get; }

        /// <summary>
        /// Only results, inventoryFilePath and baseLocationUri are required; omitted arguments
        /// leave ClientCatalogUri and SelectedCatalog null, IsCustomListsIgnored false and
        /// ForceUpdateReleaseId empty. No argument is validated, so a null results or
        /// inventoryFilePath is stored as given.
        /// </summary>
        public LegacyDcuConfigParameters(ExtendedApplicableUpdatesData results, string inventoryFilePath, Uri baseLocationUri, Uri clientCatalogUri = null, string forceUpdateReleaseId = "", bool isCustomListsIgnored = false, CatalogInfo selectedCatalog = null)
        {
            Results = results;
            InventoryFilePath = inventoryFilePath;
            BaseLocationUri = baseLocationUri;
            SelectedCatalog = selectedCatalog;
            ClientCatalogUri = clientCatalogUri;
            ForceUpdateReleaseId = forceUpdateReleaseId;
            IsCustomListsIgnored = isCustomListsIgnored;
        }
    }
}
