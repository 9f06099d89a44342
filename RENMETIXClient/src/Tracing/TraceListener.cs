/*
 * Trace listener that sends trace events to the server in batches instead of one at a time. Each
 * trace call is wrapped as a TraceEvent and posted to a timed buffer block. The buffer hands
 * groups of events to the main connection's server for upload.
 */
using RENMETIX.Client.Connection;
using Essential.Diagnostics;
using System;
using System.Diagnostics;

namespace RENMETIX.Client.Tracing
{
    public class TraceListener : TraceListenerBase
    {
        private TimedBufferBlock<TraceEvent> _traceBlock;

        public TraceListener(IConnectionManager connectionManager)
        {
            // The lambda reads connectionManager.Main on each upload, not once here, so it uses
            // whichever main connection is current then.
            _traceBlock = new TimedBufferBlock<TraceEvent>(
                events => connectionManager.Main.Server.UploadTraceEvents(events),
                3000,
                3000);
        }

        /// <summary>
        /// Reporting thread safety lets the tracing system call WriteTrace without taking its
        /// global lock. Concurrent posts go into the buffer.
        /// </summary>
        public override bool IsThreadSafe
        {
            get { return true; }
        }

        protected override void WriteTrace(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message, Guid? relatedActivityId, object[] data)
        {
            _traceBlock.Post(new TraceEvent(eventCache, source, eventType, id, message, relatedActivityId, data));
        }

        public override void Close()
        {
            if (_traceBlock != null)
            {
                // Complete runs before Dispose, and the field is set to null afterwards. A second
                // Close or Dispose then skips this block.
                _traceBlock.Complete();
                _traceBlock.Dispose();
                _traceBlock = null;
            }

            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing routes through Close, so buffer shutdown happens on both paths.
                Close();
            }
            base.Dispose(disposing);
        }
    }
}
