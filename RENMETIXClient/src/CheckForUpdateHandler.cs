/*
 * Checks the server for a newer client build and, if there is one, downloads its setup and hands
 * control to the admin Windows service. The server reply supplies a version string and a file
 * reference, which are compared with the local version. Each outcome is reported back over the
 * current connection.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Configuration;
using RENMETIX.Client.Connection;
using C3ClientAdminService;

namespace RENMETIX.Client
{
    public class CheckForUpdateHandler : ICommandHandler<CheckForUpdateCommand>
    {
        private readonly AppConfiguration    _appConfig;
        private readonly IConnectionManager  _connectionManager;

        public CheckForUpdateHandler(AppConfiguration appConfig, IConnectionManager connectionManager)
        {
            _appConfig = appConfig;
            _connectionManager = connectionManager;
        }

        public async Task Handle(CheckForUpdateCommand command, CancellationToken cancellationToken)
        {
            var versionInfo = await _connectionManager.Current.Server.UpdateCheck(cancellationToken).ConfigureAwait(false);

            // A null reply is treated as an error rather than as "no update", so the command fails
            // instead of reporting success.
            if(versionInfo == null)
                throw new ApplicationException("UpdateCheck returned no data!");

            var myVersion   = FileVersion.MyVersion;
            var message     =
                $"My version: {myVersion}, Update version: {versionInfo.Version}";

            if (new Version(versionInfo.Version) <= myVersion)
            {
                _connectionManager.Current.ReportBack(command, $"{message} ==> Already on latest version!");
                return;
            }

            _connectionManager.Current.ReportBack(command, $"{message} ==> Update is newer, downloading setup ({versionInfo.File})");

            // The setup is always saved under one fixed name in the configured temp folder.
            var setupFile = Path.Combine(_appConfig.TempFolder, "C3ClientSvcSetup.exe");
            await _connectionManager.Current.Server.DownloadFile(versionInfo.File, setupFile, cancellationToken).ConfigureAwait(false);
            _connectionManager.Current.ReportBack(command, $"Launching setup ({setupFile})");
            // The RunUpdate custom command is sent only after the awaited download has finished,
            // so the file exists at that path when the service is signalled.
            using (var sc = new ServiceController(C3ClientAdminService.C3ClientAdminService.ServiceName))
                sc.ExecuteCommand((int)CustomCommand.RunUpdate);
        }
       
    }
}
