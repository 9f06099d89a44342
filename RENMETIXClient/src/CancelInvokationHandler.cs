/*
 * Handles a cancel command through the shared invocation manager: a default InvokeId cancels every
 * tracked invocation, and any other value cancels only that one.
 */
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Connection;

namespace RENMETIX.Client
{
    public class CancelInvokationHandler : ICommandHandler<CancelInvokationCommand>
    {
        private readonly IInvokationManager _invokationManager;

        public CancelInvokationHandler(IInvokationManager invokationManager)
        {
            _invokationManager = invokationManager;
        }

        public async Task Handle(CancelInvokationCommand command, CancellationToken cancellationToken)
        {
            // The default id works as a wildcard; CancelAll is called without awaiting, while the
            // single-id Cancel is awaited.
            if (command.InvokeId == default)
            {
                _invokationManager.CancelAll();
            }
            else
            {
                await _invokationManager.Cancel(command.InvokeId).ConfigureAwait(false);
            }
        }
    }
}
