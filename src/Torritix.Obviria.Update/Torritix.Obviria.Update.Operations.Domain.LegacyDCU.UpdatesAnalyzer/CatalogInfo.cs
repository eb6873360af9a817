/*
 * Wraps one downloaded catalog: the constructor stores its source path, local path and parsed
 * manifest and hashes the local file, while the static LoadCatalogFile turns catalog XML into a
 * manifest chosen by catalog type. Instance queries read the stored manifest: GetComponents skips
 * entries whose manifest path contains "..", and GetComponentByIdentifier searches both top-level
 * and prerequisite components.
 */
using Torritix.Obviria.Update.XmlModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using _ClientCatalogType = Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ClientCatalogType;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    public class CatalogInfo
    {
        internal CatalogInfo()
        {
        }

        internal CatalogInfo(string sourceCatalogPath, string localCatalogPath, DupCatalogManifest manifest)
        {
            this.SourceCatalogPath = sourceCatalogPath;
            this.LocalCatalogPath = localCatalogPath;
            this.Manifest = manifest;

            // The local file must exist and be readable; File.OpenRead throws otherwise and the
            // object is never constructed.
            using (var inputStream = File.OpenRead(localCatalogPath))
            {
                using (var sha512Hash = SHA256.Create())
                {
                    // Stores the 32-byte SHA-256 digest of the whole local file.
                    this.CatalogFileHash = sha512Hash.ComputeHash(inputStream);
                }
            }
        }

        public DupCatalogManifest Manifest { get; private set; }
        public string SourceCatalogPath { get; private set; }
        public string LocalCatalogPath { get; private set; }
        public byte[] CatalogFileHash { get; private set; }

        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(CatalogInfo));

        /// <summary>
        /// Pdk and CustomPdk read catalogPath, while Isv reads isvCatalogPath and ignores
        /// catalogPath; any other type reads no file. A manifest with no software components is
        /// discarded, so the caller gets an empty DupCatalogManifest instead of null, while parse
        /// or I/O exceptions are logged and rethrown.
        /// </summary>
        public static DupCatalogManifest LoadCatalogFile(string catalogPath, string isvCatalogPath, _ClientCatalogType catalogType)
        {
            DupCatalogManifest output = null;

            try
            {
                DupCatalogManifest dupCatalogManifest = null;
                bool isValidSCinPDKCatalog = false;

                if (catalogType == _ClientCatalogType.Pdk || catalogType == _ClientCatalogType.CustomPdk)
                {
                    dupCatalogManifest = XmlSerialized.LoadFromFile<DupCatalogManifest>(catalogPath);
                    dupCatalogManifest.FilePath = catalogPath;
                    // A missing list makes Count null, and null > 0 is false, so it counts the
                    // same as an empty list.
                    isValidSCinPDKCatalog = dupCatalogManifest.SoftwareComponents?.Count > 0;
                    if (!isValidSCinPDKCatalog)
                    {
                        _Logger.Debug("Software components not found in client catalog");
                    }
                }

                DupCatalogManifest isvCatalogManifest = null;
                bool isValidSCinIsvCatalog = false;
                if (catalogType == _ClientCatalogType.Isv)
                {
                    isvCatalogManifest = XmlSerialized.LoadFromFile<DupCatalogManifest>(isvCatalogPath);
                    isValidSCinIsvCatalog = isvCatalogManifest != null ? isvCatalogManifest.SoftwareComponents?.Count > 0 : false;

                    if (!isValidSCinIsvCatalog)
                    {
                        _Logger.Debug("Software components not found in ISV catalog");
                    }
                }

                switch (catalogType)
                {
                    case _ClientCatalogType.Pdk:
                        if (isValidSCinPDKCatalog)
                        {
                            output = dupCatalogManifest;
                        }
                        break;
                    case _ClientCatalogType.CustomPdk:
                        if (isValidSCinPDKCatalog)
                        {
                            output = dupCatalogManifest;
                        }
                        break;
                    case _ClientCatalogType.Isv:
                        if (isValidSCinIsvCatalog)
                        {
                            // Every component of an accepted ISV catalog gets IsvUpdate set before
                            // the manifest is returned.
                            isvCatalogManifest.SoftwareComponents.ForEach(component =>
                            {
                                component.IsvUpdate = true;
                            });
                            output = isvCatalogManifest;
                        }
                        break;
                    default:
                        break;
                }
                if (output is null)
                {
                    _Logger.Debug("No valid data found. Returning an empty manifest.");
                    output = new DupCatalogManifest();
                }
               
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
            return output;
        }

        public List<SoftwareComponent> GetComponents()
        {
            List<SoftwareComponent> output = new List<SoftwareComponent>();

            // An instance without a manifest, such as one from the parameterless constructor,
            // yields an empty list.
            if (this.Manifest == null)
                return output;

            this.Manifest.SoftwareComponents.ForEach(component =>
            {
                // This is a plain substring test, so "drivers/../x.exe" is dropped, and so is a
                // name like "a..b".
                if (!component.ManifestPath.Contains(".."))
                    output.Add(component);
            });

            return output;
        }

        public SoftwareComponent GetComponentByIdentifier(string id)
        {
            // Top-level components come before prerequisites, so when an identifier appears in
            // both, the top-level entry wins. The == comparison is case-sensitive and ordinal, the
            // result is null when nothing matches, and this search does not apply the ".." filter
            // of GetComponents.
            List<SoftwareComponent> softwareComponents = new List<SoftwareComponent>();
            softwareComponents.AddRange(Manifest.SoftwareComponents);
            softwareComponents.AddRange(Manifest.Prerequisites.SoftwareComponents);
            return softwareComponents.FirstOrDefault(component => component.Identifier == id);

        }
    }
}
