/*
 * Answers a ServerConnectionsQuery with whatever the injected connection manager returns from
 * GetConnections, without reading the query. The work runs synchronously, and the result is
 * wrapped in an already completed task.
 */
using RENMETIX.Client.Connection;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client
{
    public class ServerConnectionsHandler : IQueryHandler<ServerConnectionsQuery, IEnumerable<ServerConnection>>
    {
        private readonly IConnectionManager _connectionManager;

        public ServerConnectionsHandler(IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        public Task<IEnumerable<ServerConnection>> Handle(ServerConnectionsQuery query, CancellationToken cancellationToken)
        {
            return Task.FromResult(_connectionManager.GetConnections());
        }
    }
}
