// Stand-in for the outside library DatabaseSchemaReader (DatabaseReader); not the real library.
// It reads only tables and views with their columns (name, type, nullability) and the data type
// names, from the GetSchema collections (Tables, Views, Columns, DataTypes) of the ADO.NET
// provider that DbProviderFactories gives for the provider name. ForceOdbc2 and the three flags
// of AllTables ask the real library for further detail: they are kept for the callers, unused.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using DatabaseSchemaReader.DataSchema;

namespace DatabaseSchemaReader
{
    /// <summary>
    /// Opens one connection on first use, closed on Dispose. Collection columns are read by their
    /// usual names (TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE, COLUMN_NAME, DATA_TYPE, IS_NULLABLE,
    /// TypeName, with a few alternatives); a missing one reads as null.
    /// </summary>
    public class DatabaseReader : IDisposable
    {
        private DbConnection _connection;

        public DatabaseReader(string connectionString, string providerName)
        {
            DatabaseSchema = new DatabaseSchema { ConnectionString = connectionString, Provider = providerName };
        }

        public Exclusions Exclusions { get; } = new Exclusions();

        public bool ForceOdbc2 { get; set; }

        public bool IncludeViews { get; set; }

        public DatabaseSchema DatabaseSchema { get; }

        /// <summary>
        /// Fills DatabaseSchema.Tables, and Views with IncludeViews, leaving out system tables and
        /// names the table filter excludes. Views come from the Views collection, or from Tables
        /// rows of type VIEW where the provider has none.
        /// </summary>
        public IList<DatabaseTable> AllTables(bool ignoredDetail1, bool ignoredDetail2, bool ignoredDetail3, CancellationToken cancellationToken)
        {
            var columns = ReadColumns();
            var viewRows = new List<DataRow>();
            DatabaseSchema.Tables.Clear();
            DatabaseSchema.Views.Clear();

            foreach (DataRow row in Connection.GetSchema("Tables").Rows)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var type = Text(row, "TABLE_TYPE", "TYPE") ?? string.Empty;
                if (type.IndexOf("VIEW", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    viewRows.Add(row);
                }
                else if (type.IndexOf("SYSTEM", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    AddTable(DatabaseSchema.Tables, new DatabaseTable(), row, columns);
                }
            }

            if (IncludeViews)
            {
                var hasViews = Connection.GetSchema("MetaDataCollections").Rows.Cast<DataRow>()
                    .Any(r => string.Equals(Text(r, "CollectionName"), "Views", StringComparison.OrdinalIgnoreCase));
                var rows = hasViews ? Connection.GetSchema("Views").Rows.Cast<DataRow>() : viewRows;
                foreach (var row in rows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    AddTable(DatabaseSchema.Views, new DatabaseView(), row, columns);
                }
            }

            return DatabaseSchema.Tables;
        }

        /// <summary>
        /// Fills DatabaseSchema.DataTypes with the provider's type names.
        /// </summary>
        public IList<DataType> DataTypes()
        {
            DatabaseSchema.DataTypes.Clear();
            foreach (DataRow row in Connection.GetSchema("DataTypes").Rows)
            {
                DatabaseSchema.DataTypes.Add(new DataType { TypeName = Text(row, "TypeName") });
            }

            return DatabaseSchema.DataTypes;
        }

        public void Dispose()
        {
            _connection?.Dispose();
            _connection = null;
        }

        private DbConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    var connection = DbProviderFactories.GetFactory(DatabaseSchema.Provider).CreateConnection();
                    try
                    {
                        connection.ConnectionString = DatabaseSchema.ConnectionString;
                        connection.Open();
                    }
                    catch
                    {
                        connection.Dispose();
                        throw;
                    }

                    _connection = connection;
                }

                return _connection;
            }
        }

        private void AddTable<T>(List<T> tables, T table, DataRow row, Dictionary<(string, string), List<DatabaseColumn>> columns)
            where T : DatabaseTable
        {
            table.SchemaOwner = Text(row, "TABLE_SCHEMA", "TABLE_SCHEM", "OWNER");
            table.Name = Text(row, "TABLE_NAME", "VIEW_NAME");
            if (Exclusions.TableFilter?.Exclude(table.Name) == true)
            {
                return;
            }

            if (columns.TryGetValue((table.SchemaOwner ?? string.Empty, table.Name), out var tableColumns))
            {
                table.Columns.AddRange(tableColumns);
            }

            tables.Add(table);
        }

        /// <summary>
        /// All columns of the database by schema owner and table name, in ordinal order.
        /// </summary>
        private Dictionary<(string, string), List<DatabaseColumn>> ReadColumns()
        {
            var columns = new Dictionary<(string, string), List<DatabaseColumn>>();
            var rows = Connection.GetSchema("Columns").Rows.Cast<DataRow>()
                .OrderBy(r => Convert.ToInt64(Value(r, "ORDINAL_POSITION") ?? 0L, CultureInfo.InvariantCulture));
            foreach (var row in rows)
            {
                var key = (Text(row, "TABLE_SCHEMA", "TABLE_SCHEM", "OWNER") ?? string.Empty, Text(row, "TABLE_NAME"));
                if (!columns.TryGetValue(key, out var tableColumns))
                {
                    columns[key] = tableColumns = new List<DatabaseColumn>();
                }

                tableColumns.Add(new DatabaseColumn
                {
                    Name = Text(row, "COLUMN_NAME"),
                    DbDataType = Text(row, "TYPE_NAME", "DATA_TYPE", "DATATYPE"),
                    Nullable = IsNullable(Value(row, "IS_NULLABLE", "NULLABLE"))
                });
            }

            return columns;
        }

        /// <summary>
        /// A bool, "YES"/"NO", "Y"/"N" or a number, by provider; unknown counts as nullable.
        /// </summary>
        private static bool IsNullable(object value)
        {
            switch (value)
            {
                case null:
                    return true;
                case bool nullable:
                    return nullable;
                case string text:
                    return new[] { "YES", "Y", "TRUE", "1" }.Contains(text.Trim(), StringComparer.OrdinalIgnoreCase);
                default:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
        }

        private static object Value(DataRow row, params string[] columnNames)
        {
            var name = columnNames.FirstOrDefault(n => row.Table.Columns.Contains(n));
            return name == null || row.IsNull(name) ? null : row[name];
        }

        private static string Text(DataRow row, params string[] columnNames)
        {
            var value = Value(row, columnNames);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
