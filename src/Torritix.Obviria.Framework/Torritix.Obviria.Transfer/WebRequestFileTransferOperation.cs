/*
 * Downloads a remote file through a WebRequest into a temporary file next to the destination, then
 * moves it into place once the byte count matches the expected total. Start creates the request
 * and launches DownloadAsync on the thread pool, and subclasses supply the response stream through
 * OpenResponseStreamAsync. Transient network errors are retried for up to six attempts with a wait
 * between them, and a retry can resume by appending to the partial file. Cancel aborts the current
 * request and wakes any retry wait, and status changes are pushed to ProgressChanged listeners
 * asynchronously.
 */
namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Subclasses must open the response stream and may override CreateRequest, Start and Cancel,
    /// while this class keeps the retry, temp-file and status handling.
    /// </summary>
    internal abstract class WebRequestFileTransferOperation : IFileTransferOperation
    {
        private const string LOG_MESSAGE_FORMAT = "{0} {1}";

        /// <summary>
        /// Each read copies at most 131072 bytes from the response into the temp file per loop
        /// pass.
        /// </summary>
        private const int STREAM_READ_BUFFER_SIZE = 128 * 1024;
        /// <summary>
        /// Seconds to wait between attempts; six attempts allow at most five waits, so up to 900
        /// seconds of waiting by default.
        /// </summary>
        private const uint DEFAULT_MIN_RETRY_DELAY = 180;
        /// <summary>
        /// Total attempts including the first one, not extra retries.
        /// </summary>
        private const int DEFAULT_RETRY_COUNTS = 6;

        private uint _minimumRetryDelay = DEFAULT_MIN_RETRY_DELAY;

        private NetworkCredential _serverCredential;
        private WebProxy _proxy;

        /// <summary>
        /// Serializes status changes so each assignment and its notification happen together;
        /// _opLock separately guards Start.
        /// </summary>
        private object _statusLock = new object();
        private object _opLock = new object();
        private Exception _exception;
        /// <summary>
        /// Signaled only by Cancel; DownloadAsync waits on its handle between attempts, so
        /// cancellation ends a retry wait early.
        /// </summary>
        private CancellationTokenSource _retryCancelToken = new CancellationTokenSource();

        /// <summary>
        /// WebException statuses treated as transient by IsRetry; any other status fails the
        /// download at once.
        /// </summary>
        private List<WebExceptionStatus> _webExceptionRetryFilter = new List<WebExceptionStatus>()
        {
            WebExceptionStatus.NameResolutionFailure,
            WebExceptionStatus.ConnectFailure,
            WebExceptionStatus.ReceiveFailure,
            WebExceptionStatus.SendFailure,
            WebExceptionStatus.ConnectionClosed,
            WebExceptionStatus.ProxyNameResolutionFailure,
            WebExceptionStatus.MessageLengthLimitExceeded,
            WebExceptionStatus.Timeout,
        };

        /// <summary>
        /// Socket errors that stop retrying when wrapped in an IOException; every other socket
        /// error inside an IOException is retried.
        /// </summary>
        private List<SocketError> _socketErrorNoRetryFilter = new List<SocketError>()
        {
            SocketError.ConnectionRefused,
            SocketError.NoRecovery
        };

        private TransferOperationStatus _transferStatus;

        protected ProtocolMapper.ProtocolType _protocolType;
        protected WebRequest _request;
        /// <summary>
        /// Partial download path in the destination folder, renamed to LocalPathName only after a
        /// complete transfer.
        /// </summary>
        private string _localTempPath;

        public WebRequestFileTransferOperation(Uri remoteUri, string localPathName, string appID)
        {
            RemoteUri = remoteUri;
            LocalPathName = localPathName;
            Guid = Guid.NewGuid();
            _protocolType = ProtocolMapper.GetProtocolType(remoteUri);
            FileInfo _localPathInfo = new FileInfo(LocalPathName);
            // Base64 of the file name plus appID gives a per-app temp name; '/' belongs to the
            // Base64 alphabet but is not allowed in a file name, so it becomes '_'.
            var encodedName = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_localPathInfo.Name + appID)).Replace('/', '_');
            _localTempPath = Path.Combine(_localPathInfo.DirectoryName, encodedName);
            TransferStatus = TransferOperationStatus.Waiting;
        }

        public event EventHandler<TransferOperationStatus> ProgressChanged;

        public Uri RemoteUri { get; protected set; }
        public string LocalPathName { get; protected set; }
        public Guid Guid { get; protected set; }

        public long TotalBytesToTransfer { get; protected set; }

        public long BytesTransferred { get; protected set; }

        public NetworkCredential ServerCredential
        {
            get { return _serverCredential; }
            set { _serverCredential = value; }
        }

        public WebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        public TransferOperationStatus TransferStatus
        {
            get
            {
                return _transferStatus;
            }
            protected set
            {
                lock (_statusLock)
                {
                    var previousStatus = _transferStatus;
                    _transferStatus = value;
                    // Fires on every real change, and also on each repeated Transferring
                    // assignment, which DownloadAsync makes after every chunk so listeners can
                    // read BytesTransferred as progress.
                    if (previousStatus != _transferStatus || _transferStatus == TransferOperationStatus.Transferring)
                    {
                        // Copying the delegate first keeps a handler removed between the check and
                        // the call from causing a null call.
                        var handler = ProgressChanged;
                        if (handler != null)
                        {
                            // Do not wait notification to be done...
                            handler.BeginInvoke(this, _transferStatus, null, null);
                        }
                    }
                }
            }
        }
        
        public Exception Exception
        {
            get { return _exception; }
        }

        public uint MinimumRetryDelay
        {
            get { return _minimumRetryDelay; }
            set { _minimumRetryDelay = value; }
        }

        public uint NoProgressTimeout { get; set; }

        protected abstract Task<Stream> OpenResponseStreamAsync();

        /// <summary>
        /// Only two cases return true: an IOException wrapping a SocketException whose code is not
        /// in the no-retry list, or a WebException whose Status is in the retry list. An
        /// IOException without an inner SocketException is not a WebException, so it returns false.
        /// </summary>
        protected bool IsRetry(Exception ex)
        {
            if (ex is IOException)
            {
                SocketException socketEx = (ex as IOException).InnerException as SocketException;
                if (socketEx != null)
                {
                    if (_socketErrorNoRetryFilter.Contains(socketEx.SocketErrorCode))
                    {
                        return false;
                    }
                    return true;
                }
            }
            WebException we = ex as WebException;
            if (we != null && _webExceptionRetryFilter.Contains(we.Status))
            {
                return true;
            }
            return false;
        }

        protected void ReportTransferStatusFailed(string message, string tag, Exception ex)
        {
            // Both message and tag must be non-empty, or an ArgumentNullException is thrown before
            // any status change.
            if (string.IsNullOrEmpty(message) || string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException();
            }

            var objException = ex;
            var webException = ex as WebException;
            // When the server answered, an FTP or HTTP response replaces the raw exception with a
            // TransferException holding the server's status description and numeric code;
            // otherwise the given exception, possibly null, is stored.
            if (webException != null && webException.Response != null)
            {
                var ftpWebResponse = webException.Response as FtpWebResponse;
                if (ftpWebResponse != null)
                {
                    objException = new TransferException(ftpWebResponse.StatusDescription, Convert.ToInt32(ftpWebResponse.StatusCode));
                }
                else
                {
                    var httpWebResponse = webException.Response as HttpWebResponse;
                    if (httpWebResponse != null)
                    {
                        objException = new TransferException(httpWebResponse.StatusDescription, Convert.ToInt32(httpWebResponse.StatusCode));
                    }
                }
            }

            _exception = objException;
            // The exception is stored before the status change so listeners notified of Failed can
            // read it.
            TransferStatus = TransferOperationStatus.Failed;
        }

        /// <summary>
        /// Returns null on failure and keeps the error in Exception instead of throwing.
        /// </summary>
        protected virtual WebRequest CreateRequest()
        {
            try
            {
                WebRequest webRequest = WebRequest.Create(RemoteUri);
                if (_serverCredential != null)
                {
                    webRequest.Credentials = _serverCredential;
                }
                if (_proxy != null)
                {
                    webRequest.Proxy = Proxy;
                }
                return webRequest;
            }
            catch (Exception ex)
            {
                _exception = ex;
                return null;
            }
        }

        private async Task DownloadAsync()
        {
            int retryCount = 0;

            // retryCount is incremented in the test, so the body runs with values 1 to 6 and the
            // catch block treats 6 as the last attempt.
            while (retryCount++ < DEFAULT_RETRY_COUNTS)
            {
                try
                {
                    // Captured before opening the stream, so a TotalBytesToTransfer changed while
                    // opening shows a different reported size, which makes the partial file
                    // unusable.
                    var prevTotalSize = TotalBytesToTransfer;
                    var responseStream = await OpenResponseStreamAsync().ConfigureAwait(false);
                    if (responseStream == null)
                    {
                        throw new Exception("Cannot open response stream.");
                    }

                    TransferStatus = TransferOperationStatus.Transferring;

                    // Appending resumes a partial file from an earlier attempt. Example: total
                    // 1,000,000 bytes, the first attempt stores 400,000 and hits ReceiveFailure;
                    // if the total is unchanged on retry, new bytes are appended and
                    // BytesTransferred keeps counting from 400,000 up to 1,000,000. SMB operations
                    // always start over.
                    var fileMode = FileMode.Append;
                    if (this is SMBFileTransferOperation || prevTotalSize != TotalBytesToTransfer)
                    {
                        fileMode = FileMode.Create;
                        BytesTransferred = 0;
                    }
                    int bytesRead = 0;
                    using (var fileStream = File.Open(_localTempPath, fileMode))
                    {
                        var buff = new byte[STREAM_READ_BUFFER_SIZE];
                        bytesRead = responseStream.Read(buff, 0, STREAM_READ_BUFFER_SIZE);

                        while (bytesRead > 0)
                        {
                            BytesTransferred += bytesRead;
                            fileStream.Write(buff, 0, bytesRead);

                            // Reassigning Transferring raises ProgressChanged for every chunk,
                            // because the setter notifies on that status even when it is
                            // unchanged.
                            TransferStatus = TransferOperationStatus.Transferring;
                            bytesRead = responseStream.Read(buff, 0, STREAM_READ_BUFFER_SIZE);
                        }
                        responseStream.Close();
                        buff = null;
                    }

                    // The loop only exits with bytesRead at 0, so the byte count alone decides
                    // between completion and failure, and a size mismatch is not retried.
                    if (bytesRead == 0 && BytesTransferred == TotalBytesToTransfer)
                    {
                        // File.Move throws if the destination exists, so an older copy is removed
                        // first.
                        if (File.Exists(LocalPathName))
                        {
                            File.Delete(LocalPathName);
                        }
                        File.Move(_localTempPath, LocalPathName);

                        TransferStatus = TransferOperationStatus.Completed;
                        break;
                    }
                    else
                    {
                        ReportTransferStatusFailed("Network disconnected, or transferred file size doesn't match the total file size.", "WEB-FTO-02", null);
                        break;
                    }
                }
                catch (Exception exception)
                {
                    var webEx = exception as WebException;
                    // Abort from Cancel surfaces as RequestCanceled, which ends the loop as
                    // Canceled rather than Failed.
                    if (webEx != null && webEx.Status == WebExceptionStatus.RequestCanceled)
                    {
                        TransferStatus = TransferOperationStatus.Canceled;
                        break;
                    }
                    else if (IsRetry(exception))
                    {
                        // On the sixth attempt a retryable error becomes a final failure instead
                        // of another wait.
                        if (retryCount >= DEFAULT_RETRY_COUNTS)
                        {
                            ReportTransferStatusFailed("Failed to download the file even after the retry.", "WEB-FTO-06", exception);
                            break;
                        }
                        else
                        {
                            TransferStatus = TransferOperationStatus.Waiting;
                            // WaitOne returns true only if Cancel signaled the token during the
                            // delay; otherwise it times out after MinimumRetryDelay seconds and
                            // the loop retries.
                            if (_retryCancelToken.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(MinimumRetryDelay)))
                            {
                                // If cancel token is set, cancel the download.
                                TransferStatus = TransferOperationStatus.Canceled;
                                break;
                            }
                            // The new request is stored so a later Cancel aborts the one in use.
                            _request = CreateRequest();
                        }
                    }
                    else
                    {
                        ReportTransferStatusFailed("Failed to download file.", "WEB-FTO-03", exception);
                        break;
                    }
                }
            }

            // Removes a partial file left by failure or cancellation; after success the file was
            // already moved, so nothing is found.
            if (File.Exists(_localTempPath))
            {
                File.Delete(_localTempPath);
            }
        }

        public virtual void Cancel()
        {
            // With a request present, aborting it stops a running read and signaling the token
            // stops a retry wait, and the status then changes inside DownloadAsync. If Abort
            // throws, the token is not signaled and the operation is marked Failed.
            if (_request != null)
            {
                try
                {
                    _request.Abort();
                    _retryCancelToken.Cancel();
                }
                catch (Exception ex)
                {
                    ReportTransferStatusFailed("Failed to cancel the operation", "WEB-FTO-05", ex);
                }
            }
            else
            {
                // Without a request nothing is running, so the status is set directly.
                TransferStatus = TransferOperationStatus.Canceled;
            }
        }

        public virtual void Start()
        {
            // The lock and the null check let only the first Start launch a download while a
            // request exists; later calls do nothing.
            lock (_opLock)
            {
                if (_request == null)
                {
                    try
                    {
                        // A stale temp file from an earlier run is removed so the first attempt
                        // does not append to it.
                        if (File.Exists(_localTempPath))
                        {
                            File.Delete(_localTempPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        ReportTransferStatusFailed("Failed to start download operation", " WEB-FTO-04", ex);
                    }

                    _request = CreateRequest();

                    // Runs the download on the thread pool without awaiting it; results are seen
                    // through TransferStatus, Exception and ProgressChanged.
                    Task.Run(new Func<Task>(DownloadAsync));
                }
            }
        }
    }
}
