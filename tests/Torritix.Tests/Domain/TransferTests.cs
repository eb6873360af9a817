using System;
using System.IO;
using System.Net;
using System.Threading;
using Torritix.Obviria.Transfer;
using Xunit;

namespace Torritix.Tests.Domain
{
    /// <summary>
    /// The transfer managers the module downloads catalogs and packages with (http on this machine, file paths).
    /// </summary>
    [Collection("Domain")]
    public class TransferTests
    {
        private static TransferOperationStatus RunToEnd(IFileTransferOperation operation)
        {
            operation.Start();
            var deadline = DateTime.Now.AddSeconds(30);
            while ((operation.TransferStatus == TransferOperationStatus.Waiting || operation.TransferStatus == TransferOperationStatus.Transferring)
                   && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }
            return operation.TransferStatus;
        }

        [Fact]
        public void HttpAndFileDownloadsWriteTheFileAndAMissingFileFails()
        {
            var served = DomainTestFiles.NewFolder();
            var target = DomainTestFiles.NewFolder();
            File.Copy(DomainTestFiles.CatalogPath, Path.Combine(served, "Catalog.xml"));
            var manager = FileTransferManagerFactory.GetTransferManager("DomainTests");

            using (var server = new LocalHttpServer(served))
            {
                var http = manager.CreateOperationAsync(new Uri(server.BaseUri, "Catalog.xml"), Path.Combine(target, "http.xml")).Result;
                Assert.Equal(TransferOperationStatus.Completed, RunToEnd(http));
                Assert.Equal(File.ReadAllBytes(DomainTestFiles.CatalogPath), File.ReadAllBytes(Path.Combine(target, "http.xml")));

                var missing = manager.CreateOperationAsync(new Uri(server.BaseUri, "Missing.xml"), Path.Combine(target, "missing.xml")).Result;
                Assert.Equal(TransferOperationStatus.Failed, RunToEnd(missing));
                Assert.False(File.Exists(Path.Combine(target, "missing.xml")));

                var status = new HttpWebRequestFileTransferManager().DownLoad("DomainTests", new Uri(server.BaseUri, "Catalog.xml"), Path.Combine(target, "direct.xml"));
                Assert.Equal(WebExceptionStatus.Success, status);
            }

            var file = manager.CreateOperationAsync(new Uri(Path.Combine(served, "Catalog.xml")), Path.Combine(target, "file.xml")).Result;
            Assert.Equal(TransferOperationStatus.Completed, RunToEnd(file));
            Assert.True(File.Exists(Path.Combine(target, "file.xml")));
        }
    }
}
