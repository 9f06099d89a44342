/*
 * Reports the TraceLevel of the TraceManager given to the constructor, read at the moment Handle
 * runs. The query's contents are not used, and the value comes back in a completed task.
 */
using RENMETIX.Client.Tracing;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client
{
    public class TraceLevelHandler : IQueryHandler<TraceLevelQuery, TraceLevel>
    {
        private readonly TraceManager _traceManager;

        public TraceLevelHandler(TraceManager traceManager)
        {
            _traceManager = traceManager;
        }

        public Task<TraceLevel> Handle(TraceLevelQuery query, CancellationToken cancellationToken)
        {
            return Task.FromResult(_traceManager.TraceLevel);
        }
    }
}
