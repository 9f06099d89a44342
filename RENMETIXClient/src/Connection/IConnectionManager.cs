/*
 * Manages server connections: a main one, others started and removed by URL, a current one, and a
 * way to stop all of them at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RENMETIX.Client.Connection
{
    public interface IConnectionManager : IDisposable
    {
        ISignalRConnection Main { get; }

        ISignalRConnection Current { get; }

        IEnumerable<ServerConnection> GetConnections();

        Task StartMain();

        Task StartNew(string serverUrl);

        void StopAndRemove(string serverUrl);

        void StopAll();
    }
}
