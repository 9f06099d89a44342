/*
 * Keeps schemas in process memory, keyed by the pair of connection string and provider. The
 * dbSourceId and cancellation token arguments do not affect any lookup. Results come back as
 * already completed tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DatabaseSchemaReader.DataSchema;

namespace RENMETIX.Client.Schema
{
    public class MemorySchemaCache : ISchemaCache
    {
        /// <summary>
        /// The concurrent dictionary allows reads and saves from several threads at once.
        /// </summary>
        private readonly ConcurrentDictionary<(string, string), DatabaseSchema> _cachedSchemas =
            new ConcurrentDictionary<(string, string), DatabaseSchema>();

        public Task<DatabaseSchema> GetSchema(int dbSourceId, string connectionString, string providerString, CancellationToken cancellationToken)
        {
            DatabaseSchema schema;
            // When the key is missing, schema stays null and null is returned.
            _cachedSchemas.TryGetValue((connectionString, providerString), out schema);
            return Task.FromResult(schema);
        }

        public Task<bool> IsSchemaCached(int dbSourceId, string connectionString, string providerString, CancellationToken cancellationToken)
        {
            return Task.FromResult(_cachedSchemas.ContainsKey((connectionString, providerString)));
        }

        public void SaveSchema(DatabaseSchema schema)
        {
            if (schema == null) throw new ArgumentNullException("schema");
            // The indexer overwrites, so the last schema saved for a pair replaces any earlier
            // one.
            _cachedSchemas[(schema.ConnectionString, schema.Provider)] = schema;
        }
    }
}
