// Stand-in for the outside library Essential.Diagnostics (TraceListenerBase); not the real library.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Essential.Diagnostics
{
    /// <summary>
    /// A trace listener that applies its Filter to every call and hands each event that passes to
    /// WriteTrace. Plain Write and WriteLine calls become Verbose events, one per call, with the
    /// application domain's name as source, as Trace.TraceInformation gives.
    /// </summary>
    public abstract class TraceListenerBase : TraceListener
    {
        public override void Write(string message) =>
            Forward(new TraceEventCache(), AppDomain.CurrentDomain.FriendlyName, TraceEventType.Verbose, 0, message, null, null);

        public override void WriteLine(string message) => Write(message);

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) =>
            Forward(eventCache, source, eventType, id, message, null, null);

        /// <summary>
        /// Without arguments the format is the message as it is, braces and all.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args) =>
            Forward(eventCache, source, eventType, id, args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args), null, null);

        /// <summary>
        /// Receives each event that passed the filter.
        /// </summary>
        protected abstract void WriteTrace(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message, Guid? relatedActivityId, object[] data);

        private void Forward(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message, Guid? relatedActivityId, object[] data)
        {
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, data))
            {
                WriteTrace(eventCache, source, eventType, id, message, relatedActivityId, data);
            }
        }
    }
}
