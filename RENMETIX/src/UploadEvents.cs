namespace RENMETIX
{
    /// <summary>
    /// One step of a table's data upload, as Tracer.TraceStatus logs it.
    /// </summary>
    public class UploadDataEvent
    {
        public int UploadRunId { get; set; }

        public string SchemaOwner { get; set; }

        public string TableName { get; set; }

        public UploadDataStatus Status { get; set; }

        public int? RecordsRead { get; set; }

        public long? ReadTime { get; set; }

        public int? RecordsAffected { get; set; }

        public long? UploadTime { get; set; }

        /// <summary>
        /// The error, if any.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// One step of a file upload, as Tracer.TraceStatus logs it.
    /// </summary>
    public class UploadFileEvent
    {
        public int UploadRunId { get; set; }

        public string Path { get; set; }

        public UploadFileStatus Status { get; set; }

        public string Message { get; set; }
    }
}
