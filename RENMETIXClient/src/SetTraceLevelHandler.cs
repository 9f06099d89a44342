/*
 * Sets the trace level on the injected TraceManager instance, so the new level applies wherever
 * that shared instance is used. Nothing is awaited.
 */
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Tracing;

namespace RENMETIX.Client
{
    public class SetTraceLevelHandler : ICommandHandler<SetTraceLevelCommand>
    {
        private readonly TraceManager _traceManager;

        public SetTraceLevelHandler(TraceManager traceManager)
        {
            _traceManager = traceManager;
        }
        public Task Handle(SetTraceLevelCommand command, CancellationToken cancellationToken)
        {
            _traceManager.TraceLevel = command.TraceLevel;
            return Task.CompletedTask;
        }
    }
}
