/*
 * Tracks running invocations; cancels one by id, or all, optionally for one connection.
 */
using System;
using System.Threading.Tasks;

namespace RENMETIX.Client.Connection
{
    public interface IInvokationManager
    {
        bool HasRunningInvokations { get; }

        Task Cancel(Guid invokeId);

        void CancelAll(ISignalRConnection connection = null);
    }
}
