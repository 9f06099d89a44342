// Stand-in for the client's server (which commands client machines and is not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace C3ServerStandIn
{
    /// <summary>
    /// One thing the stand-in recorded: its kind and its data.
    /// </summary>
    public sealed class ServerEvent
    {
        internal ServerEvent(string kind, JToken data)
        {
            Kind = kind;
            Data = data;
        }

        public string Kind { get; }

        public JToken Data { get; }
    }

    /// <summary>
    /// Serves SignalR 2 long polling under signalr/ and the client's Web API under api/ on one
    /// HttpListener, and records what clients send.
    /// </summary>
    public sealed partial class StandInServer : IDisposable
    {
        private readonly object _eventLock = new object();
        private readonly List<ServerEvent> _events = new List<ServerEvent>();
        private readonly List<Waiter> _waiters = new List<Waiter>();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        private readonly string _basePath;
        private readonly string _uploadFolder;
        private readonly string _updateVersion;
        private readonly string _updateSetupFile;
        private Timer _sweepTimer;

        public StandInServer(string url, string uploadFolder, string updateVersion = null, string updateSetupFile = null)
        {
            _url = url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/";
            _basePath = new Uri(_url).AbsolutePath;
            _uploadFolder = Path.GetFullPath(uploadFolder);
            _updateVersion = updateVersion;
            _updateSetupFile = updateSetupFile == null ? null : Path.GetFullPath(updateSetupFile);
        }

        /// <summary>
        /// The URL it listens on, ending in '/'.
        /// </summary>
        public string Url => _url;

        /// <summary>
        /// Every line the server prints.
        /// </summary>
        public event Action<string> Log;

        public void Start()
        {
            Directory.CreateDirectory(_uploadFolder);
            _listener.Prefixes.Add(_url);
            _listener.Start();
            _sweepTimer = new Timer(_ => DropStaleConnections(), null, 5000, 5000);
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (_stop.IsCancellationRequested)
            {
                return;
            }

            _stop.Cancel();
            _sweepTimer?.Dispose();
            EndHeldPolls();
            try
            {
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Completes with the first recorded event of that kind that match accepts (null accepts
        /// any); throws TimeoutException after timeoutMs.
        /// </summary>
        public async Task<ServerEvent> WaitFor(string kind, Func<JToken, bool> match = null, int timeoutMs = 30000)
        {
            var waiter = new Waiter(kind, match);
            lock (_eventLock)
            {
                foreach (var e in _events)
                {
                    if (waiter.Matches(e))
                    {
                        return e;
                    }
                }
                _waiters.Add(waiter);
            }

            var done = await Task.WhenAny(waiter.Done.Task, Task.Delay(timeoutMs)).ConfigureAwait(false);
            if (done != waiter.Done.Task)
            {
                lock (_eventLock)
                {
                    _waiters.Remove(waiter);
                }
                if (!waiter.Done.Task.IsCompleted)
                {
                    throw new TimeoutException($"No {kind} event within {timeoutMs} ms.");
                }
            }
            return await waiter.Done.Task.ConfigureAwait(false);
        }

        private void Print(string line)
        {
            Log?.Invoke(line);
        }

        private void Record(string kind, JToken data, string clientId, string text)
        {
            var e = new ServerEvent(kind, data);
            Print($"[{clientId ?? "?"}] {kind} {text}");
            List<Waiter> hits;
            lock (_eventLock)
            {
                _events.Add(e);
                hits = _waiters.FindAll(w => w.Matches(e));
                _waiters.RemoveAll(hits.Contains);
            }
            foreach (var w in hits)
            {
                w.Done.TrySetResult(e);
            }
        }

        private async Task AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (_stop.IsCancellationRequested || ex is ObjectDisposedException)
                    {
                        return;
                    }
                    Print("Listener error: " + ex.Message);
                    continue;
                }
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath;
                string route = path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase) ? path.Substring(_basePath.Length) : "";
                Reply reply = null;
                if (route.StartsWith("signalr/", StringComparison.OrdinalIgnoreCase))
                {
                    reply = await HandleSignalR(request, route.Substring(8)).ConfigureAwait(false);
                }
                else if (route.StartsWith("api/", StringComparison.OrdinalIgnoreCase))
                {
                    reply = HandleApi(request, Uri.UnescapeDataString(route.Substring(4)));
                }
                reply = reply ?? Status(404);

                response.StatusCode = reply.Code;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                await response.OutputStream.WriteAsync(reply.Body, 0, reply.Body.Length).ConfigureAwait(false);
                response.Close();
            }
            catch (Exception ex)
            {
                if (_stop.IsCancellationRequested)
                {
                    return;
                }
                Print($"Error on {request.HttpMethod} {request.Url}: {ex.Message}");
                try
                {
                    response.StatusCode = 500;
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The request body, decompressed when it came with Content-Encoding gzip or deflate.
        /// </summary>
        private static byte[] ReadBody(HttpListenerRequest request)
        {
            Stream input = request.InputStream;
            string encoding = (request.Headers["Content-Encoding"] ?? "").Trim().ToLowerInvariant();
            if (encoding == "gzip")
            {
                input = new GZipStream(input, CompressionMode.Decompress);
            }
            else if (encoding == "deflate")
            {
                input = new DeflateStream(input, CompressionMode.Decompress);
            }

            using (input)
            using (var buffer = new MemoryStream())
            {
                input.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private static Reply Json(object value)
        {
            return new Reply(200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        }

        private static Reply Status(int code)
        {
            return new Reply(code, "text/plain", new byte[0]);
        }

        private static string Short(JToken token)
        {
            string text = token == null ? "null" : token.ToString(Formatting.None);
            return text.Length > 300 ? text.Substring(0, 300) + "..." : text;
        }

        /// <summary>
        /// An HTTP answer: status code, content type and body.
        /// </summary>
        private sealed class Reply
        {
            public Reply(int code, string contentType, byte[] body)
            {
                Code = code;
                ContentType = contentType;
                Body = body;
            }

            public int Code { get; }

            public string ContentType { get; }

            public byte[] Body { get; }
        }

        /// <summary>
        /// A pending WaitFor call.
        /// </summary>
        private sealed class Waiter
        {
            private readonly string _kind;
            private readonly Func<JToken, bool> _match;

            public Waiter(string kind, Func<JToken, bool> match)
            {
                _kind = kind;
                _match = match;
            }

            public TaskCompletionSource<ServerEvent> Done { get; } = new TaskCompletionSource<ServerEvent>(TaskCreationOptions.RunContinuationsAsynchronously);

            public bool Matches(ServerEvent e)
            {
                if (e.Kind != _kind)
                {
                    return false;
                }
                try
                {
                    return _match == null || _match(e.Data);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
