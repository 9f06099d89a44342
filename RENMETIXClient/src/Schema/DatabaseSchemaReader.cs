/*
 * Reads a database schema with the DatabaseSchemaReader library after checking that the connection
 * works. A semicolon-separated exclusion list becomes a table filter for the reader.
 */
using RENMETIX.Extensions;
using DatabaseSchemaReader;
using DatabaseSchemaReader.DataSchema;
using DatabaseSchemaReader.Filters;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Schema
{
    public class DatabaseSchemaReader : ISchemaReader
    {
        /// <summary>
        /// Table filter built from the exclusion string. A name is excluded when it matches any
        /// pattern through the Like extension. A null or blank string leaves the list empty, so no
        /// table is excluded.
        /// </summary>
        private class WildCardFilter : IFilter
        {
            public IList<string> FilterExclusions { get; } = new List<string>();

            public WildCardFilter(string exclusions)
            {
                if (!string.IsNullOrWhiteSpace(exclusions))
                    FilterExclusions = exclusions.Split(';');
            }
            public bool Exclude(string name)
            {
                foreach (var filter in FilterExclusions)
                {
                    if (name.Like(filter))
                        return true;
                }
                return false;
            }
        }
        public async Task<DatabaseSchema> ReadSchema(string connectionString, string providerString,
            string exclusions, bool forceOdbc2, bool includeViews,
            CancellationToken cancellationToken)
        {
            // The connection is tested first, so a connection failure surfaces before the reader
            // is built.
            await DatabaseHelper.TestConnection(connectionString, providerString, cancellationToken).ConfigureAwait(false);

            using (var reader = new DatabaseReader(connectionString, providerString))
            {
                // The filter and flags must be set before AllTables runs, because that call does
                // the reading.
                reader.Exclusions.TableFilter = new WildCardFilter(exclusions);
                reader.ForceOdbc2 = forceOdbc2;
                reader.IncludeViews = includeViews;
                reader.AllTables(false, false, false, cancellationToken);
                reader.DataTypes();
                // The schema is taken before the using block disposes the reader.
                return reader.DatabaseSchema;
            }
        }
    }
}
