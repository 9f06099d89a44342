using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client
{
    /// <summary>
    /// Collects posted items and hands them to the action as one batch every interval
    /// milliseconds, one batch at a time. A failed send is dropped without writing to Trace, since
    /// the trace listener itself sends through this block.
    /// </summary>
    public sealed class TimedBufferBlock<T> : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Func<IEnumerable<T>, Task> _action;
        private readonly int _timeout;
        private readonly Timer _timer;
        private List<T> _items = new List<T>();
        private Task _sending = Task.CompletedTask;

        public TimedBufferBlock(Func<IEnumerable<T>, Task> action, int interval, int timeout)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _timeout = timeout;
            _timer = new Timer(_ => Flush(), null, interval, interval);
        }

        public void Post(T item)
        {
            lock (_lock)
                _items.Add(item);
        }

        /// <summary>
        /// Stops the timer, sends what is left and waits for it at most timeout milliseconds.
        /// </summary>
        public void Complete()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            Flush().Wait(_timeout);
        }

        private Task Flush()
        {
            lock (_lock)
            {
                if (_items.Count > 0)
                {
                    var batch = _items;
                    _items = new List<T>();
                    _sending = _sending.ContinueWith(_ => Send(batch), TaskScheduler.Default).Unwrap();
                }

                return _sending;
            }
        }

        private async Task Send(List<T> batch)
        {
            try
            {
                await _action(batch).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Dropped: tracing the failure would post to the trace listener's own block.
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
