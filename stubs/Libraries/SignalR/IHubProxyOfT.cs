// Stand-in for an outside typed hub proxy library over Microsoft.AspNet.SignalR.Client (the real
// SignalR client package is used as it is); not the real library.
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Client
{
    /// <summary>
    /// A hub proxy typed by the hub's interface (calls to the server) and the client's interface
    /// (calls from the server).
    /// </summary>
    public interface IHubProxy<THub, TClient>
    {
        /// <summary>
        /// Invokes the hub method that the expression calls, such as hub => hub.Ping(), with the
        /// arguments the expression evaluates to.
        /// </summary>
        Task<TResult> CallAsync<TResult>(Expression<Func<THub, Task<TResult>>> call);

        Task CallAsync(Expression<Func<THub, Task>> call);

        /// <summary>
        /// Subscribes client to the server's calls of each TClient method, by method name. Disposing
        /// the result ends the subscriptions.
        /// </summary>
        IDisposable SubscribeOn(TClient client);
    }
}
