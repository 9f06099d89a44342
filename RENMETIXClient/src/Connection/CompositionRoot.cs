/*
 * Registers the client's connection services in a SimpleInjector container as singletons, so every
 * resolution of these four interfaces within that container shares a single instance.
 */
using SimpleInjector;
using System;

namespace RENMETIX.Client.Connection
{
    public static class CompositionRoot
    {
        public static void RegisterConnection(this Container container)
        {
            // A null container is rejected before any registration is attempted.
            if (container is null)
                throw new ArgumentNullException("container");

            container.RegisterSingleton<ISignalRConnectionFactory, SignalRConnectionFactory>();
            container.RegisterSingleton<IWebApiClientFactory, WebApiClientFactory>();
            container.RegisterSingleton<IConnectionManager, ConnectionManager>();
            container.RegisterSingleton<IInvokationManager, InvokationManager>();
        }
    }
}
