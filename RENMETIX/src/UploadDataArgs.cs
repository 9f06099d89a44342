namespace RENMETIX
{
    using System.IO;

    /// <summary>
    /// One table's data upload: the scalar fields describe it, Data holds the zipped rows.
    /// </summary>
    public class UploadDataArgs
    {
        public UploadDataArgs(string schemaOwner, string tableName)
        {
            SchemaOwner = schemaOwner;
            TableName = tableName;
        }

        public string ClientId { get; set; }

        public int DbSourceId { get; set; }

        public int UploadRunId { get; set; }

        public string TableName { get; set; }

        public string SchemaOwner { get; set; }

        public bool DontTruncate { get; set; }

        public bool InvariantCulture { get; set; }

        public Stream Data { get; set; }

        public long UnzippedSize { get; set; }
    }
}
