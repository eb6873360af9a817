using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Gives the file transfer manager of an application (one per application ID).
    /// </summary>
    public static class FileTransferManagerFactory
    {
        private static readonly Dictionary<string, IFileTransferManager> _Managers = new Dictionary<string, IFileTransferManager>(StringComparer.OrdinalIgnoreCase);

        public static IFileTransferManager GetTransferManager(string appID)
        {
            lock (_Managers)
            {
                if (!_Managers.TryGetValue(appID ?? string.Empty, out var manager))
                {
                    manager = new WebRequestFileTransferManager(appID ?? string.Empty);
                    _Managers[appID ?? string.Empty] = manager;
                }
                return manager;
            }
        }
    }

    /// <summary>
    /// Background-style transfer manager: operations run on their own task and are polled for their status
    /// (http, https, ftp through WebRequest; file and UNC paths by copy).
    /// </summary>
    public class WebRequestFileTransferManager : IFileTransferManager
    {
        private readonly string _AppID;
        private readonly List<ITransferOperation> _Operations = new List<ITransferOperation>();

        public WebRequestFileTransferManager(string appID)
        {
            _AppID = appID;
        }

        public Task<IFileTransferOperation> CreateOperationAsync(Uri remoteUri, string localPathName, IProgress<IFileTransferOperation> progress = null)
        {
            if (remoteUri == null)
            {
                throw new ArgumentNullException(nameof(remoteUri));
            }
            // the destination folder (e.g. a package's folder under the download path) is made as the transfer is queued
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPathName)));
            WebRequestFileTransferOperation operation;
            switch (ProtocolMapper.GetProtocolType(remoteUri))
            {
                case ProtocolMapper.ProtocolType.HTTP:
                case ProtocolMapper.ProtocolType.HTTPS:
                case ProtocolMapper.ProtocolType.FTP:
                    operation = new HttpFileTransferOperation(remoteUri, localPathName, _AppID);
                    break;
                case ProtocolMapper.ProtocolType.FILE:
                    operation = new SMBFileTransferOperation(remoteUri, localPathName, _AppID);
                    break;
                default:
                    throw new NotSupportedException("Unsupported transfer protocol: " + remoteUri.Scheme);
            }
            if (progress != null)
            {
                operation.ProgressChanged += (sender, status) => progress.Report(operation);
            }
            lock (_Operations)
            {
                _Operations.Add(operation);
            }
            return Task.FromResult<IFileTransferOperation>(operation);
        }

        public Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync()
        {
            lock (_Operations)
            {
                _Operations.RemoveAll(op => op.TransferStatus == TransferOperationStatus.Completed
                    || op.TransferStatus == TransferOperationStatus.Failed || op.TransferStatus == TransferOperationStatus.Canceled);
                return Task.FromResult<IReadOnlyList<ITransferOperation>>(_Operations.ToArray());
            }
        }

        public void Dispose()
        {
            lock (_Operations)
            {
                foreach (var operation in _Operations)
                {
                    if (operation.TransferStatus == TransferOperationStatus.Waiting || operation.TransferStatus == TransferOperationStatus.Transferring)
                    {
                        operation.Cancel();
                    }
                }
                _Operations.Clear();
            }
        }
    }

    /// <summary>
    /// Foreground download: runs a transfer operation to its end, calling the interrupt function each second.
    /// Returns WebExceptionStatus.Success when the file was written.
    /// </summary>
    public class HttpWebRequestFileTransferManager : IHttpWebRequestFileTransferManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(HttpWebRequestFileTransferManager));
        private const uint SHORT_TIMEOUT = 30;
        private const uint LONG_TIMEOUT = 3600;

        public WebExceptionStatus DownLoad(string appName, Uri remote, string local, ProxyInfo proxyInfo = null, CancellationToken? cancellationToken = default(CancellationToken?),
            bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null, ILog customLogger = null)
        {
            var operation = new WebRequestFileTransferManager(appName).CreateOperationAsync(remote, local).Result;
            if (proxyInfo?.Address != null && !proxyInfo.ProxyFallbackToDirectConnection)
            {
                operation.Proxy = new WebProxy(proxyInfo.Address);
                if (proxyInfo.Credential != null)
                {
                    operation.Proxy.Credentials = new NetworkCredential(proxyInfo.Credential.UserName, proxyInfo.Credential.EncryptedCredential, proxyInfo.Credential.Domain);
                }
            }
            operation.MinimumRetryDelay = 1;
            operation.NoProgressTimeout = useLongTimeOut ? LONG_TIMEOUT : SHORT_TIMEOUT;
            operation.Start();

            while (operation.TransferStatus == TransferOperationStatus.Waiting || operation.TransferStatus == TransferOperationStatus.Transferring)
            {
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    operation.Cancel();
                    break;
                }
                interruptFunction?.Invoke(operation);
                Thread.Sleep(100);
            }
            interruptFunction?.Invoke(operation);

            switch (operation.TransferStatus)
            {
                case TransferOperationStatus.Completed:
                    return WebExceptionStatus.Success;
                case TransferOperationStatus.Canceled:
                    return WebExceptionStatus.RequestCanceled;
                default:
                    LogManager.CustomLog(customLogger, _Logger, logger => logger.Info("Download of " + remote + " failed: " + operation.Exception?.Message));
                    return (operation.Exception as WebException)?.Status ?? WebExceptionStatus.UnknownError;
            }
        }
    }
}
