/*
 * A disposable connection to one server URL that can be started and stopped, exposes its web API
 * client and reports command status.
 */
using System;
using System.Threading.Tasks;

namespace RENMETIX.Client.Connection
{
    public interface ISignalRConnection : IDisposable
    {
        string Url { get; }

        IWebApiClient Server { get; }

        bool IsConnected { get; }

        Task Start(bool throwException = false);

        void Stop();

        // convenience / ease of use
        void ReportBack(ICommand command, string status);
    }
}
