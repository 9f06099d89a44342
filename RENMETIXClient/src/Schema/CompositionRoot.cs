/*
 * Registers the schema services in a SimpleInjector container.
 */
using SimpleInjector;
using System;

namespace RENMETIX.Client.Schema
{
    public static class CompositionRoot
    {
        public static void RegisterSchema(this Container container)
        {
            if (container is null)
                throw new ArgumentNullException("container");

            // Only the memory cache is a singleton, so every transient FileSchemaCache and
            // SchemaService shares one in-process set of schemas.
            container.RegisterSingleton<MemorySchemaCache>();
            container.Register<FileSchemaCache>();
            container.Register<ISchemaService, SchemaService>();
            container.Register<ISchemaReader, DatabaseSchemaReader>();
        }
    }
}
