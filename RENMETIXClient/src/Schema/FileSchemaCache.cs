/*
 * Caches database schemas on two levels. The shared memory cache is checked first, then a JSON
 * file in the configured temp folder, and only then the server, which may supply the file. A
 * schema loaded from disk is put into memory, so later lookups skip the file. Saving writes to
 * both levels. File names come from the connection string plus the provider, hashed.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Configuration;
using RENMETIX.Client.Connection;
using RENMETIX.Extensions;
using RENMETIX.Queries;
using DatabaseSchemaReader.DataSchema;
using DatabaseSchemaReader.Utilities;
using Newtonsoft.Json;
using static RENMETIX.Extensions.StringExtensions;

namespace RENMETIX.Client.Schema
{
    public class FileSchemaCache : ISchemaCache
    {
        private readonly AppConfiguration _appConfig;
        private readonly MemorySchemaCache _memCache;
        private readonly IConnectionManager _connectionManager;

        public FileSchemaCache(AppConfiguration appConfig, MemorySchemaCache memCache, IConnectionManager connectionManager)
        {
            _appConfig = appConfig;
            _memCache = memCache;
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// Returns the cached schema. It tries memory, then the file, then a server download into
        /// that file. It returns null when none of them has one.
        /// </summary>
        public async Task<DatabaseSchema> GetSchema(int dbSourceId, string connectionString,
            string providerString, CancellationToken cancellationToken)
        {
            DatabaseSchema schema = await _memCache.GetSchema(dbSourceId, connectionString, providerString, cancellationToken).ConfigureAwait(false);
            if (schema == null)
            {
                var filePath = GetSchemaCachePath(connectionString, providerString);
                // The server is asked only when no local file exists; an existing file is always
                // trusted as it is.
                if (!File.Exists(filePath))
                {
                    // download from server
                    await _connectionManager.Current.Server.DownloadFile(
                        "SchemaFile/" + dbSourceId, filePath, cancellationToken).ConfigureAwait(false);
                }

                // The download can finish without producing a file. The null result then tells
                // SchemaService that nothing was found.
                if (!File.Exists(filePath))
                    return null;

                using (var stream = File.OpenRead(filePath))
                {
                    schema = JsonConvertX.DeserializeObjectFromStream<DatabaseSchema>(stream, null);
                }
                // Promotes the loaded schema into memory. It is stored under its own
                // ConnectionString and Provider, not under the arguments.
                _memCache.SaveSchema(schema);
            }
            return schema;
        }

        /// <summary>
        /// Returns true if memory, the local file or the server has the schema. It does not
        /// download anything; GetSchema does that later.
        /// </summary>
        public async Task<bool> IsSchemaCached(int dbSourceId, string connectionString, string providerString,
            CancellationToken cancellationToken)
        {
            var inMemory = await _memCache.IsSchemaCached(
                dbSourceId, connectionString, providerString, cancellationToken).ConfigureAwait(false);
            var databaseExists = inMemory || File.Exists(GetSchemaCachePath(connectionString, providerString));
            if (!databaseExists)
            {
                // Only reached when neither memory nor disk has the schema, so the server is
                // queried as the last resort.
                databaseExists = await _connectionManager.Current.Server.ExecuteQuery<bool>(new SchemaExists(dbSourceId),
                    cancellationToken).ConfigureAwait(false);
            }
            return databaseExists;
        }

        public void SaveSchema(DatabaseSchema schema)
        {
            if (schema == null) throw new ArgumentNullException("schema");
            _memCache.SaveSchema(schema);

            // The file path comes from the schema's own connection string and provider. Those must
            // equal the values later passed to GetSchema for the file to be found again.
            var filePath = GetSchemaCachePath(schema.ConnectionString, schema.Provider);

            // FileMode.Create truncates an existing cache file, so the newest save replaces it
            // completely.
            using (var stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                // Objects referenced more than once are written once with $id/$ref markers, and
                // reference loops are skipped instead of failing serialization.
                JsonConvertX.SerializeObjectToStream(schema, stream, new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
            }
        }

        /// <summary>
        /// Maps a connection string and provider to the cache file path. It also renames a file
        /// stored under the readable, sanitized name to the hashed name, so such a file is reused
        /// rather than fetched again.
        /// </summary>
        public string GetSchemaCachePath(string connectionString, string providerString)
        {
            // For example, "Server=a;Db=b" and "System.Data.SqlClient" give the key
            // "Server=a;Db=b_System.Data.SqlClient".
            string key = connectionString + "_" + providerString;
            var filePath = Path.Combine(_appConfig.TempFolder, ("schema_" + key + ".json").MakeValidFileName());

            // hash key so that we are not dependend on the platform encoding           
            string safeName = "schema_" + key.GetHashString() + ".json";
            var simpleName = Path.Combine(_appConfig.TempFolder, safeName);

            if (File.Exists(filePath))
                File.Move(filePath, simpleName);

            return simpleName;
        }

    }
}
