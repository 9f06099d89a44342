/*
 * Main hosts the admin service through Topshelf, which runs it as a Windows service named by
 * ServiceName under LocalSystem with delayed automatic start. The host runs inside a
 * single-instance scope. If another instance already holds the scope, AppAlreadyRunningException
 * is logged and the process ends without hosting.
 */
using Topshelf;
using System.Diagnostics;
using SingleAppInstance;
using System.IO;

namespace C3ClientAdminService
{
    class Program
    {
        static void Main()
        {
            try
            {
                // The scope is held for as long as HostFactory.Run blocks and is released by the
                // using block when it returns.
                using (SingleAppInstanceScope.Create())
                {
                    HostFactory.Run(x =>
                    {
                        x.Service<C3ClientAdminService>(sc =>
                        {
                            sc.ConstructUsing(() => new C3ClientAdminService());
                            sc.WhenStarted(c => c.Start());
                            sc.WhenStopped(c => c.Stop());
                            // Topshelf supplies the command as an int; values outside the enum
                            // still cast and fall into the default case.
                            sc.WhenCustomCommandReceived((c, h, cmd) => c.OnCustomCommand((CustomCommand)cmd));
                        });
                        x.RunAsLocalSystem();
                        x.SetDescription("VelviDor Cloud Connector Client Admin Service");
                        x.SetDisplayName("C3 Client Admin Service");
                        x.SetServiceName(C3ClientAdminService.ServiceName);
                        x.StartAutomaticallyDelayed();
                        // The two RestartService entries cover the first and second failures, each
                        // restarting after 2 minutes, and OnCrashOnly limits these actions to
                        // crashes.
                        x.EnableServiceRecovery(r =>
                        {
                            r.RestartService(2);
                            r.RestartService(2);
                            r.OnCrashOnly();
                        });
                    });
                }
            }
            catch (AppAlreadyRunningException)
            {
                Trace.TraceError("Another C3ClientAdminService is already running! Stopping the process...");
            }
        }
    }
}
