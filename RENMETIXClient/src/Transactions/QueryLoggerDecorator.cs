/*
 * Wraps a query handler to trace each query. It logs success with the query as JSON and the
 * result, or failure with the exception, and rethrows. Unlike commands, there is no start message.
 */
using RENMETIX.Client.Transactions;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace RENMETIX.Client.Transactions
{
    public class QueryLoggerDecorator<TQuery, TResult> : IQueryHandler<TQuery, TResult>
        where TQuery : IQuery<TResult>
    {
        private readonly IQueryHandler<TQuery, TResult> _decorated;

        public QueryLoggerDecorator(IQueryHandler<TQuery, TResult> decorated)
        {
            _decorated = decorated;
        }

        public async Task<TResult> Handle(TQuery query, CancellationToken cancellationToken)
        {
            var queryName = query.GetType().Name;
            // The query is serialized before it is handled, so the log shows its input state.
            var objectString = JObject.FromObject(query).ToString();
            try
            {
                var result = await _decorated.Handle(query, cancellationToken).ConfigureAwait(false);
                // The result is formatted with its ToString; a null result appears as empty text.
                Trace.TraceInformation(String.Format("Success: {0} {1}\r\nResult: {2}",
                    queryName, objectString, result));
                return result;
            }
            catch (Exception ex)
            {
                Trace.TraceError(String.Format("Failed: {0} {1}\r\nException: {2}",
                    queryName, objectString, ex));
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
