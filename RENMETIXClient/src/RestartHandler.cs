/*
 * Restarts the client by first reporting a status message over the current connection and then
 * sending the RunRestart custom command to the admin Windows service.
 */
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Connection;
using C3ClientAdminService;

namespace RENMETIX.Client
{
    public class RestartHandler : ICommandHandler<RestartCommand>
    {
        private readonly IConnectionManager _connectionManager;

        public RestartHandler(IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        public Task Handle(RestartCommand command, CancellationToken cancellationToken)
        {
            _connectionManager.Current.ReportBack(command, "Restarting Service...");

            using (var sc = new ServiceController(C3ClientAdminService.C3ClientAdminService.ServiceName))
                sc.ExecuteCommand((int)CustomCommand.RunRestart);

            // The service signal is sent synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
