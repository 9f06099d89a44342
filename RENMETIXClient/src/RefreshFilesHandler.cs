/*
 * Lists files on a network share and sends that list to the server for the command's file source.
 * The command's credentials open a network connection to the path, and the search runs while that
 * connection is held. The connection is disposed before the upload task starts.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Connection;

namespace RENMETIX.Client
{
    public class RefreshFilesHandler : ICommandHandler<RefreshFilesCommand>
    {
        private readonly IConnectionManager _connectionManager;

        public RefreshFilesHandler(IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        public Task Handle(RefreshFilesCommand command, CancellationToken cancellationToken)
        {
            System.Diagnostics.Trace.TraceInformation($"RefreshFiles started. FileSourceId: {command.FileSourceId} - Path: {command.Path} - SearchPattern: {command.SearchPattern}");

            FileSourceFileInfo[] result = null;

            var credentials = new NetworkCredential(command.UserName, command.Password, command.Domain);
            using (var conn = new NetworkConnection(command.Path, credentials))
                result = Utils.FileSearcher.GetAllFiles(command.Path, command.SearchPattern, command.ExcludePatterns, command.Recursive, command.ExcludeFolderPatterns);

            // The search ran synchronously, and the server call's task is returned unawaited as
            // the handler's result.
            return _connectionManager.Current.Server.RefreshFiles(command.FileSourceId, result, cancellationToken);
        }
    }
}
