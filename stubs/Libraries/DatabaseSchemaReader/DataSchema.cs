// Stand-in for the outside library DatabaseSchemaReader (its DataSchema model); not the real
// library. It holds only tables, views, their columns and the data type names.
using System.Collections.Generic;

namespace DatabaseSchemaReader.DataSchema
{
    public class DatabaseSchema
    {
        public DatabaseSchema()
        {
            Tables = new List<DatabaseTable>();
            Views = new List<DatabaseView>();
            DataTypes = new List<DataType>();
        }

        public string ConnectionString { get; set; }

        public string Provider { get; set; }

        public List<DatabaseTable> Tables { get; set; }

        public List<DatabaseView> Views { get; set; }

        public List<DataType> DataTypes { get; set; }
    }

    public class DatabaseTable
    {
        public DatabaseTable()
        {
            Columns = new List<DatabaseColumn>();
        }

        /// <summary>
        /// Null or empty where the database has no schemas, as with SQLite.
        /// </summary>
        public string SchemaOwner { get; set; }

        public string Name { get; set; }

        public List<DatabaseColumn> Columns { get; set; }
    }

    public class DatabaseView : DatabaseTable
    {
    }

    public class DatabaseColumn
    {
        public string Name { get; set; }

        /// <summary>
        /// The provider's name for the type, such as "nvarchar" or "integer".
        /// </summary>
        public string DbDataType { get; set; }

        public bool Nullable { get; set; }
    }

    public class DataType
    {
        public string TypeName { get; set; }
    }
}
