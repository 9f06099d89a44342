/*
 * Switches tracing for one listener on and off through a single TraceLevel property. A level other
 * than Off gives the listener an EventTypeFilter for that level and adds it to the process-wide
 * Trace.Listeners collection, while Off removes it. Each non-Off set restarts a one-hour one-shot
 * timer that calls StopTracing, so tracing ends unless the level is set again.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace RENMETIX.Client.Tracing
{
    public class TraceManager : IDisposable
    {
        private const int _stopTracingTimeout = 3600 * 1000; // 1 hour in milliseconds
        private Timer? _stopTracingTimer;
        private readonly TraceListener _listener;

        public TraceManager(TraceListener listener) => _listener = listener;

        public TraceLevel TraceLevel
        {
            get
            {
                // The level is derived, not stored: Off when the listener is unregistered, Verbose
                // when it has no filter, and Off for any filter type other than EventTypeFilter.
                return IsTracing
                    ? (_listener.Filter != null
                        ? _listener.Filter is EventTypeFilter eventTypeFilter
                            ? ConvertToTraceLevel(eventTypeFilter.EventType)
                            : TraceLevel.Off
                        : TraceLevel.Verbose)
                    : TraceLevel.Off;
            }

            set
            {
                if (value == TraceLevel.Off)
                {
                    StopTracing();
                }
                else
                {
                    StartTracing(value);
                }
            }
        }

        /// <summary>
        /// Membership in the shared collection is the only on/off state, so removal of the listener
        /// by other code also reads as Off.
        /// </summary>
        private bool IsTracing => Trace.Listeners.Contains(_listener);

        private void StartTracing(TraceLevel traceLevel)
        {
            ResetStopTracingTimer();

            // Setting the filter before the add means the listener never sees unfiltered events;
            // it is replaced on every call, even while already tracing.
            _listener.Filter = new EventTypeFilter(ConvertToSourceLevels(traceLevel));

            if (!IsTracing)
            {
                Trace.Listeners.Add(_listener);
            }
        }

        private void StopTracing()
        {
            CancelStopTracingTimer();

            if (IsTracing)
            {
                Trace.Listeners.Remove(_listener);
            }
        }

        private void ResetStopTracingTimer()
        {
            // This constructor leaves the timer stopped until Change gives it a due time.
            _stopTracingTimer ??= new Timer(_ => StopTracing());

            // No period, so it fires once; each call pushes the deadline back a full hour.
            _ = _stopTracingTimer.Change(_stopTracingTimeout, Timeout.Infinite);
        }

        private void CancelStopTracingTimer() => _stopTracingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        
        /// <summary>
        /// Exact value matches, so any other combined flags give Off; All round-trips to Verbose.
        /// </summary>
        private static TraceLevel ConvertToTraceLevel(SourceLevels? sourceLevels) =>
            sourceLevels switch
            {
                SourceLevels.Error or SourceLevels.Critical => TraceLevel.Error,
                SourceLevels.Warning => TraceLevel.Warning,
                SourceLevels.Information => TraceLevel.Info,
                SourceLevels.Verbose or SourceLevels.All => TraceLevel.Verbose,
                _ => TraceLevel.Off
            };

        private static SourceLevels ConvertToSourceLevels(TraceLevel traceLevel) =>
            traceLevel switch
            {
                TraceLevel.Error => SourceLevels.Error,
                TraceLevel.Warning => SourceLevels.Warning,
                TraceLevel.Info => SourceLevels.Information,
                TraceLevel.Verbose => SourceLevels.All,
                TraceLevel.Off => SourceLevels.Off,
                _ => SourceLevels.Off
            };

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _stopTracingTimer != null)
            {
                _stopTracingTimer.Dispose();
                _stopTracingTimer = null;
            }
        }
    }
}
