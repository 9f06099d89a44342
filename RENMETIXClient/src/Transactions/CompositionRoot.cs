/*
 * Sets up command and query dispatch. An executor singleton is registered, handler implementations
 * are found by scanning assemblies, and each handler is wrapped in a null check and logging.
 */
using RENMETIX.Client.Transactions;
using SimpleInjector;
using System;
using System.Reflection;

namespace RENMETIX.Client.Transactions
{
    public static class CompositionRoot
    {
        public static void RegisterCommands(this Container container)
        {
            if (container is null)
                throw new ArgumentNullException("container");

            container.RegisterSingleton<ICommandExecutor, CommandExecutor>();

            // Only assemblies already loaded into the AppDomain at registration are scanned.
            // Handlers in assemblies loaded later are not registered.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            container.Register(typeof(ICommandHandler<>), assemblies);
            // SimpleInjector applies decorators in registration order, with later ones wrapping
            // earlier ones. The chain is therefore logger, then not-null check, then handler.
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(CommandNotNullDecorator<>), Lifestyle.Singleton);
            container.RegisterDecorator(typeof(ICommandHandler<>), typeof(CommandLoggerDecorator<>), Lifestyle.Singleton);
        }

        public static void RegisterQueries(this Container container)
        {
            if (container is null)
                throw new ArgumentNullException("container");

            container.RegisterSingleton<IQueryExecutor, QueryExecutor>();

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Query handlers are matched on both the query type and the result type.
            container.Register(typeof(IQueryHandler<,>), assemblies);
            // As with commands, the logger registered last ends up outermost, around the not-null
            // check.
            container.RegisterDecorator(typeof(IQueryHandler<,>), typeof(QueryNotNullDecorator<,>), Lifestyle.Singleton);
            container.RegisterDecorator(typeof(IQueryHandler<,>), typeof(QueryLoggerDecorator<,>), Lifestyle.Singleton);
        }
    }
}
