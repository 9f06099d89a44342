// Stand-in for the client's server (which commands client machines and is not rebuilt here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RENMETIX;

namespace C3ServerStandIn
{
    /// <summary>
    /// SignalR 2 at signalr/, long polling only, with the hub C3Hub.
    /// </summary>
    public sealed partial class StandInServer
    {
        private const int PollHoldMs = 20000;
        private const int StaleAfterMs = 30000;
        private const string HubName = "C3Hub";

        private readonly object _connectionLock = new object();
        private readonly Dictionary<string, ClientConnection> _connections = new Dictionary<string, ClientConnection>();

        /// <summary>
        /// Sends InvokeCommandOrQuery(new invoke id, cqTypeName, cq) to every connected client and
        /// returns the invoke id.
        /// </summary>
        public Guid Invoke(string cqTypeName, JObject cq)
        {
            var invokeId = Guid.NewGuid();
            int count = Broadcast("InvokeCommandOrQuery", new JArray(invokeId.ToString(), cqTypeName, (JToken)cq ?? JValue.CreateNull()));
            Print($"Invoke {invokeId} {cqTypeName} sent to {count} connection(s)");
            return invokeId;
        }

        /// <summary>
        /// Calls CheckForUpdate() on every connected client.
        /// </summary>
        public void CheckForUpdate()
        {
            int count = Broadcast("CheckForUpdate", new JArray());
            Print($"CheckForUpdate sent to {count} connection(s)");
        }

        private int Broadcast(string method, JArray args)
        {
            var message = new JObject { ["H"] = HubName, ["M"] = method, ["A"] = args };
            lock (_connectionLock)
            {
                foreach (var c in _connections.Values)
                {
                    c.Pending.Add(message);
                    c.Poll?.TrySetResult(true);
                }
                return _connections.Count;
            }
        }

