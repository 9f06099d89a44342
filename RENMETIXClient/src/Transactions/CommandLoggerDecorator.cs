/*
 * Wraps a command handler to trace each command. It logs the start, then either success or the
 * failure with its exception. The command is serialized to JSON in every message, and failures are
 * rethrown.
 */
using RENMETIX.Client.Transactions;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System;

namespace RENMETIX.Client.Transactions
{
    public class CommandLoggerDecorator<TCommand> : ICommandHandler<TCommand>
        where TCommand : ICommand
    {
        private readonly ICommandHandler<TCommand> _decorated;

        public CommandLoggerDecorator(ICommandHandler<TCommand> decorated)
        {
            _decorated = decorated;
        }

        public async Task Handle(TCommand command, CancellationToken cancellationToken)
        {
            var commandName = command.GetType().Name;
            // The command is serialized once, before handling, so all messages show its state as
            // it was when it arrived.
            var objectString = JObject.FromObject(command).ToString();
            Trace.Write("Start handling: " + commandName + " " + objectString);
            try
            {
                await _decorated.Handle(command, cancellationToken).ConfigureAwait(false);
                Trace.TraceInformation("Success: " + commandName + " " + objectString);
            }
            catch (Exception ex)
            {
                // The exception's full text, including its stack trace, is logged with the
                // command.
                Trace.TraceError(String.Format("Failed: {0} {1}\r\nException: {2}",
                    commandName, objectString, ex));
                // A bare throw keeps the original stack trace for callers.
                throw;
            }
        }
    }
}
