// Stand-in for an outside typed hub proxy library over Microsoft.AspNet.SignalR.Client (the real
// SignalR client package is used as it is); not the real library.
namespace Microsoft.AspNet.SignalR.Client
{
    public static class TypedHubProxyExtensions
    {
        /// <summary>
        /// Like HubConnection.CreateHubProxy(hubName), it must be called before the connection
        /// starts.
        /// </summary>
        public static IHubProxy<THub, TClient> CreateHubProxy<THub, TClient>(this HubConnection hubConnection, string hubName)
        {
            return new TypedHubProxy<THub, TClient>(hubConnection.CreateHubProxy(hubName));
        }
    }
}
