// Stand-in for the outside library DatabaseSchemaReader (SqlConstants); not the real library.
using System;

namespace DatabaseSchemaReader
{
    /// <summary>
    /// Identifier quoting by provider name: [ ] for SqlClient and OleDb, back-quotes for MySQL,
    /// double quotes otherwise. The connection string is kept for the real library's signature
    /// and not read.
    /// </summary>
    public class SqlConstants
    {
        private readonly string _open;
        private readonly string _close;

        public SqlConstants(string providerString, string connectionString)
        {
            // MySQL first: its provider name, MySql.Data.MySqlClient, contains "SqlClient" too.
            var provider = providerString ?? string.Empty;
            if (provider.IndexOf("MySql", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                _open = _close = "`";
            }
            else if (provider.IndexOf("SqlClient", StringComparison.OrdinalIgnoreCase) >= 0
                || provider.IndexOf("OleDb", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                _open = "[";
                _close = "]";
            }
            else
            {
                _open = _close = "\"";
            }
        }

        /// <summary>
        /// Gives schema.table, or just the table when the schema owner is blank; a closing quote
        /// inside a name is doubled.
        /// </summary>
        public string EscapedTableName(string schemaOwner, string tableName)
        {
            var table = Escape(tableName);
            return string.IsNullOrWhiteSpace(schemaOwner) ? table : Escape(schemaOwner) + "." + table;
        }

        private string Escape(string name)
        {
            return _open + name.Replace(_close, _close + _close) + _close;
        }
    }
}
