/*
 * Cache contract for database schemas: fetch one by source id, connection string and provider,
 * save one, or check whether one is cached.
 */
using DatabaseSchemaReader.DataSchema;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Schema
{
    public interface ISchemaCache
    {
        Task<DatabaseSchema> GetSchema(int dbSourceId, string connectionString, string providerString, CancellationToken cancellationToken);

        void SaveSchema(DatabaseSchema schema);

        Task<bool> IsSchemaCached(int dbSourceId, string connectionString, string providerString, CancellationToken cancellationToken);
    }
}
