/*
 * Declares one synchronous download call from a remote URI to a local path, with optional proxy,
 * cancellation, long timeout, interrupt callback and logger, returning a WebExceptionStatus.
 */
using Torritix.Obviria.Logger;
using System;
using System.Net;
using System.Threading;

namespace Torritix.Obviria.Transfer
{

    using Torritix.Obviria.Update;

    public interface IHttpWebRequestFileTransferManager
    {
        WebExceptionStatus DownLoad(string appName, Uri remote, string local, ProxyInfo proxyInfo = null, CancellationToken? cancellationToken = default(CancellationToken?), bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null, ILog customLogger = null);
    }
}
