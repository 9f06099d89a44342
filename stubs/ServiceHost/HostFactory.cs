// Stand-in for Topshelf (not served by any registry here) and for Windows' service control
// manager, which does not exist under Mono: HostFactory.Run runs the service as a console program
// and takes custom commands from ServiceController.ExecuteCommand over a loopback TCP port.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Topshelf
{
    public static class HostFactory
    {
        /// <summary>
        /// Builds the service, calls WhenStarted, hands each custom command to the
        /// WhenCustomCommandReceived callback until Ctrl+C or the end of standard input, then calls
        /// WhenStopped. The port that takes the commands is written to
        /// &lt;service name&gt;.port in the temp folder while the service runs.
        /// </summary>
        public static void Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            var service = configurator.ServiceHandle;
            if (service == null)
                throw new InvalidOperationException("No service is configured.");

            Console.WriteLine($"Service {configurator.ServiceName} ({configurator.DisplayName}): {configurator.Description}");
            Console.WriteLine($"Install settings: account {configurator.Account}, delayed start {configurator.DelayedStart}, recovery {configurator.Recovery}");

            var stopped = new ManualResetEventSlim();
            ConsoleCancelEventHandler onCancel = (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            Console.CancelKeyPress += onCancel;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            var portFile = ServiceControlChannel.PortFile(configurator.ServiceName);
            try
            {
                service.Create();
                listener.Start();
                File.WriteAllText(portFile, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
                Invoke(service.Start);
                new Thread(() => ReceiveCommands(listener, service)) { IsBackground = true }.Start();
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }

                    stopped.Set();
                }) { IsBackground = true }.Start();

                stopped.Wait();
            }
            finally
            {
                Console.CancelKeyPress -= onCancel;
                File.Delete(portFile);
                listener.Stop();
                Invoke(service.Stop);
            }
        }

        private static void ReceiveCommands(TcpListener listener, IServiceHandle service)
        {
            while (true)
            {
                string line;
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    {
                        line = reader.ReadLine();
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                if (int.TryParse(line, out var command))
                {
                    Trace.TraceInformation($"Custom command {command} received.");
                    Invoke(() => service.CustomCommand(command));
                }
            }
        }

        /// <summary>
        /// An exception thrown by a callback is traced and the host goes on, as Windows' service
        /// host does.
        /// </summary>
        private static void Invoke(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Trace.TraceError("The service failed: " + ex);
            }
        }
    }

    internal static class ServiceControlChannel
    {
        public static string PortFile(string serviceName) => Path.Combine(Path.GetTempPath(), serviceName + ".port");
    }
}
