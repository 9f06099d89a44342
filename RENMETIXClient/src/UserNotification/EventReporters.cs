using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RENMETIX.Client.UserNotification
{
    /// <summary>
    /// Sends reported upload events to the server in batches; Dispose sends what is left.
    /// </summary>
    public abstract class EventReporter<TEvent> : IDisposable
    {
        private readonly TimedBufferBlock<TEvent> _block;

        protected EventReporter(Func<IEnumerable<TEvent>, Task> send)
        {
            // A batch is sent every 1000 ms, and Dispose waits at most 10000 ms for the last one.
            _block = new TimedBufferBlock<TEvent>(send, 1000, 10000);
        }

        public void Report(TEvent uploadEvent)
        {
            // Report never waits for sending, because it only adds the event under a lock.
            _block.Post(uploadEvent);
        }

        public void Dispose()
        {
            // Complete has to come first: after Dispose, the timer's Change throws
            // ObjectDisposedException and the remaining events are never sent.
            _block.Complete();
            _block.Dispose();
        }
    }

    public sealed class UploadDataEventReporter : EventReporter<UploadDataEvent>
    {
        public UploadDataEventReporter(Func<IEnumerable<UploadDataEvent>, Task> send)
            : base(send)
        {
        }
    }

    public sealed class UploadFileEventReporter : EventReporter<UploadFileEvent>
    {
        public UploadFileEventReporter(Func<IEnumerable<UploadFileEvent>, Task> send)
            : base(send)
        {
        }
    }
}
