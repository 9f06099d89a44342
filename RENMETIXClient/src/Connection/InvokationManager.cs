/*
 * Forwards cancellation and running-state queries to the static InvokationScope so callers can
 * reach them through IInvokationManager.
 */
using System;
using System.Threading.Tasks;

namespace RENMETIX.Client.Connection
{
    public class InvokationManager : IInvokationManager
    {
        public Task Cancel(Guid invokeId)
        {
            return InvokationScope.Cancel(invokeId);
        }

        public void CancelAll(ISignalRConnection connection = null)
        {
            InvokationScope.CancelAll(connection);
        }

        public bool HasRunningInvokations => InvokationScope.HasRunningInvokations;
    }
}
