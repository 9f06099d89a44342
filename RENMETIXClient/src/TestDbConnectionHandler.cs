/*
 * Tests a database connection by passing the command's connection string, provider string and
 * cancellation token to DatabaseHelper.TestConnection and returning its task.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client
{
    public class TestDbConnectionHandler : ICommandHandler<TestDbConnectionCommand>
    {
        public Task Handle(TestDbConnectionCommand command, CancellationToken cancellationToken)
        {
            return DatabaseHelper.TestConnection(command.ConnectionString, command.ProviderString, cancellationToken);
        }
    }
}
