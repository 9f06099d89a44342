/*
 * Runs as a Windows service that logs its start and stop and reacts to two custom control codes.
 * Code 128 silently launches a setup executable from the configured temp folder. Code 129 runs a
 * restart script that sits next to the service binary. The Program class's Topshelf host creates
 * the single instance, calls Start and Stop, and forwards custom commands as their integer value.
 */
using SingleAppInstance;
using System;
using System.Diagnostics;
using Topshelf;
using System.IO;
using System.Threading;

namespace C3ClientAdminService
{
    /// <summary>
    /// Windows only passes custom control codes from 128 to 255 to a service, so RunUpdate is 128
    /// and RunRestart follows as 129.
    /// </summary>
    public enum CustomCommand { RunUpdate = 128, RunRestart }
    public class C3ClientAdminService
    {
        public static string ServiceName { get { return "C3ClientAdminSvc"; } }
        public void Start()
        {
            Trace.TraceInformation("C3ClientAdminService Started.");
            Trace.TraceInformation("The TempFolder is: " + Properties.Settings.Default.TempFolder);
        }
        public void Stop()
        {
            Trace.TraceInformation("C3ClientAdminService Stopped.");
        }
        public void OnCustomCommand(CustomCommand command)
        {
            switch (command)
            {
                case CustomCommand.RunUpdate:
                    // The path is combined first and then expanded, so a TempFolder holding
                    // environment variables also works; the default C:\Temp gives
                    // C:\Temp\C3ClientSvcSetup.exe.
                    var setupFullName = Environment.ExpandEnvironmentVariables(Path.Combine(Properties.Settings.Default.TempFolder, "C3ClientSvcSetup.exe"));
                    Trace.TraceInformation("Launching setup (" + setupFullName + ")");
                    using (Process process = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = setupFullName,
                            Arguments = "/S"
                        },
                        EnableRaisingEvents = true
                    })
                    {
                        // The handler fires on any exit of the setup while the Process object is
                        // still alive, which logs the warning.
                        process.Exited += (sender, e) =>
                        {
                            Trace.TraceWarning("Check For Update - Something went wrong! Setup exited without updating the client (the setup is probably not running in elevated user mode).");
                        };
                        process.Start();
                        // This blocks the command thread for 10 seconds before the using block
                        // disposes the Process, so the Exited handler is only seen inside that
                        // window.
                        Thread.Sleep(10000);
                    }
                    break;
                case CustomCommand.RunRestart:
                    // The script is found from the service's base directory rather than the
                    // current working directory.
                    string restartCommand = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RestartC3Client.cmd");
                    Process.Start(restartCommand);
                    break;
                // Any other code from the host is ignored.
                default:
                    break;
            }
        }
    }
}
