using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Connection
{
    /// <summary>
    /// One running invocation of a command or query sent by a server: its id, the connection it
    /// came on, its cancellation and its task. Current gives the invocation the calling code runs
    /// in, flowing through async calls.
    /// </summary>
    public sealed class InvokationScope
    {
        private static readonly ConcurrentDictionary<Guid, InvokationScope> _running = new ConcurrentDictionary<Guid, InvokationScope>();
        private static readonly AsyncLocal<InvokationScope> _current = new AsyncLocal<InvokationScope>();
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private InvokationScope(Guid invokeId, ISignalRConnection connection)
        {
            InvokeId = invokeId;
            Connection = connection;
        }

        public static InvokationScope Current => _current.Value;

        public static bool HasRunningInvokations => !_running.IsEmpty;

        public Guid InvokeId { get; }

        public ISignalRConnection Connection { get; }

        public Task Task { get; private set; }

        /// <summary>
        /// Runs the action on the thread pool inside a new scope, side by side with the other
        /// invocations; the scope is removed when the action has ended.
        /// </summary>
        public static Task<TResult> Run<TResult>(Guid invokeId, ISignalRConnection connection, Func<CancellationToken, Task<TResult>> action)
        {
            var scope = new InvokationScope(invokeId, connection);
            if (!_running.TryAdd(invokeId, scope))
                throw new InvalidOperationException($"Invocation {invokeId} is already running.");

            var task = Task.Run(async () =>
            {
                _current.Value = scope;
                try
                {
                    return await action(scope._cancellationTokenSource.Token).ConfigureAwait(false);
                }
                finally
                {
                    _running.TryRemove(invokeId, out _);
                }
            });
            scope.Task = task;
            return task;
        }

        /// <summary>
        /// Cancels one invocation; the task ends when the invocation has ended.
        /// </summary>
        public static Task Cancel(Guid invokeId)
        {
            if (!_running.TryGetValue(invokeId, out var scope))
                return Task.CompletedTask;

            scope._cancellationTokenSource.Cancel();
            return scope.Task.ContinueWith(_ => { }, TaskScheduler.Default);
        }

        /// <summary>
        /// Cancels the invocations that came on the connection, or all when it is null.
        /// </summary>
        public static void CancelAll(ISignalRConnection connection = null)
        {
            foreach (var scope in _running.Values.Where(s => connection == null || s.Connection == connection))
                scope._cancellationTokenSource.Cancel();
        }
    }
}
