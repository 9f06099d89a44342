/*
 * Supplies database schemas. It reads them fresh from the database and stores them in the file
 * cache when forced or when nothing is cached. Otherwise it returns the cached copy, which may be
 * downloaded from the server.
 */
using System.Threading;
using System.Threading.Tasks;
using DatabaseSchemaReader.DataSchema;

namespace RENMETIX.Client.Schema
{
    public class SchemaService : ISchemaService
    {
        private readonly FileSchemaCache _schemaCache;
        private readonly ISchemaReader _schemaReader;

        public SchemaService(FileSchemaCache schemaCache, ISchemaReader schemaReader)
        {
            _schemaCache = schemaCache;
            _schemaReader = schemaReader;
        }

        public Task<bool> IsSchemaCached(int dbSourceId, string connectionString, string providerString, CancellationToken cancellationToken)
        {
            return _schemaCache.IsSchemaCached(dbSourceId, connectionString, providerString, cancellationToken);
        }

        /// <summary>
        /// The forceOdbc2, includeViews and exclusions arguments apply only to a fresh read. A
        /// cached schema is returned as it was saved, whatever these values are now.
        /// </summary>
        public async Task<DatabaseSchema> GetSchema(int dbSourceId, string connectionString, string providerString, 
            bool forceOdbc2, bool includeViews, string exclusions, bool forceRefresh, CancellationToken cancellationToken)
        {
            DatabaseSchema schema;
            // IsSchemaCached can be true only because the server reports the schema. In that case
            // the cache branch downloads it, and it returns null if no file arrives.
            if (forceRefresh || !await IsSchemaCached(dbSourceId, connectionString, providerString, cancellationToken).ConfigureAwait(false))
            {
                schema = await _schemaReader.ReadSchema(connectionString, providerString, exclusions, forceOdbc2, includeViews,
                    cancellationToken).ConfigureAwait(false);
                // Saving writes the schema both to memory and to the JSON file, so the next call
                // for the same connection takes the cache branch.
                _schemaCache.SaveSchema(schema);
            }
            else
            {
                schema = await _schemaCache.GetSchema(dbSourceId, connectionString, providerString, cancellationToken)
                    .ConfigureAwait(false);
            }
            return schema;
        }

        public string GetSchemaCachePath(string connectionString, string providerString)
        {
            return _schemaCache.GetSchemaCachePath(connectionString, providerString);
        }
    }
}
