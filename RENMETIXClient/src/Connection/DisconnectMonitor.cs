/*
 * Watches a SignalR hub connection by pinging the hub every ten seconds and stopping the
 * connection when a ping returns false or throws. Start arms a one-shot timer, and the elapsed
 * handler re-arms it itself after a successful or skipped check. After a failure the timer stays
 * off until Start is called again.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNet.SignalR.Client;
using Timer = System.Timers.Timer;

namespace RENMETIX.Client.Connection
{
    internal class DisconnectMonitor : IDisposable
    {
        private readonly HubConnection _hubConnection;
        private readonly IHubProxy<IC3Hub, IC3Client> _hubProxy;
        /// <summary>
        /// Written by Stop and read by the elapsed handler, which runs on a timer thread.
        /// </summary>
        private volatile bool _stopRequested;
        private readonly Timer _timer = new Timer(10000);
        private bool _isDisposed;

        public DisconnectMonitor(HubConnection hubConnection, IHubProxy<IC3Hub, IC3Client> hubProxy)
        {
            _hubConnection = hubConnection;
            _hubProxy = hubProxy;
            _timer.Elapsed += OnTimerElapsed;
            // One-shot, so a slow ping cannot start an overlapping check. For example, a ping
            // taking 15 seconds delays the next check until it returns.
            _timer.AutoReset = false;
        }

        public void Start()
        {
            _stopRequested = false;
            _timer.Start();
        }

        private async void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            bool pingFailed = false;

            try
            {
                // While not connected no ping is sent and the check counts as passed, so polling
                // continues.
                if (_hubConnection.State == ConnectionState.Connected)
                {
                    if (! await _hubProxy.CallAsync<bool>(hub => hub.Ping()).ConfigureAwait(false))
                        pingFailed = true;
                }
            }
            catch (Exception)
            {
                pingFailed = true;
            }

            if (pingFailed)
            {
                Trace.TraceWarning("State is 'connected', but ping failed. Stopping the connection.");
                _hubConnection.Stop();
            }
            else
            {
                // Stop or Dispose can run while a ping is awaited; these flags keep the handler
                // from restarting the timer afterwards.
                if (!_stopRequested && !_isDisposed)
                    _timer.Start();
            }
        }

        public void Stop()
        {
            _stopRequested = true;
            _timer.Stop();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) return;

            if (disposing)
            {
                _timer.Dispose();
            }

            _isDisposed = true;
        }
    }
}
