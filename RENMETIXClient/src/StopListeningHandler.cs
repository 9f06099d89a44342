/*
 * Stops and removes the connection for the command's server URL through the connection manager.
 * The call is synchronous, so the handler returns an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Connection;

namespace RENMETIX.Client
{
    public class StopListeningHandler : ICommandHandler<StopListeningCommand>
    {
        private readonly IConnectionManager _connectionManager;

        public StopListeningHandler(IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        public Task Handle(StopListeningCommand command, CancellationToken cancellationToken)
        {
            _connectionManager.StopAndRemove(command.ServerUrl);
            return Task.CompletedTask;
        }
    }
}
