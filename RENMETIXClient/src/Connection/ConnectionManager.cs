using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RENMETIX.Client.Configuration;

namespace RENMETIX.Client.Connection
{
    /// <summary>
    /// The main connection to AppConfiguration.ServerUrl, created on first use, and the extra
    /// connections started by StartListeningCommand, keyed by their URL.
    /// </summary>
    public sealed class ConnectionManager : IConnectionManager
    {
        private readonly ISignalRConnectionFactory _connectionFactory;
        private readonly Lazy<ISignalRConnection> _main;
        private readonly ConcurrentDictionary<string, ISignalRConnection> _connections =
            new ConcurrentDictionary<string, ISignalRConnection>(StringComparer.OrdinalIgnoreCase);

        public ConnectionManager(ISignalRConnectionFactory connectionFactory, AppConfiguration appConfig)
        {
            _connectionFactory = connectionFactory;
            _main = new Lazy<ISignalRConnection>(() => connectionFactory.CreateNew(appConfig.ServerUrl, true));
        }

        public ISignalRConnection Main => _main.Value;

        /// <summary>
        /// The connection that the running command or query came on, else Main.
        /// </summary>
        public ISignalRConnection Current => InvokationScope.Current?.Connection ?? Main;

        public IEnumerable<ServerConnection> GetConnections()
        {
            return new[] { Main }.Concat(_connections.Values)
                .Select(c => new ServerConnection { Url = c.Url, IsMain = c == Main, IsConnected = c.IsConnected })
                .ToList();
        }

        public Task StartMain()
        {
            return Main.Start();
        }

        /// <summary>
        /// A failure to connect is thrown to the caller; the connection stays and keeps trying.
        /// </summary>
        public Task StartNew(string serverUrl)
        {
            if (serverUrl == null)
                throw new ArgumentNullException(nameof(serverUrl));

            return _connections.GetOrAdd(serverUrl, url => _connectionFactory.CreateNew(url)).Start(true);
        }

        public void StopAndRemove(string serverUrl)
        {
            if (serverUrl != null && _connections.TryRemove(serverUrl, out var connection))
            {
                connection.Stop();
                connection.Dispose();
            }
        }

        public void StopAll()
        {
            if (_main.IsValueCreated)
                Main.Stop();

            foreach (var connection in _connections.Values)
                connection.Stop();
        }

        public void Dispose()
        {
            foreach (var url in _connections.Keys.ToList())
                StopAndRemove(url);

            if (_main.IsValueCreated)
                Main.Dispose();
        }
    }
}
