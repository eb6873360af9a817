using System;
using System.Collections.Generic;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    /// <summary>
    ///     Represents Pdk or Catalog
    /// </summary>
    public class PdkCatalog
    {
        public static string CatalogFolderUrl => RemoteFile.BaseLocationUrl(RemoteFile.baseDownloadLocation) + "/catalog/";
        public static string CpgAkamaiFolderUrl => RemoteFile.OnlineUrl(RemoteFile.GetDefaultProtocol() + "://updater.vendor.example/non_du/ClientService/Catalog/");
        public const string CatalogIndexPcCabFile = "CatalogIndexPC.cab";
        public const string CatalogIndexPcXmlFile = "CatalogIndexPC.xml";
        public const string CatalogIndexNMinusOnePcCabFile = "DTUECatalogIndexPC.cab";
        public const string CatalogIndexNMinusOnePcXmlFile = "DTUECatalogIndexPC.xml";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(PdkCatalog));

        public PdkCatalog()
        {
            Path = string.Empty;
            Version = new Version("0.0.0.0");
            Size = 0;
            BaseLocation = string.Empty;
            BaseLocationProtocols = string.Empty;
            InventoryAppPath = string.Empty;
            HashDictionary = new Dictionary<HashType, string>();
            HashDictionaryManifest = new Dictionary<HashType, string>();
            ICManifestSourceURL = string.Empty;
            CatalogIndexHashValue = string.Empty;
            IndexCatalogHashDictionary = new Dictionary<HashType, string>();  
        }

        public string Path { get; set; }
        public Version Version { get; set; }
        public string BaseLocation { get; set; }
        public string BaseLocationProtocols { get; set; }

        public static string CabFile { get; set; }
        public static string XmlFile { get; set; }

        /// <summary>
        ///     Gets or sets the inventory tool install path.
        /// </summary>
        public string InventoryAppPath { get; set; }

        /// <summary>
        ///     Gets or sets the hash of the zip file 
        /// </summary>
        public Dictionary<HashType, string> HashDictionary { get; set; }

        /// <summary>
        ///     Gets or sets the hash of InvCol.manifest file in the zip file
        /// </summary>
        public Dictionary<HashType, string> HashDictionaryManifest { get; set; }

        /// <summary>
        ///     Size of the catalog file
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        ///     Source  url of ICManifest file
        /// </summary>
        public string ICManifestSourceURL { get; set; }

        /// <summary>
        /// Hash of CatalogIndex xml file
        /// </summary>

        public string CatalogIndexHashValue { get; set; }

        /// <summary>
        /// Supported System Ids.
        /// </summary>
        public List<string> SystemIds { get; set; }

        public Uri BaseLocationUri => CatalogDomain.MakeBaseLocationUri(BaseLocation, BaseLocationProtocols);

        public bool BkcCompliance { get; set; }

        /// <summary>
        ///     For IndeX Catalog file
        /// </summary>
        public Dictionary<HashType, string> IndexCatalogHashDictionary { get; set; }
    }
}
