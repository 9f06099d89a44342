/*
 * Rejects a null query with ArgumentNullException. Otherwise it forwards the query to a handler
 * created by the factory on each call.
 */
using RENMETIX.Client.Transactions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Transactions
{
    public class QueryNotNullDecorator<TQuery, TResult> : IQueryHandler<TQuery, TResult>
        where TQuery : IQuery<TResult>
    {
        /// <summary>
        /// The handler is created on demand, so no handler instance is built for a null query.
        /// </summary>
        private readonly Func<IQueryHandler<TQuery, TResult>> _handlerFactory;

        public QueryNotNullDecorator(Func<IQueryHandler<TQuery, TResult>> handlerFactory)
        {
            _handlerFactory = handlerFactory;
        }

        public Task<TResult> Handle(TQuery query, CancellationToken cancellationToken)
        {
            // For value-type queries, boxing makes this comparison never match null.
            if (!Object.Equals(query, null))
                return _handlerFactory().Handle(query, cancellationToken);

            throw new ArgumentNullException("query");
        }
    }
}
