using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Torritix.Tests.Domain
{
    /// <summary>
    /// Serves the files of a folder on http://127.0.0.1:{free port}/ (404 for others) while a test runs.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _Folder;
        private readonly Thread _Thread;

        public LocalHttpServer(string folder)
        {
            _Folder = folder;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            _Listener.Prefixes.Add(BaseUri.ToString());
            _Listener.Start();
            _Thread = new Thread(Serve) { IsBackground = true };
            _Thread.Start();
        }

        public Uri BaseUri { get; }

        private void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var path = Path.Combine(_Folder, Path.GetFileName(context.Request.Url.AbsolutePath));
                if (File.Exists(path))
                {
                    var bytes = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }
    }
}
