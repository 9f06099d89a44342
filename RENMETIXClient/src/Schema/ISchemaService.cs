using DatabaseSchemaReader.DataSchema;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Schema
{
    /// <summary>
    /// Read the schema, either previously obtain in this manner, cached to a folder, or from the database itself
    /// </summary>
    public interface ISchemaService
    {
        /// <summary>
        /// forceRefresh skips any cached copy and reads the database again; leave the defaults to
        /// use a cached schema when one exists.
        /// </summary>
        Task<DatabaseSchema> GetSchema(int dbSourceId, string connectionString, string providerString, bool forceOdbc2 = false, bool includeViews = false, string exclusions = null, bool forceRefresh = false, CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> IsSchemaCached(int dbSourceId, string connectionString, string providerString, CancellationToken cancellationToken);

        /// <summary>
        /// The cache path depends only on the connection and provider strings, not on dbSourceId.
        /// </summary>
        string GetSchemaCachePath(string connectionString, string providerString);
    }
}
