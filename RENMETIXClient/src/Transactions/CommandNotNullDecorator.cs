/*
 * Rejects a null command with ArgumentNullException before any handler is created. Otherwise it
 * forwards the command to a handler obtained from a factory.
 */
using RENMETIX.Client.Transactions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Transactions
{
    public class CommandNotNullDecorator<TCommand> : ICommandHandler<TCommand>
        where TCommand : ICommand
    {
        /// <summary>
        /// The factory is called on every Handle, so the wrapped handler is only created when a
        /// non-null command arrives.
        /// </summary>
        private readonly Func<ICommandHandler<TCommand>> _handlerFactory;

        public CommandNotNullDecorator(Func<ICommandHandler<TCommand>> handlerFactory)
        {
            _handlerFactory = handlerFactory;
        }

        public Task Handle(TCommand command, CancellationToken cancellationToken)
        {
            // Object.Equals also works for value-type commands; these are boxed and never equal
            // null.
            if (!Object.Equals(command, null))
                return _handlerFactory().Handle(command, cancellationToken);

            throw new ArgumentNullException("command");
        }
    }
}
