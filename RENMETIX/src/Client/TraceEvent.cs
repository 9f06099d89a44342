namespace RENMETIX.Client
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// A class that stores all the information about a trace event.
    /// </summary>
    public class TraceEvent
    {
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the event id.
        /// </summary>
        /// <value>
        /// The event id.
        /// </value>
        public int EventId { get; set; }

        /// <summary>
        /// Gets or sets the event type.
        /// </summary>
        /// <value>
        /// The event type.
        /// </value>
        public string EventType { get; set; }

        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>
        /// The time stamp.
        /// </value>
        public DateTimeOffset UtcDateTime { get; set; }

        /// <summary>
        /// Gets or sets the name of the machine.
        /// </summary>
        /// <value>
        /// The name of the machine.
        /// </value>
        public string MachineName { get; set; }

        /// <summary>
        /// Gets or sets the name of the application domain.
        /// </summary>
        /// <value>
        /// The name of the application domain.
        /// </value>
        public string AppDomainFriendlyName { get; set; }

        /// <summary>
        /// Gets or sets the process id.
        /// </summary>
        /// <value>
        /// The process id.
        /// </value>
        public int? ProcessId { get; set; }

        /// <summary>
        /// Gets or sets the thread id.
        /// </summary>
        /// <value>
        /// The thread id.
        /// </value>
        public string ThreadId { get; set; }

        /// <summary>
        /// Gets or sets the name of the thread.
        /// </summary>
        /// <value>
        /// The name of the thread.
        /// </value>
        public string ThreadName { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the activity id.
        /// </summary>
        /// <value>
        /// The activity id.
        /// </value>
        public Guid? ActivityId { get; set; }

        /// <summary>
        /// Gets or sets the related activity id.
        /// </summary>
        /// <value>
        /// The related activity id.
        /// </value>
        public Guid? RelatedActivityId { get; set; }

        /// <summary>
        /// Gets or sets the logical operation stack.
        /// </summary>
        /// <value>
        /// The logical operation stack.
        /// </value>
        public string LogicalOperationStack { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public string Data { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceEvent"/> class.
        /// </summary>
        public TraceEvent()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceEvent"/> class.
        /// </summary>
        /// <param name="eventCache">The event cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The id.</param>
        /// <param name="message">The message.</param>
        /// <param name="relatedActivityId">The related activity id.</param>
        /// <param name="data">The data.</param>
        public TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message, Guid? relatedActivityId, object[] data)
        {
            // EventType stores the enum name as text, so renaming a TraceEventType member would
            // change stored values.
            this.Source = source;
            this.EventId = id;
            this.EventType = eventType.ToString();

            // Without an event cache, time, thread and process are read directly here; in that
            // case the logical operation stack stays null.
            if (eventCache == null)
            {
                this.UtcDateTime = DateTimeOffset.UtcNow;
                this.ThreadId = Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture);
                // The Process handle is disposed at once; only its Id is kept.
                using (var process = Process.GetCurrentProcess())
                {
                    this.ProcessId = process.Id;
                }
            }
            else
            {
                // The cache's local time is converted so UtcDateTime always holds a UTC value.
                this.UtcDateTime = eventCache.DateTime.ToUniversalTime();
                this.ProcessId = eventCache.ProcessId;
                this.ThreadId = eventCache.ThreadId;
                // An empty stack leaves LogicalOperationStack null rather than an empty string.
                if (eventCache.LogicalOperationStack != null && eventCache.LogicalOperationStack.Count > 0)
                {
                    var stringBuilder = new StringBuilder();
                    // Operations are joined with ", " in enumeration order, e.g. two ids give
                    // "a, b".
                    foreach (var operationId in eventCache.LogicalOperationStack)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(", ");
                        }

                        stringBuilder.Append(operationId);
                    }

                    this.LogicalOperationStack = stringBuilder.ToString();
                }
            }

            this.MachineName = Environment.MachineName;
            this.AppDomainFriendlyName = AppDomain.CurrentDomain.FriendlyName;
            // A thread without a name falls back to its thread id, so ThreadName is never null.
            this.ThreadName = Thread.CurrentThread.Name ?? this.ThreadId;

            // Truncate message string to 4000 characters
            var maxMessageLength = 4000;
            if (message != null && message.Length > maxMessageLength)
            {
                // The cut keeps 3997 characters and appends "...", so a 5000-character message
                // becomes exactly 4000 characters long.
                message = message.Substring(0, maxMessageLength - "...".Length) + "...";
            }

            this.Message = message;

            // An empty activity id is left as null instead of being stored as an all-zero Guid.
            if (Trace.CorrelationManager.ActivityId != Guid.Empty)
            {
                this.ActivityId = Trace.CorrelationManager.ActivityId;
            }

            this.RelatedActivityId = relatedActivityId;

            // A null data array leaves Data null, while an empty array gives an empty string.
            if (data != null)
            {
                var stringBuilder = new StringBuilder();
                for (var i = 0; i < data.Length; i++)
                {
                    if (i != 0)
                    {
                        stringBuilder.Append(", ");
                    }

                    // Null items add nothing but keep their separator, so [1, null, 2] becomes
                    // "1, , 2".
                    if (data[i] != null)
                    {
                        stringBuilder.Append(data[i]);
                    }
                }

                this.Data = stringBuilder.ToString();
            }
        }
    }
}
