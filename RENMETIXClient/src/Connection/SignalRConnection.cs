using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using RENMETIX.Client.Configuration;
using RENMETIX.Extensions;

namespace RENMETIX.Client.Connection
{
    /// <summary>
    /// The SignalR connection to one server's hub "C3Hub": runs the commands and queries the
    /// server sends and reports their outcome back; Server talks to the same server's web API.
    /// </summary>
    public sealed class SignalRConnection : ISignalRConnection, IC3Client
    {
        /// <summary>
        /// Milliseconds to wait before reconnecting, so a server that is down is tried again every
        /// 5 seconds rather than in a tight loop.
        /// </summary>
        private const int _restartPause = 5000;
        private readonly bool _isMain;
        private readonly AppConfiguration _appConfig;
        private readonly ICommandExecutor _commandExecutor;
        private readonly IQueryExecutor _queryExecutor;
        private readonly HubConnection _hubConnection;
        private readonly IHubProxy<IC3Hub, IC3Client> _hubProxy;
        private readonly IDisposable _subscription;
        private readonly DisconnectMonitor _disconnectMonitor;
        /// <summary>
        /// Read from the Closed event and from the delayed restart, which run on other threads.
        /// </summary>
        private volatile bool _stopRequested;
        /// <summary>
        /// 1 while a delayed restart is queued and 0 otherwise. It changes only through
        /// Interlocked, so at most one restart waits at a time.
        /// </summary>
        private int _restartPending;

        public SignalRConnection(string url, bool isMain, AppConfiguration appConfig, IWebApiClient server, ICommandExecutor commandExecutor, IQueryExecutor queryExecutor)
        {
            Url = url ?? throw new ArgumentNullException(nameof(url));
            _isMain = isMain;
            _appConfig = appConfig;
            _commandExecutor = commandExecutor;
            _queryExecutor = queryExecutor;
            Server = server;

            _hubConnection = new HubConnection(url);
            _hubConnection.Headers.Add("ClientId", appConfig.ClientId);
            _hubConnection.Closed += OnClosed;
            // The proxy and its subscription exist before Start is first called, so the server's
            // calls to this client are routed from the first connection on.
            _hubProxy = _hubConnection.CreateHubProxy<IC3Hub, IC3Client>("C3Hub");
            _subscription = _hubProxy.SubscribeOn(this);
            _disconnectMonitor = new DisconnectMonitor(_hubConnection, _hubProxy);
        }

        public string Url { get; }

        public IWebApiClient Server { get; }

        public bool IsConnected => _hubConnection.State == ConnectionState.Connected;

        public async Task Start(bool throwException = false)
        {
            // Cleared so that a Start after Stop reconnects again after later drops.
            _stopRequested = false;
            try
            {
                await _hubConnection.Start().ConfigureAwait(false);
                _disconnectMonitor.Start();
                Trace.TraceInformation($"Connected to {(_isMain ? "the main server" : "server")} {Url}.");
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Connecting to {Url} failed: {ex.GetFullMessage(false)}");
                // A retry is queued even when the exception is rethrown. A caller that sees the
                // failure still gets a reconnect unless it calls Stop.
                RestartAfterPause();
                if (throwException)
                    throw;
            }
        }

        public void Stop()
        {
            _stopRequested = true;
            _disconnectMonitor.Stop();
            // Running commands and queries are cancelled before the connection goes down.
            InvokationScope.CancelAll(this);
            _hubConnection.Stop();
        }

        public void ReportBack(ICommand command, string status)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            // Report logs and swallows hub failures, so the discarded task never faults.
            _ = Report(() => _hubProxy.CallAsync(hub => hub.ReportBack(command.GetType().Name, status)));
        }

        public void InvokeCommandOrQuery(Guid invokeId, string cqTypeName, object cq)
        {
            // A payload that is not a JToken arrives as null and runs with default values.
            _ = Invoke(invokeId, cqTypeName, cq as JToken);
        }

