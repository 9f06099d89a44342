namespace RENMETIX
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface ICommandExecutor
    {
        Task Execute(ICommand command, CancellationToken cancellationToken);
        /// <summary>
        /// Runs the command in a separate scope instead of the caller's scope.
        /// </summary>
        Task ExecuteInNewScope(ICommand command, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The contravariant TCommand allows a handler for a base command type to be used for derived
    /// commands.
    /// </summary>
    public interface ICommandHandler<in TCommand>
        where TCommand : ICommand
    {
        /// <summary>
        /// Handles the specified ICommand.
        /// </summary>
        /// <param name="command">The ICommand.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task Handle(TCommand command, CancellationToken cancellationToken);
    }
}
