/*
 * Opens a listening connection to the command's server URL through the connection manager and
 * returns the StartNew task, so the handler completes when that task does.
 */
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Connection;

namespace RENMETIX.Client
{
    public class StartListeningHandler : ICommandHandler<StartListeningCommand>
    {
        private readonly IConnectionManager _connectionManager;

        public StartListeningHandler(IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        public Task Handle(StartListeningCommand command, CancellationToken cancellationToken)
        {
            return _connectionManager.StartNew(command.ServerUrl);
        }
    }
}