        public void CheckForUpdate()
        {
            _ = Invoke(Guid.NewGuid(), typeof(CheckForUpdateCommand).FullName, null);
        }

        /// <summary>
        /// Runs the command or query inside an InvokationScope and signals the hub its result, or
        /// its error message.
        /// </summary>
        private async Task Invoke(Guid invokeId, string cqTypeName, JToken cq)
        {
            InvokeStatus status;
            object result;
            try
            {
                // Any failure, cancellation included, is sent back as an Error with the message
                // text in place of a result.
                result = await InvokationScope.Run(invokeId, this, ct => Execute(cqTypeName, cq, ct)).ConfigureAwait(false);
                status = InvokeStatus.Success;
            }
            catch (Exception ex)
            {
                result = ex.GetFullMessage(_appConfig.IncludeStackTrace);
                status = InvokeStatus.Error;
            }

            await Report(() => _hubProxy.CallAsync(hub => hub.SignalInvokeFinished(invokeId, status, result))).ConfigureAwait(false);
        }

        private async Task<object> Execute(string cqTypeName, JToken cq, CancellationToken cancellationToken)
        {
            // The name must be a full type name. The first loaded assembly that holds a command or
            // query of that name wins, and anything else is refused.
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(cqTypeName ?? string.Empty))
                .FirstOrDefault(t => t != null && (typeof(ICommand).IsAssignableFrom(t) || QueryResultType(t) != null))
                ?? throw new ArgumentException($"Unknown command or query: {cqTypeName}");
            var commandOrQuery = (cq ?? new JObject()).ToObject(type);

            // A type that is both a command and a query runs as a command and returns null.
            if (commandOrQuery is ICommand command)
            {
                await _commandExecutor.Execute(command, cancellationToken).ConfigureAwait(false);
                return null;
            }

            // The result type is known only at run time, so the generic Execute is closed and
            // invoked by reflection, and Result is read the same way.
            var execute = typeof(IQueryExecutor).GetMethod(nameof(IQueryExecutor.Execute)).MakeGenericMethod(QueryResultType(type));
            var task = (Task)execute.Invoke(_queryExecutor, new[] { commandOrQuery, cancellationToken });
            await task.ConfigureAwait(false);
            return task.GetType().GetProperty("Result").GetValue(task);
        }

        private static Type QueryResultType(Type type)
        {
            return type.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IQuery<>))
                ?.GetGenericArguments()[0];
        }

        private async Task Report(Func<Task> hubCall)
        {
            try
            {
                await hubCall().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Calling the hub of {Url} failed: {ex.GetFullMessage(false)}");
            }
        }

        /// <summary>
        /// A connection that closes without Stop being called starts again after a pause.
        /// </summary>
        private void OnClosed()
        {
            if (!_stopRequested)
            {
                Trace.TraceWarning($"The connection to {Url} closed; reconnecting.");
                RestartAfterPause();
            }
        }

        private void RestartAfterPause()
        {
            // Exchange sets the flag and returns the old value in one step, so two failures close
            // together queue only one restart.
            if (_stopRequested || Interlocked.Exchange(ref _restartPending, 1) == 1)
                return;

            Task.Delay(_restartPause).ContinueWith(_ =>
            {
                // The flag is cleared before Start, so a failed Start can queue the next attempt.
                // Retries go on every 5 seconds until connected or stopped.
                Interlocked.Exchange(ref _restartPending, 0);
                // A connection that is no longer Disconnected was started by another path and is
                // left alone.
                if (!_stopRequested && _hubConnection.State == ConnectionState.Disconnected)
                    return Start();
                return Task.CompletedTask;
            }, TaskScheduler.Default);
        }

        public void Dispose()
        {
            // Stop comes first, so the Closed event raised while disposing does not queue a
            // restart.
            Stop();
            _subscription.Dispose();
            _disconnectMonitor.Dispose();
            _hubConnection.Dispose();
            // The web API client handed in is owned and disposed by this connection.
            Server.Dispose();
        }
    }
}
