/*
 * Answers a SqlServersQuery with the names from DatabaseHelper.GetSqlServers, computed
 * synchronously and returned as a completed task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client
{
    public class SqlServersHandler : IQueryHandler<SqlServersQuery, IEnumerable<string>>
    {
        public Task<IEnumerable<string>> Handle(SqlServersQuery query, CancellationToken cancellationToken)
        {
            return Task.FromResult(DatabaseHelper.GetSqlServers());
        }
    }
}
