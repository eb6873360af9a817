using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Tests.Telemetry
{
    /// <summary>
    /// A telemetry server on 127.0.0.1 for the tests: answers 200 to each HTTP request and keeps "path\nbody" of each.
    /// </summary>
    public sealed class LoopbackTelemetryServer : IDisposable
    {
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly CancellationTokenSource _Stop = new CancellationTokenSource();

        public LoopbackTelemetryServer()
        {
            _Listener.Start();
            Task.Run(AcceptLoop);
        }

        public string Url => $"http://127.0.0.1:{((IPEndPoint)_Listener.LocalEndpoint).Port}/";

        public BlockingCollection<string> Requests { get; } = new BlockingCollection<string>();

        private async Task AcceptLoop()
        {
            while (!_Stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _Listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = reader.ReadLine() ?? string.Empty;
                int length = 0;
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        length = int.Parse(line.Substring("Content-Length:".Length).Trim());
                    }
                }
                var body = new char[length];
                int read = 0;
                while (read < length)
                {
                    int n = reader.Read(body, read, length - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                stream.Write(answer, 0, answer.Length);
                var parts = requestLine.Split(' ');
                Requests.Add((parts.Length > 1 ? parts[1] : string.Empty) + "\n" + new string(body, 0, read));
            }
        }

        public void Dispose()
        {
            _Stop.Cancel();
            _Listener.Stop();
        }
    }
}
