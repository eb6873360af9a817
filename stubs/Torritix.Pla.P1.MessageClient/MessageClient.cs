// Stand-in for the maker's Platinum message client SDK (Torritix.Pla.P1.MessageClient.dll) and its telemetry server
// client. Members are those 016's SDKMessageClientProxy reflects on. Each message is written to the configuration's
// FolderPath (the queue) and posted as JSON to {WebSvcEndPoint}/api/events; a message that was posted leaves the queue,
// one that was not stays there and is posted again by the schedule (ScheduleStart) or after the next message that was posted. The server address is the
// configuration's WebSvcEndPoint: for tries and tests it points at a listener on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Pla.P1.MessageClient.Exceptions;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>Where and how the client sends.</summary>
    public class MessageClientConfiguration
    {
        public string WebSvcEndPoint { get; set; }

        public string SecretKey { get; set; }

        public string ApiKey { get; set; }

        /// <summary>Seconds one post may take.</summary>
        public int Timeout { get; set; } = 60;

        public bool IsValidConfiguration =>
            !string.IsNullOrWhiteSpace(ApiKey) && !string.IsNullOrWhiteSpace(SecretKey) &&
            Uri.TryCreate(WebSvcEndPoint, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        public ProxySettings UserProxy { get; set; }

        public string ApplicationVersion { get; set; }

        public SDKLogConfiguration SDKLogConfig { get; set; }

        /// <summary>The queue folder.</summary>
        public string FolderPath { get; set; }
    }

    /// <summary>The proxy the client posts through.</summary>
    public class ProxySettings
    {
        public Uri ProxyUri { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public IWebProxy Proxy { get; set; }

        internal IWebProxy ToWebProxy()
        {
            if (Proxy != null)
            {
                return Proxy;
            }
            if (ProxyUri == null)
            {
                return null;
            }
            return new WebProxy(ProxyUri)
            {
                Credentials = string.IsNullOrEmpty(Username) ? null : new NetworkCredential(Username, Password, Domain)
            };
        }
    }

    /// <summary>The SDK's own log: size of a file, files kept, level (0 debug … 3 error).</summary>
    public class SDKLogConfiguration
    {
        public long FileSizeLimitInBytes { get; set; } = 5000000;

        public int RetainedFileCountLimit { get; set; } = 5;

        public int LogLevel { get; set; } = 1;
    }

    /// <summary>The outcome of one message.</summary>
    public class SendResult
    {
        /// <summary>The id of the message.</summary>
        public string EUID { get; set; }

        public bool Success { get; set; }

        /// <summary>Online: posted at once; Queued: left in the queue folder for the schedule.</summary>
        public SentType SentType { get; set; }
    }

    public enum SentType
    {
        Online,
        Queued
    }

    /// <summary>The queue folder is missing and can't be made.</summary>
    public class FolderPathException : ExceptionReachedEventArgs
    {
        public FolderPathException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>The proxy of the configuration can't be used.</summary>
    public class ProxySettingException : ExceptionReachedEventArgs
    {
        public ProxySettingException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>The server refused the client by policy.</summary>
    public class ServicePolicyException : ExceptionReachedEventArgs
    {
        public ServicePolicyException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>The server has disabled the client.</summary>
    public class ServiceDisabledException : ServicePolicyException
    {
        public ServiceDisabledException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>Queues messages to a folder and posts them to the telemetry server.</summary>
    public class QueueMessageClient : IDisposable
    {
        private const string MessageExtension = ".msg.json";
        private const int ResendPeriodSeconds = 60;
        private static readonly object _InstanceLock = new object();
        private static QueueMessageClient _Instance;

        private readonly MessageClientConfiguration _Configuration;
        private readonly Func<string, string> _DecryptionCallback;
        private readonly object _SendLock = new object();
        private Timer _Schedule;

        public delegate void ExceptionEventHandler(object sender, ExceptionReachedEventArgs e);

        /// <summary>Raised with each error the client meets while it sends or schedules.</summary>
        public event ExceptionEventHandler ExceptionEvent;

        private QueueMessageClient(MessageClientConfiguration configuration, Func<string, string> decryptionCallback)
        {
            _Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _DecryptionCallback = decryptionCallback;
        }

        /// <summary>The client of this process, made with <paramref name="configuration"/> on first call (or after <see cref="Clear"/>).</summary>
        public static QueueMessageClient GetInstance(MessageClientConfiguration configuration, Func<string, string> decryptionCallback)
        {
            lock (_InstanceLock)
            {
                return _Instance ?? (_Instance = new QueueMessageClient(configuration, decryptionCallback));
            }
        }

        /// <summary>Starts posting the queued messages again and again, first after the app setting DelayedStartInSeconds.</summary>
        public void ScheduleStart()
        {
            int.TryParse(ConfigurationManager.AppSettings["DelayedStartInSeconds"], out var delay);
            lock (_SendLock)
            {
                _Schedule?.Dispose();
                _Schedule = new Timer(_ => SendQueued(), null, TimeSpan.FromSeconds(Math.Max(delay, 0)), TimeSpan.FromSeconds(ResendPeriodSeconds));
            }
        }

        public void ScheduleStop()
        {
            lock (_SendLock)
            {
                _Schedule?.Dispose();
                _Schedule = null;
            }
        }

        /// <summary>Forgets this client: the next GetInstance makes a new one with its configuration.</summary>
        public void Clear()
        {
            ScheduleStop();
            lock (_InstanceLock)
            {
                if (_Instance == this)
                {
                    _Instance = null;
                }
            }
        }

        public void Dispose()
        {
            Clear();
        }

        public Task<SendResult> LogEventAsync(string eventTag, List<KeyValuePair<string, string>> message)
        {
            return Task.Run(() => Enqueue(eventTag, message));
        }

        public Task<SendResult> HeartbeatAsync()
        {
            return LogEventAsync("Heartbeat", new List<KeyValuePair<string, string>>());
        }

        public Task<SendResult> OneTimePingAsync()
        {
            return LogEventAsync("OneTimePing", new List<KeyValuePair<string, string>>());
        }

        private SendResult Enqueue(string eventTag, List<KeyValuePair<string, string>> message)
        {
            var euid = Guid.NewGuid().ToString();
            var body = JsonConvert.SerializeObject(new
            {
                EUID = euid,
                EventTag = eventTag,
                ApplicationVersion = _Configuration.ApplicationVersion,
                Timestamp = DateTime.UtcNow,
                Data = (message ?? new List<KeyValuePair<string, string>>()).ToDictionary(kv => kv.Key, kv => kv.Value)
            });
            string file;
            try
            {
                Directory.CreateDirectory(_Configuration.FolderPath);
                file = Path.Combine(_Configuration.FolderPath, euid + MessageExtension);
                File.WriteAllText(file, body);
            }
            catch (Exception e)
            {
                Raise(new FolderPathException($"Unable to queue to '{_Configuration.FolderPath}'", e));
                return new SendResult { EUID = euid, Success = false, SentType = SentType.Queued };
            }
            Log(1, $"Queued {eventTag} as {euid}");
            var posted = Post(file);
            if (posted)
            {
                SendQueued(); // the server is reachable: the messages queued before go too
            }
            return new SendResult { EUID = euid, Success = posted, SentType = posted ? SentType.Online : SentType.Queued };
        }

        /// <summary>Posts every queued message, oldest first.</summary>
        private void SendQueued()
        {
            try
            {
                if (!Directory.Exists(_Configuration.FolderPath))
                {
                    return; // nothing queued yet: the folder is made with the first message
                }
                foreach (var file in Directory.GetFiles(_Configuration.FolderPath, "*" + MessageExtension).OrderBy(File.GetLastWriteTimeUtc))
                {
                    if (!Post(file))
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Raise(e is IOException ? new FolderPathException($"Unable to read '{_Configuration.FolderPath}'", e) : e);
            }
        }

        /// <summary>Posts one queued message; removes it from the queue once the server took it.</summary>
        private bool Post(string file)
        {
            lock (_SendLock)
            {
                if (!File.Exists(file))
                {
                    return true;
                }
                if (!_Configuration.IsValidConfiguration)
                {
                    Raise(new ServicePolicyException("The message client configuration is not valid."));
                    return false;
                }
                var body = File.ReadAllText(file);
                var proxy = _Configuration.UserProxy?.ToWebProxy();
                try
                {
                    using (var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null })
                    using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(_Configuration.Timeout > 0 ? _Configuration.Timeout : 60) })
                    using (var request = new HttpRequestMessage(HttpMethod.Post, _Configuration.WebSvcEndPoint.TrimEnd('/') + "/api/events"))
                    {
                        request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                        request.Headers.Add("X-Api-Key", _Configuration.ApiKey);
                        request.Headers.Add("X-Signature", Sign(body));
                        using (var response = client.SendAsync(request).Result)
                        {
                            if (response.StatusCode == HttpStatusCode.Gone)
                            {
                                ScheduleStop();
                                Raise(new ServiceDisabledException("The server has disabled this client."));
                                return false;
                            }
                            if (response.StatusCode == HttpStatusCode.Forbidden)
                            {
                                Raise(new ServicePolicyException("The server refused the message."));
                                return false;
                            }
                            if (!response.IsSuccessStatusCode)
                            {
                                Log(2, $"Server answered {(int)response.StatusCode} for {Path.GetFileName(file)}");
                                return false;
                            }
                        }
                    }
                    File.Delete(file);
                    Log(1, $"Posted {Path.GetFileName(file)}");
                    return true;
                }
                catch (Exception e)
                {
                    var error = e is AggregateException a ? a.GetBaseException() : e;
                    Raise(proxy != null ? new ProxySettingException("Unable to post through the configured proxy.", error) : error);
                    return false;
                }
            }
        }

        /// <summary>HMAC-SHA256 of the body with the (decrypted) secret key, base64.</summary>
        private string Sign(string body)
        {
            var secret = _DecryptionCallback != null ? _DecryptionCallback(_Configuration.SecretKey) : _Configuration.SecretKey;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret ?? string.Empty)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(body)));
            }
        }

        private void Raise(Exception e)
        {
            Log(3, e.ToString());
            ExceptionEvent?.Invoke(this, e as ExceptionReachedEventArgs ?? new ExceptionReachedEventArgs(e.Message, e));
        }

        /// <summary>Writes a line to the SDK log in FolderPath\Logs, rolling files by the SDKLogConfig limits.</summary>
        private void Log(int level, string line)
        {
            var logConfig = _Configuration.SDKLogConfig ?? new SDKLogConfiguration();
            if (level < logConfig.LogLevel || string.IsNullOrEmpty(_Configuration.FolderPath))
            {
                return;
            }
            try
            {
                var folder = Path.Combine(_Configuration.FolderPath, "Logs");
                Directory.CreateDirectory(folder);
                var file = Path.Combine(folder, "MessageClient.log");
                if (File.Exists(file) && new FileInfo(file).Length > logConfig.FileSizeLimitInBytes)
                {
                    for (int i = Math.Max(logConfig.RetainedFileCountLimit - 1, 0); i >= 1; i--)
                    {
                        var older = file + "." + i;
                        var newer = i == 1 ? file : file + "." + (i - 1);
                        if (File.Exists(older))
                        {
                            File.Delete(older);
                        }
                        if (File.Exists(newer))
                        {
                            File.Move(newer, older);
                        }
                    }
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                File.AppendAllText(file, $"{DateTime.UtcNow:o} [{level}] {line}{Environment.NewLine}");
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}

namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    /// <summary>An error the client met, as its exception event hands it on (the client's own errors are of this type).</summary>
    public class ExceptionReachedEventArgs : Exception
    {
        public ExceptionReachedEventArgs(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
