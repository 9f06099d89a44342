/*
 * Reads a database schema from a connection string and provider, with exclusions, an ODBC 2 option
 * and optional views.
 */
using DatabaseSchemaReader.DataSchema;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Schema
{
    public interface ISchemaReader
    {
        Task<DatabaseSchema> ReadSchema(string connectionString, string providerString, string exclusions, bool forceOdbc2, bool includeViews, CancellationToken cancellationToken);
    }
}
