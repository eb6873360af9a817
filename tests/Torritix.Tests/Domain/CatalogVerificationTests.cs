using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using Xunit;

namespace Torritix.Tests.Domain
{
    /// <summary>
    /// What keeps a scan from trusting a file: hash verification of downloads, the signature check of a catalog CAB,
    /// the XML catalog switch and the registered hash of a custom catalog.
    /// </summary>
    [Collection("Domain")]
    public class CatalogVerificationTests : IDisposable
    {
        // A client of ours (no default-catalog download when the source location is not the default one).
        private const string APP = "DPO";

        public CatalogVerificationTests()
        {
            ServiceCfg.IsXMLEnabled = false;
            InventoryDomainDefaultSourceFromApi(false);
        }

        public void Dispose()
        {
            InventoryDomainDefaultSourceFromApi(null);
        }

        private static void InventoryDomainDefaultSourceFromApi(bool? value)
        {
            // InventoryDomain is internal to the update module; its API flag is a public static field.
            typeof(CatalogDomain).Assembly.GetType("Torritix.Obviria.Update.Operations.Domain.InventoryDomain", true)
                .GetField("IsDefaultSourceLocationFromApi").SetValue(null, value);
        }

        private static string Sha256(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        [Fact]
        public void HashOfAGoodFileVerifiesAndACorruptedFileFails()
        {
            var folder = DomainTestFiles.NewFolder();
            var file = Path.Combine(folder, "package.exe");
            File.Copy(DomainTestFiles.CatalogPath, file);
            var sha256 = Sha256(file);
            string md5;
            using (var algorithm = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                md5 = BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }

            Assert.True(VerificationProvider.VerifyHash(file, sha256, HashType.SHA256));
            Assert.True(VerificationProvider.VerifyHash(file, md5, Torritix.Obviria.Update.HashAlgorithm.MD5));
            Assert.False(VerificationProvider.VerifyHash(file, sha256, HashType.SHA512));

            var bytes = File.ReadAllBytes(file);
            bytes[bytes.Length / 2] ^= 0x20;
            File.WriteAllBytes(file, bytes);

            Assert.False(VerificationProvider.VerifyHash(file, sha256, HashType.SHA256));
            Assert.False(VerificationProvider.VerifyHash(Path.Combine(folder, "missing.exe"), sha256, HashType.SHA256));
        }

        [Fact]
        public void UnsignedCatalogCabIsRefused()
        {
            var cab = DomainTestFiles.DataPath("UnsignedCatalog.cab");
            var results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();

            var catalog = CatalogDomain.GetSystemCatalogInfo(results, APP, null, CancellationToken.None, cab, false, "0A1B", out _);

            Assert.Null(catalog);
            Assert.True(results.TestAnyAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogNotSecure));
            Assert.Contains(cab, results.GetFailedCatalogList());
        }

        [Fact]
        public void RemoteCatalogCabIsDownloadedThenRefusedWhenUnsigned()
        {
            var served = DomainTestFiles.NewFolder();
            File.Copy(DomainTestFiles.DataPath("UnsignedCatalog.cab"), Path.Combine(served, "UnsignedCatalog.cab"));
            using (var server = new LocalHttpServer(served))
            {
                var url = new Uri(server.BaseUri, "UnsignedCatalog.cab").ToString();
                var results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();

                var catalog = CatalogDomain.GetSystemCatalogInfo(results, APP, null, CancellationToken.None, url, false, "0A1B", out _);

                Assert.Null(catalog);
                Assert.False(results.TestAnyAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CustomCatalogDownload));
                Assert.True(results.TestAnyAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogNotSecure));
            }
        }

        [Fact]
        public void XmlCatalogIsRefusedUnlessXmlCatalogsAreEnabled()
        {
            var results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();

            var catalog = CatalogDomain.GetSystemCatalogInfo(results, APP, null, CancellationToken.None, DomainTestFiles.CatalogPath, false, "0A1B", out _);

            Assert.Null(catalog);
            Assert.True(results.TestAnyAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogForSystemInvalid));
        }

        [Fact]
        public void CustomCatalogIsUsedWithItsRegisteredHashAndRefusedOnceAltered()
        {
            var folder = DomainTestFiles.NewFolder();
            var catalogPath = Path.Combine(folder, "Custom.xml");
            // A catalog naming its packages' hashes (here an MD5) and no base location (the catalog's folder).
            File.WriteAllText(catalogPath, File.ReadAllText(DomainTestFiles.CatalogPath)
                .Replace("releaseID=\"BIOS13\"", "releaseID=\"BIOS13\" hashMD5=\"00112233445566778899aabbccddeeff\"")
                .Replace("baseLocation=\"downloads.example\"", "baseLocation=\"\""));

            Settings.General.CustomCatalogPaths = new[] { catalogPath };
            ServiceCfg.CatalogHashValues = JsonConvert.SerializeObject(new Dictionary<string, string> { { catalogPath, Sha256(catalogPath) } });
            ServiceCfg.IsXMLEnabled = true;
            try
            {
                var results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();
                var catalog = CatalogDomain.GetSystemCatalogInfo(results, APP, null, CancellationToken.None, string.Empty, false, "0A1B", out _);
                Assert.NotNull(catalog);
                Assert.Equal(catalogPath, catalog.SourceCatalogPath);

                File.AppendAllText(catalogPath, "<!-- altered -->");
                results = ExtendedApplicableUpdatesData.CreateEmptyExtendedApplicableUpdatesData();
                catalog = CatalogDomain.GetSystemCatalogInfo(results, APP, null, CancellationToken.None, string.Empty, false, "0A1B", out _);

                Assert.Null(catalog);
                Assert.True(results.TestAnyAuxiliaryFlags(ExtendedApplicableUpdatesData.AuxiliaryScanCodes.CatalogHashValueInvalid));
                Assert.Contains(catalogPath, results.GetFailedCatalogList());
            }
            finally
            {
                Settings.General.CustomCatalogPaths = new string[0];
                ServiceCfg.CatalogHashValues = string.Empty;
                ServiceCfg.IsXMLEnabled = false;
            }
        }
    }
}