        private async Task<Reply> HandleSignalR(HttpListenerRequest request, string action)
        {
            string transport = request.QueryString["transport"];
            string token = request.QueryString["connectionToken"] ?? "";
            ClientConnection connection;
            lock (_connectionLock)
            {
                _connections.TryGetValue(token, out connection);
            }

            switch (action.ToLowerInvariant())
            {
                case "negotiate":
                    var id = Guid.NewGuid();
                    return Json(new
                    {
                        Url = _basePath + "signalr",
                        ConnectionToken = id.ToString("N"),
                        ConnectionId = id.ToString(),
                        KeepAliveTimeout = (double?)null,
                        DisconnectTimeout = 30.0,
                        ConnectionTimeout = 110.0,
                        TryWebSockets = false,
                        ProtocolVersion = "1.5",
                        TransportConnectTimeout = 5.0,
                        LongPollDelay = 0.0,
                    });
                case "connect":
                    if (transport != "longPolling" || !Guid.TryParseExact(token, "N", out var connectionId))
                    {
                        return Status(400);
                    }
                    connection = new ClientConnection(token, connectionId.ToString(), request.Headers["ClientId"]);
                    lock (_connectionLock)
                    {
                        _connections[token] = connection;
                    }
                    Record("Connected", new JObject { ["ConnectionId"] = connection.Id, ["ClientId"] = connection.ClientId }, connection.ClientId, "connection " + connection.Id);
                    return Json(new { C = "0", S = 1, M = new object[0] });
                case "abort":
                    if (connection != null && Drop(connection))
                    {
                        Record("Disconnected", new JObject { ["ConnectionId"] = connection.Id }, connection.ClientId, "connection " + connection.Id + " (abort)");
                    }
                    return Status(200);
            }

            if (connection == null)
            {
                return Status(403);
            }

            switch (action.ToLowerInvariant())
            {
                case "start":
                    return Json(new { Response = "started" });
                case "poll":
                case "reconnect":
                    return await Poll(connection).ConfigureAwait(false);
                case "send":
                    string data = ParseForm(Encoding.UTF8.GetString(ReadBody(request))).TryGetValue("data", out var d) ? d : null;
                    return data == null ? Status(400) : Json(HubCall(connection, JObject.Parse(data)));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Holds the poll until there are messages for the connection, PollHoldMs passes, or a
        /// newer poll, an abort or Dispose ends it.
        /// </summary>
        private async Task<Reply> Poll(ClientConnection c)
        {
            TaskCompletionSource<bool> held = null;
            lock (_connectionLock)
            {
                c.LastSeen = DateTime.UtcNow;
                if (c.Pending.Count == 0 && !_stop.IsCancellationRequested)
                {
                    c.Poll?.TrySetResult(false);
                    held = c.Poll = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
            }

            if (held != null)
            {
                await Task.WhenAny(held.Task, Task.Delay(PollHoldMs, _stop.Token)).ConfigureAwait(false);
            }

            lock (_connectionLock)
            {
                if (held != null && c.Poll == held)
                {
                    c.Poll = null;
                }
                c.LastSeen = DateTime.UtcNow;
                bool ended = held != null && held.Task.IsCompleted && !held.Task.Result;
                var messages = ended ? new JObject[0] : c.Pending.ToArray();
                if (messages.Length > 0)
                {
                    c.Pending.Clear();
                    c.Cursor++;
                }
                return Json(new { C = c.Cursor.ToString(), M = messages });
            }
        }

        private object HubCall(ClientConnection c, JObject call)
        {
            string id = (string)call["I"];
            string method = (string)call["M"] ?? "";
            var args = call["A"] as JArray ?? new JArray();
            JToken Arg(int i) => i < args.Count ? args[i] : JValue.CreateNull();

            switch (method.ToLowerInvariant())
            {
                case "ping":
                    return new { I = id, R = true };
                case "signalinvokefinished":
                    JToken status = Arg(1);
                    string statusText = status.Type == JTokenType.Integer ? ((InvokeStatus)(int)status).ToString() : Short(status).Trim('"');
                    Record("SignalInvokeFinished",
                        new JObject { ["InvokeId"] = Arg(0), ["Status"] = status, ["Result"] = Arg(2) },
                        c.ClientId, $"{Arg(0)} {statusText}: {Short(Arg(2))}");
                    return new { I = id };
                case "reportback":
                    Record("ReportBack", new JObject { ["Method"] = Arg(0), ["Message"] = Arg(1) }, c.ClientId, $"{Arg(0)}: {Arg(1)}");
                    return new { I = id };
                default:
                    Print($"[{c.ClientId}] unknown hub method {method}");
                    return new { I = id, E = $"'{method}' method could not be resolved." };
            }
        }

        /// <summary>
        /// Removes the connection and ends its held poll; false when it was already gone.
        /// </summary>
        private bool Drop(ClientConnection c)
        {
            lock (_connectionLock)
            {
                c.Poll?.TrySetResult(false);
                return _connections.TryGetValue(c.Token, out var known) && known == c && _connections.Remove(c.Token);
            }
        }

        private void DropStaleConnections()
        {
            List<ClientConnection> stale;
            lock (_connectionLock)
            {
                stale = _connections.Values.Where(c => c.Poll == null && (DateTime.UtcNow - c.LastSeen).TotalMilliseconds > StaleAfterMs).ToList();
                stale.ForEach(c => _connections.Remove(c.Token));
            }
            foreach (var c in stale)
            {
                Record("Disconnected", new JObject { ["ConnectionId"] = c.Id }, c.ClientId, "connection " + c.Id + " (no polls)");
            }
        }

        private void EndHeldPolls()
        {
            lock (_connectionLock)
            {
                foreach (var c in _connections.Values)
                {
                    c.Poll?.TrySetResult(false);
                }
            }
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    form[Unescape(pair.Substring(0, eq))] = Unescape(pair.Substring(eq + 1));
                }
            }
            return form;
        }

        private static string Unescape(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        /// <summary>
        /// One long-polling connection: its queued messages and its held poll.
        /// </summary>
        private sealed class ClientConnection
        {
            public ClientConnection(string token, string id, string clientId)
            {
                Token = token;
                Id = id;
                ClientId = clientId;
            }

            public string Token { get; }

            public string Id { get; }

            public string ClientId { get; }

            public List<JObject> Pending { get; } = new List<JObject>();

            public TaskCompletionSource<bool> Poll { get; set; }

            public DateTime LastSeen { get; set; } = DateTime.UtcNow;

            public long Cursor { get; set; }
        }
    }
}
