/*
 * Dispatches a query to its handler. It closes IQueryHandler over the query's runtime type and
 * TResult, resolves it from the container and calls Handle through dynamic binding.
 */
using SimpleInjector;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Transactions
{
    internal sealed class QueryExecutor : IQueryExecutor
    {
        private readonly Container _container;

        public QueryExecutor(Container container)
        {
            _container = container;
        }

        public Task<TResult> Execute<TResult>(IQuery<TResult> query, CancellationToken cancellationToken)
        {
            // For example, FindFoo implementing IQuery<int> gives IQueryHandler<FindFoo, int>.
            // TResult comes from the call site, so it must equal the result type the handler
            // declares.
            Type handlerType = typeof(IQueryHandler<,>).MakeGenericType(query.GetType(), typeof(TResult));
            dynamic handler = _container.GetInstance(handlerType);
            // The dynamic cast selects Handle for the runtime query type, which the
            // IQuery<TResult> static type cannot do.
            return handler.Handle((dynamic)query, cancellationToken);
        }

        public Task<TResult> ExecuteInNewScope<TResult>(IQuery<TResult> query, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }
    }
}
