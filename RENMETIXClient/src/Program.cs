using RENMETIX.Client.Configuration;
using RENMETIX.Client.Connection;
using RENMETIX.Client.Schema;
using RENMETIX.Client.Tracing;
using RENMETIX.Client.Transactions;
using SimpleInjector;
using Topshelf;

namespace RENMETIX.Client
{
    public static class Program
    {
        public const string ServiceName = "C3ClientSvc";

        /// <summary>
        /// Runs the client as the service C3ClientSvc: started, it connects to its main server;
        /// stopped, it stops all connections.
        /// </summary>
        public static void Main()
        {
            // The container lives until HostFactory.Run returns, which is after the service has
            // stopped, so the connection manager stays resolvable while the service runs.
            using (var container = CreateContainer(new AppSettingsConfigurationReader()))
            {
                HostFactory.Run(x =>
                {
                    x.Service<IConnectionManager>(sc =>
                    {
                        // The service instance is resolved from the container instead of being
                        // built here, so it gets the dependencies registered below.
                        sc.ConstructUsing(() => container.GetInstance<IConnectionManager>());
                        sc.WhenStarted(cm => cm.StartMain());
                        sc.WhenStopped(cm => cm.StopAll());
                    });
                    x.RunAsLocalSystem();
                    x.SetDescription("VelviDor Cloud Connector Client Service");
                    x.SetDisplayName("C3 Client Service");
                    x.SetServiceName(ServiceName);
                    // The service starts automatically, but only after the other automatic
                    // services have started.
                    x.StartAutomaticallyDelayed();
                });
            }
        }

        /// <summary>
        /// Builds the container as the CompositionRoot classes expect it.
        /// </summary>
        public static Container CreateContainer(IConfigurationReader configurationReader)
        {
            // Every registration happens before the first GetInstance call, because Simple
            // Injector locks the container at the first resolve and refuses later registrations.
            var container = new Container();
            container.RegisterInstance(configurationReader);
            container.RegisterConfiguration();
            container.RegisterTracing();
            container.RegisterConnection();
            container.RegisterSchema();
            container.RegisterCommands();
            container.RegisterQueries();
            return container;
        }
    }
}
