namespace RENMETIX
{
    using System.Threading;
    using System.Threading.Tasks;

    public interface IQueryExecutor
    {
        /// <summary>
        /// Executes the specified query.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="query">The query.</param>
        /// <returns>The query result.</returns>
        Task<TResult> Execute<TResult>(IQuery<TResult> query, CancellationToken cancellationToken);


        /// <summary>
        /// Same as Execute, but the query runs in a separate scope.
        /// </summary>
        Task<TResult> ExecuteInNewScope<TResult>(IQuery<TResult> query, CancellationToken cancellationToken);
    }

    /// <summary>
    /// TQuery is contravariant, and TResult must match the IQuery&lt;TResult&gt; that the query
    /// implements.
    /// </summary>
    public interface IQueryHandler<in TQuery, TResult>
        where TQuery : IQuery<TResult>
    {
        /// <summary>
        /// Handles the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task&lt;TResult&gt;.</returns>
        Task<TResult> Handle(TQuery query, CancellationToken cancellationToken);
    }
}
