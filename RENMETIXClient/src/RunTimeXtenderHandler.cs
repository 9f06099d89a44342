/*
 * Forwards the command's version, project and package names to TxRunner.Run with an empty first
 * argument and the cancellation token, returning its task.
 */
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.TimeXtender;

namespace RENMETIX.Client
{
    public class RunTimeXtenderHandler : ICommandHandler<RunTimeXtenderCommand>
    {
        public Task Handle(RunTimeXtenderCommand command, CancellationToken cancellationToken)
        {
            return TxRunner.Run("", command.TxVersion, command.ProjectName, command.PackageName, cancellationToken: cancellationToken);
        }
    }
}
