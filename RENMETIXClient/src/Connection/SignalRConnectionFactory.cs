using RENMETIX.Client.Configuration;

namespace RENMETIX.Client.Connection
{
    public class SignalRConnectionFactory : ISignalRConnectionFactory
    {
        private readonly AppConfiguration _appConfig;
        private readonly IWebApiClientFactory _webApiClientFactory;
        private readonly ICommandExecutor _commandExecutor;
        private readonly IQueryExecutor _queryExecutor;

        public SignalRConnectionFactory(AppConfiguration appConfig, IWebApiClientFactory webApiClientFactory, ICommandExecutor commandExecutor, IQueryExecutor queryExecutor)
        {
            _appConfig = appConfig;
            _webApiClientFactory = webApiClientFactory;
            _commandExecutor = commandExecutor;
            _queryExecutor = queryExecutor;
        }

        /// <summary>
        /// Each connection gets its own web API client for the same URL and disposes it. The
        /// configuration and executors are shared by all connections.
        /// </summary>
        public ISignalRConnection CreateNew(string serverUrl, bool isMain = false)
        {
            return new SignalRConnection(serverUrl, isMain, _appConfig, _webApiClientFactory.CreateNew(serverUrl), _commandExecutor, _queryExecutor);
        }
    }
}
