using RENMETIX.Client.Configuration;
using SimpleInjector;
using System.Collections.Concurrent;

namespace RENMETIX.Client.Connection
{
    /// <summary>
    /// Creates a client object for the web API of the given server.
    /// </summary>
    public interface IWebApiClientFactory
    {
        /// <summary>
        /// Pass the base URL of the server whose web API the client should call.
        /// </summary>
        IWebApiClient CreateNew(string serverUrl);
    }
}
