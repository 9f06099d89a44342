// Stand-in for System.ServiceProcess.ServiceController: Windows' service control manager does
// not exist here and Mono's ExecuteCommand throws NotImplementedException. It sends the custom
// command to the stand-in service host (Topshelf.HostFactory) over the loopback port that the
// host writes to <service name>.port in the temp folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Topshelf;

namespace System.ServiceProcess
{
    public class ServiceController : IDisposable
    {
        private readonly string _serviceName;

        public ServiceController(string serviceName)
        {
            _serviceName = serviceName;
        }

        /// <summary>
        /// Throws InvalidOperationException when the service is not running, as on Windows.
        /// </summary>
        public void ExecuteCommand(int command)
        {
            try
            {
                var port = int.Parse(File.ReadAllText(ServiceControlChannel.PortFile(_serviceName)).Trim());
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    using (var writer = new StreamWriter(client.GetStream()))
                    {
                        writer.WriteLine(command);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is FormatException)
            {
                throw new InvalidOperationException($"Cannot send command {command} to service {_serviceName}: the service is not running.", ex);
            }
        }

        public void Dispose()
        {
        }
    }
}
