/*
 * Registers the trace listener and the trace manager as singletons in the container.
 */
using SimpleInjector;
using System;

namespace RENMETIX.Client.Tracing
{
    public static class CompositionRoot
    {
        public static void RegisterTracing(this Container container)
        {
            if (container is null)
                throw new ArgumentNullException("container");

            container.RegisterSingleton<TraceListener>();
            container.RegisterSingleton<TraceManager>();
        }
    }
}
