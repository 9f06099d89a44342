/*
 * Extension method that registers AppConfiguration as one container-wide instance, throwing on a
 * null container before registering anything.
 */
using SimpleInjector;
using System;

namespace RENMETIX.Client.Configuration
{
    public static class CompositionRoot
    {
        public static void RegisterConfiguration(this Container container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            container.RegisterSingleton<AppConfiguration>();
        }
    }
}
