using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Downloads over HTTP(S) or FTP with WebRequest; a retry resumes at the bytes already written (Range).
    /// </summary>
    internal class HttpFileTransferOperation : WebRequestFileTransferOperation
    {
        public HttpFileTransferOperation(Uri remoteUri, string localPathName, string appID) : base(remoteUri, localPathName, appID) { }

        protected override WebRequest CreateRequest()
        {
            var request = base.CreateRequest();
            if (request != null && NoProgressTimeout > 0)
            {
                request.Timeout = (int)Math.Min(int.MaxValue, NoProgressTimeout * 1000L);
            }
            if (request is HttpWebRequest http && BytesTransferred > 0)
            {
                http.AddRange(BytesTransferred);
            }
            return request;
        }

        protected override async Task<Stream> OpenResponseStreamAsync()
        {
            var request = _request ?? CreateRequest();
            _request = request;
            if (request == null)
            {
                return null;
            }
            var response = await request.GetResponseAsync().ConfigureAwait(false);
            var stream = response.GetResponseStream();
            if (response is HttpWebResponse http && http.StatusCode == HttpStatusCode.PartialContent)
            {
                TotalBytesToTransfer = BytesTransferred + response.ContentLength;
                return stream;
            }

            TotalBytesToTransfer = response.ContentLength;
            if (BytesTransferred > 0)
            {
                // The server sent the whole file again: skip what is already written.
                var skip = new byte[64 * 1024];
                long left = BytesTransferred;
                while (left > 0)
                {
                    int read = stream.Read(skip, 0, (int)Math.Min(skip.Length, left));
                    if (read <= 0)
                    {
                        break;
                    }
                    left -= read;
                }
            }
            return stream;
        }
    }

    /// <summary>
    /// Copies a file from a local or network (UNC) path.
    /// </summary>
    internal class SMBFileTransferOperation : WebRequestFileTransferOperation
    {
        public SMBFileTransferOperation(Uri remoteUri, string localPathName, string appID) : base(remoteUri, localPathName, appID) { }

        protected override Task<Stream> OpenResponseStreamAsync()
        {
            var path = RemoteUri.LocalPath;
            TotalBytesToTransfer = new FileInfo(path).Length;
            BytesTransferred = 0;
            return Task.FromResult<Stream>(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));
        }
    }
}
