/*
 * Dispatches a command to its handler. It builds the closed ICommandHandler type from the
 * command's runtime type, resolves it from the container and calls Handle through dynamic binding.
 */
using SimpleInjector;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Transactions
{
    internal sealed class CommandExecutor : ICommandExecutor
    {
        private readonly Container _container;

        public CommandExecutor(Container container)
        {
            _container = container;
        }

        public Task Execute(ICommand command, CancellationToken cancellationToken)
        {
            // For example, a command of type SaveFoo gives ICommandHandler<SaveFoo>, which
            // resolves to the decorated chain registered for it.
            Type handlerType = typeof(ICommandHandler<>).MakeGenericType(command.GetType());
            dynamic handler = _container.GetInstance(handlerType);
            // Casting the command to dynamic binds Handle to the runtime type. The static type
            // ICommand would not match Handle(SaveFoo, ...).
            return handler.Handle((dynamic)command, cancellationToken);
        }

        public Task ExecuteInNewScope(ICommand command, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }
    }
}
